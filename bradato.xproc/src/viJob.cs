/*
 * Holds a job: a tree of tasks built from a job XML document, job-wide settings read from the root
 * element's attributes, a property table and three counters used by macros. Load first runs
 * PreLoad, which reads the root attributes and scans the tasks directory for task types. It then
 * applies the command-line properties and turns each element into a task through the type factory,
 * recursing into child elements. Execute runs the top-level tasks in order; each task reports its
 * start and finish back through OnTaskStarted and OnTaskFinished, which keep the active list and
 * forward to the echo and event handlers. Sub-job threads registered during the run are aborted
 * and joined when it ends.
 */
namespace bradato.xproc
{
	using System;
	using System.Threading;
	using System.Collections;
	using System.Collections.Generic;
	using System.Xml;
	using System.ComponentModel;
	using bradato.epreport;
	using System.Reflection;
	using System.IO;

	/// <summary>
	/// Class to manage job file. Job file contains list of tasks which could be executed.
	/// </summary>
	public sealed class viJob : viComposable, IEnumerable
	{
		/// <summary>
		/// Enumerates only the top-level tasks; nested tasks are held by their parent tasks.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this._tasks.GetEnumerator();
		}

		/// <summary>
		/// Lists tasks that have started but not yet finished, as tracked by OnTaskStarted and
		/// OnTaskFinished.
		/// </summary>
		public IEnumerator GetActiveEnumerator()
		{
			return this._activeTasks.GetEnumerator();
		}

		private const string _ccRootXml = "job";
		private const string  _ccJobNameAttribute = "name";
		private const string  _ccJobTasksDirAttribute = "tasksdir";
		private const string  _ccLicenseAttribute =	"license";
		private const string  _ccJobFailOnErrorAttribute = "failonerror";
		private const string  _ccVerboseAttribute =	"verbose";

		private string _jobName = "job";
		private string _tasksDir = ".";
		private bool _failOnError = true;
		private bool _verbose = true;
		private bool _failed = false;
		private string _useDir = "";
		private bool _designTime = false;

		/// <summary>
		/// Counters behind the Count macros; each starts at 1 and nothing in this class resets it,
		/// so values keep rising across repeated runs of the same job.
		/// </summary>
		private int _macroCount1 = 1;
		private int _macroCount2 = 1;
		private int _macroCount3 = 1;

		private viTypeFactory _typeFactory = new viTypeFactory();
		private List< viTask > _tasks = new List< viTask >();
		private Hashtable _properties = new Hashtable();
		/// <summary>
		/// Threads registered through AddSubJob; Execute aborts and then joins them when it
		/// finishes.
		/// </summary>
		private List< Thread > _threads = new List<Thread>();
		private List< viTask > _activeTasks = new List<viTask>();
		/// <summary>
		/// Next id to give a created task; it starts at 1 because the job itself reports Id 0.
		/// </summary>
		private int _nextId = 1;

		private bool _strict = false;
		private string _license = "";
		/// <summary>
		/// Defaults let Echo and the task notifications run without setup; the default echo handler
		/// discards messages.
		/// </summary>
		private viEchoHandler _echoHandler = new viNoEchoHandler();
		private viEventHandler _eventHandler = new viDefaultEventHandler();
		private viReportListenerGroup _listenerGroup = new viReportListenerGroup();

		public viJob()
		{
		}
      
		[Browsable(false)]
		public int Id
		{
			get
			{
				return 0;
			}
		}

		[Browsable(false)]
		public int Count
		{
			get
			{
				return this._tasks.Count;
			}
		}

		[Browsable(false)]
		public bool Strict
		{
			get
			{
				return this._strict;
			}
			set
			{
				this._strict = value;
			}
		}

		[Browsable(false)]
		public bool Container
		{
			get
			{
				return true;
			}
		}

		public void Add( viTask task )
		{
			this._tasks.Add( task );
		}

		public void Insert( int index, viTask task )
		{
			this._tasks.Insert( index, task );
		}

		/// <summary>
		/// Builds a job element with the five root attributes, lets each top-level task append its
		/// own XML beneath it, then appends the element to the document itself, so xDoc must not
		/// already have a root element.
		/// </summary>
		public void ToXml( System.Xml.XmlDocument xDoc, System.Xml.XmlNode parentNode, int indent )
		{
			XmlNode xNode = xDoc.CreateElement( _ccRootXml );

			XmlAttribute xAttrName = xDoc.CreateAttribute( _ccJobNameAttribute );
			xAttrName.Value = this._jobName;

			XmlAttribute xAttrLicense = xDoc.CreateAttribute( _ccLicenseAttribute );
			xAttrLicense.Value = this._license;

			XmlAttribute xAttrFailOnError = xDoc.CreateAttribute( _ccJobFailOnErrorAttribute );
			// Booleans are written as the exact lowercase words that PreLoad compares against when
			// reading them back.
			xAttrFailOnError.Value = ( this._failOnError ? "true" : "false" );

			XmlAttribute xAttrVerbose = xDoc.CreateAttribute( _ccVerboseAttribute );
			xAttrVerbose.Value = ( this._verbose ? "true" : "false" );

			XmlAttribute xAttrTasksDir = xDoc.CreateAttribute( _ccJobTasksDirAttribute );
			xAttrTasksDir.Value = this._tasksDir;

			xNode.Attributes.Append( xAttrName );
			xNode.Attributes.Append( xAttrLicense );
			xNode.Attributes.Append( xAttrFailOnError );
			xNode.Attributes.Append( xAttrVerbose );
			xNode.Attributes.Append( xAttrTasksDir );

			foreach ( viTask task in this._tasks )
			{
				task.ToXml( xDoc, xNode, indent );
			}

			XmlSignificantWhitespace WhiteSpace = xDoc.CreateSignificantWhitespace( "\r\n" );
			xNode.AppendChild( WhiteSpace );

			xDoc.AppendChild( xNode );
		}

		/// <summary>
		/// Serializes into a fresh document, so the returned text holds just this job.
		/// </summary>
		public string GetXml()
		{
			XmlDocument xDoc = new XmlDocument(); 
            
			this.ToXml( xDoc, null, 0 );
            
			return xDoc.OuterXml;
		}

		[Category("Common")]
		[Description("Job name used for logging and reporting.")]
		public string name
		{
			get
			{
				return this._jobName;
			}
			set
			{
				this._jobName = value;
			}
		}

		[Category("Job")]
		[Description("License to run this job and tasks in it.")]
		public string license
		{
			get
			{
				return this._license;
			}
			set
			{
				this._license = value;
			}
		}

		[Description("Fail or continue on error flag.")]
		[Category("Job")]
		public bool failonerror
		{
			get
			{
				return this._failOnError;
			}
			set
			{
				this._failOnError = value;
			}
		}

		[Category("Job")]
		[Description("Flag indicating to provide verbose information or not.")]
		public bool verbose
		{
			get
			{
				return this._verbose;
			}
			set
			{
				this._verbose = value;
			}
		}

		[Category("Job")]
		[Description("Local directory for tasks, logs and temporary files.")]
		[ReadOnly(true)]
		public string tasksdir
		{	
			get
			{
				return this._tasksDir;
			}
			set
			{
				this._tasksDir = value;
			}
		}

		[Browsable(false)]
		public bool Failed
		{
			get
			{
				return this._failed;
			}
			set
			{
				this._failed = value;
			}
		}
        
		[Browsable(false)]
		public bool DesignTime
		{
			get
			{
				return this._designTime;
			}
			set
			{
				this._designTime = value;
			}
		}
        
		/// <summary>
		/// Post-increment returns the value before the increase, so the first call yields 1 and the
		/// next yields 2; the other two counters work the same way.
		/// </summary>
		public int IncrementMacroCount1()
		{
			return ( this._macroCount1 )++;
		}

		public int IncrementMacroCount2()
		{
			return ( this._macroCount2 )++;
		}
        
		public int IncrementMacroCount3()
		{
			return ( this._macroCount3 )++;
		}

		[Browsable(false)]
		public string usedir
		{
			get
			{
				return this._useDir;
			}
			set
			{
				this._useDir = value;
			}
		}
        
		public void Register( viReportListener listener )
		{
			this._listenerGroup.Register( listener );
		}
        
		public void Send( viReportItem reportItem )
		{
			this._listenerGroup.Send( reportItem );
		}

		public void AddSubJob( Thread newThread )
		{
			this._threads.Add( newThread );
		}
        
		public void Echo( string message )
		{
			if ( this._echoHandler != null )
				this._echoHandler.Echo( name, message );
		}
		
		[Browsable(false)]
		public viEchoHandler EchoHandler
		{
			get
			{
				return this._echoHandler;
			}
			set
			{
				this._echoHandler = value;
			}
		}

		[Browsable(false)]
		public viEventHandler EventHandler
		{
			get
			{
				return this._eventHandler;
			}
			set
			{
				this._eventHandler = value;
			}
		}
        
		/// <summary>
		/// Adds the key or replaces its value, so the last call for a key wins.
		/// </summary>
		public void SetProperty( string key, object obj )
		{
			if ( !this._properties.ContainsKey( key ) )
				this._properties.Add( key, obj );
			else
				this._properties[ key ] = obj;
		}
        
		/// <summary>
		/// Returns null for a missing key, which cannot be told apart from a key stored with a null
		/// value.
		/// </summary>
		public object GetProperty( string key )
		{
			if ( !this._properties.ContainsKey( key ) )
				return null;
            
			return this._properties[ key ];
		}

		/// <summary>
		/// Accepts only arguments of the form $(name)=value and silently ignores any others; the
		/// key keeps its $( ) wrapper. For example, "$(out)=abc" finds ")=" at index 5, so the key
		/// is "$(out)" and the value is "abc". Only the first ")=" splits the string, so the value
		/// may itself contain ")=".
		/// </summary>
		internal void SetProperties( String[] props )
		{
			if ( props == null )
				return;

			foreach (string s in props)
			{
				int i = s.IndexOf(")=");
				if (s.StartsWith("$(") && i > -1)
				{
					String key = s.Substring(0, i + 1);
					String val = s.Substring(i + 2);
					SetProperty(key, val);
					viTrace.WriteInfo(String.Format("Property [{0}] set to [{1}]", key, val));
				}
			}
		}

		public IEnumerator GetTaskBuilderEnumerator()
		{
			return this._typeFactory.TaskBuilders.GetEnumerator();
		}

		/// <summary>
		/// A tasks directory of "." means the folder of the executing assembly, not the working
		/// directory; any other value is used as given. The resolved folder is kept in usedir,
		/// which Execute also reports.
		/// </summary>
		public void LoadTypes( bool failOnError )
		{
			this._useDir = ( this._tasksDir == "." ? System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ) : this._tasksDir );

			if ( ( this._useDir == null ) || ( this._useDir.Length == 0 ) )
				throw new viJobException( "Use dir is empty" );

			this._typeFactory.ScanDir( this._useDir, failOnError );
		}

		/// <summary>
		/// PreLoad must run first: it reads failonerror, which CreateTask relies on, and loads the
		/// task types the factory needs. The argument properties are set before any task is
		/// created, so they are already in place while tasks initialize.
		/// </summary>
		internal void Load( XmlDocument doc, bool strict, string[] args )
		{
			this._strict = strict;
		
			PreLoad( doc );
			SetProperties( args );

			foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
			{
				if ( node.NodeType != XmlNodeType.Element )
					continue;

				// A null result occurs only when failonerror is false and creation failed; that
				// element and its whole subtree are then skipped.
				viTask task = CreateTask( node );

				if ( task == null )
					continue;

				this._tasks.Add( task );
				
				//Load recurring
				LoadRecuring( task, node );
			}
		}

		/// <summary>
		/// Builds the subtree depth-first, giving each created child its parent and adding it to
		/// that parent in document order.
		/// </summary>
		private void LoadRecuring( viTask taskParent, XmlNode childNode )
		{
			foreach ( XmlNode node in childNode )
			{
				if ( node.NodeType != XmlNodeType.Element )
					continue;

				viTask task = CreateTask( node );

				if ( task == null )
					continue;

				task.Parent = taskParent;
				taskParent.Add( task );
                
				//Load recurring
				LoadRecuring( task, node );
			}
		}

		/// <summary>
		/// The root element's local name must be exactly "job". Each attribute overrides its
		/// default only when present. failonerror and verbose are true only for the exact text
		/// "true", so "True" or "1" reads as false.
		/// </summary>
		internal void PreLoad( XmlDocument doc )
		{
    		if ( !doc.DocumentElement.LocalName.Equals( _ccRootXml ) )
            {
				throw new viJobException( "Job tag not found" );
            }

			if ( doc.DocumentElement.HasAttribute( _ccJobNameAttribute ) )
			{
				this._jobName = doc.DocumentElement.GetAttribute( _ccJobNameAttribute );
			}

			if ( doc.DocumentElement.HasAttribute( _ccLicenseAttribute ) )
			{
				this._license = doc.DocumentElement.GetAttribute( _ccLicenseAttribute );
			}

			if ( doc.DocumentElement.HasAttribute( _ccJobTasksDirAttribute ) )
			{
				this._tasksDir = doc.DocumentElement.GetAttribute( _ccJobTasksDirAttribute );
			}

			if ( doc.DocumentElement.HasAttribute( _ccJobFailOnErrorAttribute ) )
			{
				this._failOnError = ( doc.DocumentElement.GetAttribute( _ccJobFailOnErrorAttribute ) 
					== "true" );
			}

			if ( doc.DocumentElement.HasAttribute( _ccVerboseAttribute ) )
			{
				this._verbose = ( doc.DocumentElement.GetAttribute( _ccVerboseAttribute ) 
					== "true" );
			}
            
			LoadTypes( this._failOnError );
		}

		private void CheckLicense()
		{
			viLicenseKey.CheckValid(this._license, viEdition.Enterprise);
		}
        
		/// <summary>
		/// Job and Id are set before InitializeXml and InitializeTask so that both can use them. An
		/// id is used up even when initialization later throws. Failures are wrapped in
		/// viJobException when failonerror is set; otherwise the method returns null.
		/// </summary>
		public viTask CreateTask( XmlNode taskNode )
		{
			try
			{
				viTask task = this._typeFactory.CreateTask( taskNode, this );
                
				task.Job = this;
				task.Id = this._nextId++;

				task.InitializeXml( taskNode, this._strict );
				task.InitializeTask( taskNode );

				return task;
			}
			catch ( Exception ex )
			{
				viTrace.WriteError( "CreateTask" );

				if ( this._failOnError )
					throw new viJobException( "Failed to create task", ex );
			}

			return null;
		}

		/// <summary>
		/// Creates a bare task by name with no XML initialization; any factory exception passes
		/// straight to the caller.
		/// </summary>
		public viTask CreateTask( string taskName )
		{
			viTask task = this._typeFactory.CreateTask( taskName, this );
			task.Job = this;
			task.Id = this._nextId++;

			return task;
		}

		/// <summary>
		/// Removes a matching top-level task and stops. Otherwise it asks each top-level task to
		/// remove the id from its own children, then moves on to the next one.
		/// </summary>
		public void RemoveTask( int id )
		{
			int nPos = 0;
			foreach ( viTask task in this._tasks )
			{
				if ( task.Id == id )
				{
					this._tasks.RemoveAt( nPos );
					return;
				}
				task.Remove( id );
				nPos++;
			}
		}

		/// <summary>
		/// The license check runs before any task and requires the Enterprise edition.
		/// viJobExitException and ThreadAbortException from a task end only that task, and the loop
		/// goes on without marking a failure. Any other exception sets Failed; it stops the job
		/// with viJobException only when failonerror is set. Sub-job threads are cleaned up in the
		/// finally block whether or not a task threw.
		/// </summary>
		public void Execute()
		{
			bool bOnFinally = true;

			this._failed = false;

			try
			{
				CheckLicense();
                
				Echo(String.Format("Started in directory: {0}", usedir));

				foreach ( viTask task in this._tasks )
				{
					try
					{
						task.Execute();
					}
					catch ( viJobExitException )
					{
					}
					catch (ThreadAbortException)
					{
					} 
					catch ( Exception ex )
					{
						this._failed = true;
						viTrace.WriteError(
							String.Format("Failed to execute task '{0}'", task.ElementName ) );

						if ( this._failOnError )
							throw new viJobException(
								String.Format( "Failed to execute task '{0}'", task.ElementName ), ex );
					}
				}
			}
			finally
			{
				viTrace.WriteInfo(
					String.Format("Exiting job '{0}'", this._jobName ) );                

				if ( bOnFinally )
				{
					bOnFinally = false;
					ClearThreads();
					EnsureShutdown();

					viTrace.WriteInfo(
						String.Format("Job '{0}' has finished", this._jobName ) );                
				}
			}
		}

		/// <summary>
		/// Waits at most 200 ms for each live thread, so shutdown time grows with the thread count
		/// and is bounded by it. It then forgets all registered threads.
		/// </summary>
		internal void EnsureShutdown()
		{
			foreach ( Thread thread in this._threads )
			{
				if ( thread.IsAlive )
					thread.Join(200);
			}
			this._threads.Clear();
		}

		/// <summary>
		/// Aborts live threads but keeps the list, so EnsureShutdown, which runs next, can join
		/// them and then clear it.
		/// </summary>
		internal void ClearThreads()
		{
			foreach ( Thread thread in this._threads )
			{
				if ( thread.IsAlive )
					thread.Abort();
			}
		}

		/// <summary>
		/// Called by each task as it begins. The message is always traced and is echoed only when
		/// verbose is set.
		/// </summary>
		internal void OnTaskStarted( viTask task )
		{
			viTrace.WriteInfo(
				String.Format( ">> Task: [{0}] has started", task.ToString() ) );                

			if ( this._verbose )
			{
				Echo(String.Format(">> Task: [{0}] has started", task.ToString() ) );
			}

			this._activeTasks.Add( task );
			this._eventHandler.OnTaskStarted( task );
		}

		internal void OnTaskFinished( viTask task )
		{
			viTrace.WriteInfo(
				String.Format( "<< Task: [{0}] has finished", task.ToString() ) );                

			if ( this._verbose )
			{
				Echo(String.Format("<< Task: [{0}] has finished", task.ToString() ) );
			}

			this._activeTasks.Remove( task );
			this._eventHandler.OnTaskFinished( task );
		}

		public override string ToString()
		{
			return this._jobName;
		}
	}
}
