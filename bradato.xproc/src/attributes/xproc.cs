using System;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.Collections.Generic;
using bradato.xproc;
using bradato.xproc.tasks;
using bradato.xproc.attributes;

namespace bradato.xproc.attributes
{
	/// <summary>
	/// Summary description for viBuildAttributeAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=true )]
	public abstract class viBuildAttributeAttribute : Attribute
	{
		private string _name;
		/// <summary>
		/// By default a task attribute is optional and has properties expanded and XML processed.
		/// </summary>
		private bool _required = false;
		private bool _expandProperties = true;
		private bool _processXml = true;

		protected viBuildAttributeAttribute(string name)
		{
			// Goes through the setter, so a null or blank name fails when the attribute is
			// constructed.
			this.Name = name;
		}
		public string Name
		{
			get{return _name;}
			set
			{
				if(value == null)
				{
					throw new ArgumentNullException("name");
				}

				// Surrounding whitespace is removed before the empty check, so "  echo " is stored
				// as "echo" and "   " is rejected.
				_name = value.Trim();

				if(_name.Length == 0)
				{
					throw new ArgumentOutOfRangeException("name", value, "A zero-length string is not an allowed value.");
				}
			}
		}
		
		public bool Required
		{
			get{return _required;}
			set{_required = value;}
		}

		public bool ExpandProperties
		{
			get{return _expandProperties;}
			set{_expandProperties = value;}
		}
		public bool ProcessXml
		{
			get{return _processXml;}
			set{_processXml = value;}
		}

	}

	/// <summary>
	/// Summary description for viElementNameAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=false)]
	public class viElementNameAttribute : Attribute
	{
		
		private string _name;

		public viElementNameAttribute(string name)
		{
			this.Name = name;
		}

		public string Name
		{
			get{return _name;}
			set{
				// validate value
				if(value == null)
				{
					throw new ArgumentNullException("name");
				}
				
				// Trimmed first, so a whitespace-only element name is rejected.
				_name = value.Trim();

				if(_name.Length == 0)
				{
					throw new ArgumentOutOfRangeException("name", value, "A zero-length string is not an allowed value.");
				}
			}
		}
	}

	/// <summary>
	/// Summary description for viValidatorAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=true )]
	public abstract class viValidatorAttribute : Attribute
	{

		#region Constructors

		protected viValidatorAttribute()
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Throws when the value is not acceptable for the property it decorates.
		/// </summary>
		public abstract void Validate(object value);
		
		#endregion

	}

	/// <summary>
	/// Summary description for viTaskAttributeAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=true )]
	public sealed class viTaskAttributeAttribute : viBuildAttributeAttribute
	{


		public viTaskAttributeAttribute(string name) : base(name)
		{
		}
	}


	/// <summary>
	/// Summary description for viTaskGroupAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=false)]
	public sealed class viTaskGroupAttribute : viElementNameAttribute
	{
		public viTaskGroupAttribute(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// Summary description for viTaskNameAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=false)]
	public sealed class viTaskNameAttribute : viElementNameAttribute
	{
		public viTaskNameAttribute(string name) : base(name)
		{
		}

	}
}

namespace bradato.xproc.tasks
{
	/// <summary>
	/// Summary description for viCalendarTask.
	/// </summary>
	[viTaskName("calendar"),
	viTaskGroup("Time")]
	public class viCalendarTask : viTaskContainer
	{
		private string			_schedule;

		private List<DateTime> _arrDateTimes = new List<DateTime> ();
		private Timer _timer = null;
		// The date the timer is armed for; a timer may wake just before it, so it counts as done.
		private DateTime _armedDate = DateTime.MinValue;
		// A failure of the nested tasks on the timer thread, thrown again by ExecuteTask.
		private Exception _error = null;

		public viCalendarTask ()
		{
		}

		[viStringValidator(AllowEmpty=false)]
		[Category ("Task"), Description ("Date and time to fire the event separated by commas. Example: 01/22/2006 10:40AM")] 
		[viTaskAttribute("schedule", Required=true)]
		public string schedule
		{
			get{return _schedule;}
			set{_schedule = value;}
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			// A malformed entry throws FormatException here, during initialization, before any
			// timer is armed.
			string[] arrDateTimeStrings = _schedule.Split (new Char [] {','});
			foreach (string strDateTime in arrDateTimeStrings)
			{
				DateTime _dateTime = DateTime.Parse (strDateTime);
				_arrDateTimes.Add (_dateTime);
			}

			base.InitializeTask (taskNode);
		}

		private void Fire (object stateInfo)
		{
			
			lock (this)
			{
				// The nested tasks run before the next firing is chosen, under the same lock that
				// ExecuteTask waits on. A failure ends the schedule.
				try
				{
					base.ExecuteTask ();
					Reschedule ();
				}
				catch (Exception ex)
				{
					_error = ex;
					_timer = null;
				}
				Monitor.Pulse (this);
			}
		}
		
		private void Reschedule ()
		{
			TimeSpan _delta = new TimeSpan (0, 0, 50);
			DateTime _machineTime = DateTime.Now;
			DateTime _now = _machineTime + _delta;
			
			_arrDateTimes.Clear ();
			string[] arrDateTimeStrings = _schedule.Split (new Char [] {','});
			foreach (string strDateTime in arrDateTimeStrings)
			{
				// DateTime.Parse uses the current culture, so "01/22/2006" is read according to
				// the machine's date settings.
				DateTime _dateTime = DateTime.Parse (strDateTime);

				_arrDateTimes.Add (_dateTime);
			}

			bool _needReschedule = false;
			DateTime _timerDate = _machineTime + new TimeSpan (365, 0, 0, 0, 0);
			foreach (DateTime _schedDate in _arrDateTimes)
			{
				// Picks the earliest scheduled date after the current time and within 365 days.
				// Dates already in the past, or already armed, are never re-armed.
				if (_schedDate > _machineTime && _schedDate > _armedDate && _schedDate < _timerDate)
				{
					_timerDate = _schedDate;
					_needReschedule = true;
				}
			}

			if (_needReschedule)
			{
				_armedDate = _timerDate;
				TimerCallback _timerCallback = new TimerCallback (this.Fire);
				TimeSpan _time = (_timerDate - _machineTime);
				TimeSpan _period = new TimeSpan (0, 0, 0, 0, -1);
				_timer = new Timer (_timerCallback, null, _time, _period);
			}
			else
				// No date left: ExecuteTask ends.
				_timer = null;

		}

		/// <summary>
		/// Override required by Job abstract class for execution the task.
		/// </summary>
		public override void ExecuteTask()
		{
			// Arms the first timer, then blocks while a timer exists. Each Fire call pulses this
			// monitor after running; a failure of the nested tasks is thrown here, on the job's
			// thread.
			Reschedule ();
			lock (this)
			{
				while (_timer != null)
				{
					Monitor.Wait (this);
				}
				if (_error != null)
				{
					Exception error = _error;
					_error = null;
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
				}
			}
		}
	}

	/// <summary>
	/// Summary description for viCatchTask.
	/// </summary>
	[viTaskGroup("Basic"),
	viTaskName("catch")]
	public class viCatchTask : viTaskContainer
	{
		public viCatchTask ()
		{
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		public override void ExecuteTask()
		{
			try
			{
				base.ExecuteTask ();
			}
			catch (viJobExitException)
			{
				throw new viJobExitException ();
			}
			catch (ThreadAbortException)
			{
				throw new viJobExitException ();
			}
			catch (Exception ex)
			{
				Job.Echo (string.Format ("ERROR caught: {0}. Processing continues.", ex.Message));
				viTrace.WriteInfo ("Error caught: " + ex.Message);
			}
		}
	}


	/// <summary>
	/// Summary description for viEchoTask.
	/// </summary>
	[Serializable]
	[viTaskName("echo"),
	viTaskGroup("Basic")]
		
	public class viEchoTask : viTask
	{

		private string  _message;

		public viEchoTask()
		{
		}

		[Category ("Task"), Description ("Message to show in the console during processing.")] 
		[viTaskAttribute("message", Required=true)]
		[viStringValidator(AllowEmpty=false)]
		public string message
		{
			get {return _message;}
			set {_message = value;}
		}

		public override void ExecuteTask()
		{
			Job.Echo (_message);
		}
	}


	/// <summary>
	/// Summary description for viExecJobTask.
	/// </summary>
	[Serializable]
	[viTaskName("execjob"),
	viTaskGroup("Execute")]
	public class viExecJobTask : viTaskContainer
	{
		private string _jobFile = "";
		#region Task attributes
		private string _parameters = "";


		#endregion
		#region Constructors

		public viExecJobTask()
		{
		}

		#endregion

		#region Task attribute properties
		[Category ("Task"), Description ("File name for the job to execute.")] 
		[viTaskAttribute("file")]
		public string file
		{
			get {return _jobFile;}
			set {_jobFile = value;}
		}

		[Category ("Task"), Description ("Parameters to pass to external job.")] 
		[viTaskAttribute("parameters")]
		public string parameters
		{
			get{return _parameters;}
			set{_parameters = value;}
		}

		#endregion
		public override void ExecuteTask()
		{
			// Parameters are split on single spaces. An empty string gives one empty element, and
			// doubled spaces give empty entries.
			string[] _params = _parameters.Split (new Char [] {' '});
			viJob serverJob = viJobFile.Load (_jobFile, false, false, _params );
			if (serverJob == null)
			{
				Job.Echo ("Unable to start external job");
				throw new viJobException (string.Format ("Unable to start external job file {0}.", this._jobFile));
			}
				
			
			serverJob.Execute();
			// Nested tasks run only when the external job succeeded.
			if(!serverJob.Failed)
				base.ExecuteTask ();
		}
	}

	/// <summary>
	/// Summary description for viExecTask.
	/// </summary>
	[Serializable]
	[viTaskName("exec"),
	viTaskGroup("Execute")]
	public class viExecTask : viTaskContainer
	{
		private string				_program = "";
		#region Task attributes
		private string				_parameters = "";
		private string				_workingDir = "";
		private int					_timeout = 10;
		private int					_ifExitCode = 0;
		private bool				_checkExitCode = false;
		#endregion
		#region Constructors

		public viExecTask()
		{
		}

		#endregion

		#region Task attribute properties
		[Category ("Task"), Description ("Program file name to execute.")] 
		[viStringValidator(AllowEmpty=false)]
		[viTaskAttribute("program", Required=true)]
		public string program
		{
			get {return _program;}
			set {_program = value;}
		}

		[Category ("Task"), Description ("Parameters to pass to executing program.")] 
		[viTaskAttribute("parameters")]
		public string parameters
		{
			get{return _parameters;}
			set{_parameters = value;}
		}
		
		[Category ("Task"), Description ("Working directory for the executing program.")] 
		[viTaskAttribute("workingdir")]
		public string workingdir
		{
			get{return _workingDir;}
			set{_workingDir = value;}
		}

		[Category ("Task"), Description ("Time in seconds to wait for the program to finish execution.")] 
		[viTaskAttribute("timeout")]
		public int timeout
		{
			get{return _timeout;}
			set{_timeout = value;}
		}

		[Category ("Task"), Description ("Execute contained tasks if program exit code equals this value.")] 
		[viTaskAttribute("ifexitcode")]
		public int ifexitcode
		{
			get{return _ifExitCode;}
			set{_ifExitCode = value;}
		}

		[Category ("Task"), Description ("Check exit code.")] 
		[viTaskAttribute("checkexitcode")]
		public bool checkexitcode
		{
			get{return _checkExitCode;}
			set{_checkExitCode = value;}
		}
		#endregion

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		public override void ExecuteTask()
		{
			Process childProcess = new Process ();
			try
			{
				// With shell execution off, the program is started directly, and the working
				// directory applies to the child process.
				childProcess.StartInfo.UseShellExecute = false;
				childProcess.StartInfo.FileName = _program;
				childProcess.StartInfo.Arguments = _parameters;
				childProcess.StartInfo.WorkingDirectory = _workingDir;
				
				string msg = string.Format ("Starting '{1} ({2})' in '{0}'",
					childProcess.StartInfo.WorkingDirectory,
					childProcess.StartInfo.FileName,
					childProcess.StartInfo.Arguments);
				viTrace.WriteInfo (msg);

			
				
				childProcess.Start ();
				
				// The timeout is in seconds. The default of 10 waits 10000 milliseconds.
				childProcess.WaitForExit (_timeout * 1000);

				if (!childProcess.HasExited)
				{
					try
					{
						childProcess.Kill();
					}
					catch {}
					throw new viJobException (string.Format ("External Program {0} did not finish within {1} seconds.", _program, _timeout));
				}
				// Nested tasks run when checking is off, or when the exit code equals ifexitcode.
				// With checking on and ifexitcode 0, an exit code of 1 skips them.
				if ((!_checkExitCode) || (_checkExitCode && (_ifExitCode == childProcess.ExitCode)))
				{
					base.ExecuteTask ();
				}
			}
			catch (viJobExitException)
			{
				// A nested exit task ends the job, as it does elsewhere.
				throw;
			}
			catch (viJobException)
			{
				// The time-out and the failures of nested tasks keep their own message.
				throw;
			}
			catch (System.Exception ex)
			{
				throw new viJobException (string.Format ("'{0}' failed to start.", childProcess.StartInfo.FileName), ex);
			}
			finally
			{
				childProcess.Dispose ();
			}
		}
	}

	/// <summary>
	/// Summary description for viExitTask.
	/// </summary>
	[Serializable]
	[viTaskName("exit"),
	viTaskGroup("Basic")]
	public class viExitTask : viTask
	{
		public viExitTask()
		{
		}

		public override void ExecuteTask()
		{
			// Signals a job exit. Catch and onerror rethrow this exception rather than swallowing
			// it.
			throw new viJobExitException ();
		}
	}

	/// <summary>
	/// Summary description for viFailTask.
	/// </summary>
	[Serializable]
	[viTaskName("fail"),
	viTaskGroup("Basic")]
	public class viFailTask : viTask
	{
		private string _message = "No message.";


		public viFailTask()
		{
		}

		[Category ("Task"), Description ("Message to show when job fails.")] 
		[viTaskAttribute ("message")]
		public string message
		{
			get {return _message;}
			set {_message = value;}
		}

		public override void ExecuteTask()
		{
			// Fails the job with the configured message, which defaults to "No message.".
			throw new viJobException (_message);
		}
	}


	/// <summary>
	/// Summary description for viGCTask.
	/// </summary>
	[viTaskName("GC"),
	viTaskGroup("Basic")]
	public class viGCTask : viTask
	{
		public viGCTask()
		{
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		public override void ExecuteTask()
		{
			GC.Collect ();
		}
	}

	/// <summary>
	/// Summary description for viIntervalTask.
	/// </summary>
	[Serializable]
	[viTaskName("interval"),
	viTaskGroup("Time")]
	public class viIntervalTask : viTaskContainer
	{


		private int _seconds = 10;
		private int _minutes = 0;

		public viIntervalTask ()
		{
		}

		[Category ("Task"), Description ("Seconds to wait before reentering the loop.")] 
		[viTaskAttribute("seconds")]
		public int seconds
		{
			get {return _seconds;}
			set {_seconds = value;}
		}

		[Category ("Task"), Description ("Minutes to wait before reentering the loop.")] 
		[viTaskAttribute("minutes")]
		public int minutes
		{
			get {return _minutes;}
			set {_minutes = value;}
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		public override void ExecuteTask ()
		{
			// execute contained tasks
			while (true)
			{
				base.ExecuteTask ();
				viTimeUtils.WaitFor (_minutes, _seconds);
			}
		}
	}

	/// <summary>
	/// Summary description for viLogTask.
	/// </summary>
	[viTaskGroup("Basic"),
	viTaskName("log")]
		
	public class viLogTask : viTask
	{



		private string _file;

		
		private string  _message;

		private bool _timestamp = true;

		public viLogTask()
		{
		}

		[Category ("Task"), Description ("Log file name.")] 
		[viStringValidator(AllowEmpty=false)]
		[viTaskAttribute ("file", Required = true)]
		public string file
		{
			get {return _file;}
			set {_file = value;}
		}


		[Category ("Task"), Description ("Message to be written to the log file.")] 
		[viStringValidator(AllowEmpty=false)] 
		[viTaskAttribute ("message", Required = true)]
		public string message
		{
			get {return _message;}
			set {_message = value;}
		}

		[Category ("Task"), Description ("If set to true it will prefix each new entry in the log with timestamp.")] 
		[viTaskAttribute("timestamp")]
		public bool timestamp
		{
			get	{return _timestamp;}
			set {_timestamp = value;}
		}


		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask(taskNode);
		}
		public override void ExecuteTask()
		{
			string logFile = _file;
			// A file name with no forward or back slash is placed under the job's usedir. For
			// example, "run.log" becomes usedir\run.log.
			if (!(_file.IndexOf ("/") >= 0 || (_file.IndexOf ("\\") != -1)))
				logFile = Job.usedir + "\\" + _file;
			// Opens in append mode, so each run adds a line of the form "time, job name, message"
			// ending in CRLF; without timestamp the line is "job name, message".
			StreamWriter sw = new StreamWriter (logFile, true);
			try 
			{
				if (_timestamp)
					sw.Write (string.Format ("{0}, {1}, {2}\r\n", DateTime.Now.ToString(), Job.name, _message));
				else
					sw.Write (string.Format ("{0}, {1}\r\n", Job.name, _message));
				sw.Close();
			}
			finally 
			{
				if (sw != null)
					sw.Dispose();
			}
		}
	}

	/// <summary>
	/// Summary description for viLoopTask.
	/// </summary>
	[Serializable]
	[viTaskGroup("Basic"),
	viTaskName("loop")]
	public class viLoopTask : viTaskContainer
	{


		public viLoopTask()
		{
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);

		}

		public override void ExecuteTask ()
		{
			// execute contained tasks
			while (true)
			{
				base.ExecuteTask ();
			}
		}
	}

	/// <summary>
	/// Summary description for viOnErrorTask.
	/// </summary>
	[viTaskGroup("Basic"),
	viTaskName("onerror")]
	public class viOnErrorTask : viTaskContainer
	{
		private string _jobFile = "";
		#region Task attributes
		private string _parameters = "";


		#endregion
		#region Constructors

		public viOnErrorTask()
		{
		}

		#endregion

		#region Task attribute properties
		[Category ("Task"), Description ("File name for the job to execute.")] 
		[viTaskAttribute("file")]
		public string file
		{
			get {return _jobFile;}
			set {_jobFile = value;}
		}

		[Category ("Task"), Description ("Parameters to pass to external job.")] 
		[viTaskAttribute("parameters")]
		public string parameters
		{
			get{return _parameters;}
			set{_parameters = value;}
		}

		#endregion

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		public override void ExecuteTask()
		{
			try
			{
				string[] _params = _parameters.Split (new Char [] {' '});
				viJob serverJob = viJobFile.Load (_jobFile, false, false, _params );
				if (serverJob == null)
				{
					Job.Echo ("Unable to start external job");
					throw new viJobException (string.Format ("Unable to start external job file {0}.", this._jobFile));
				}
				
			
				serverJob.Execute();
				// Nested tasks run only when the external job failed, the reverse of execjob.
				if(serverJob.Failed)
				{
					Job.Echo (string.Format ("Job failed: {0}. Processing continues for nested tasks.",
						_jobFile));
					viTrace.WriteInfo ("Job failed: " + _jobFile);
					base.ExecuteTask ();
				}
			}
			catch (viJobExitException)
			{
				throw new viJobExitException ();
			}
			catch (ThreadAbortException)
			{
				throw new viJobExitException ();
			}
			catch (Exception ex)
			{
				Job.Echo (string.Format ("ERROR caught: {0}. Processing continues.", ex.Message));
				viTrace.WriteInfo ("Error caught: " + ex.Message);
			}
		}
	}


	/// <summary>
	/// Summary description for viPauseTask.
	/// </summary>
	[Serializable]
	[viTaskName("pause"),
	viTaskGroup("Time")]	
	public class viPauseTask : viTask
	{
		private int _seconds = 10;
		private int _minutes = 0;
		#region Task attributes
		[Category ("Task"), Description ("Minutes to wait before continue execution.")] 
		[viTaskAttribute ("minutes")]
		public int minutes
		{
			get {return _minutes;}
			set {_minutes = value;}
		}

		[Category ("Task"), Description ("Seconds to wait before continue execution.")] 
		[viTaskAttribute ("seconds")]
		public int seconds
		{
			get {return _seconds;}
			set {_seconds = value;}
		}

		#endregion

		public viPauseTask ()
		{
		}

		public override void ExecuteTask()
		{
			// Converted to milliseconds. With minutes 1 and seconds 10, the pause is 70000.
			Thread.Sleep (_seconds * 1000 + _minutes * 60 * 1000);
		}
	}


	/// <summary>
	/// Summary description for viPropertyTask.
	/// </summary>
	[Serializable]
	[viTaskGroup("Basic"),
	viTaskName("property")]
	public class viPropertyTask : viTask
	{




		private string _key;
		private string _value;

		public viPropertyTask ()
		{
		}

		#region Task properties declarations
		[Category ("Task"), Description ("Property name.")] 
		[viStringValidator(AllowEmpty=false)]
		[viTaskAttribute ("key", Required = true)]
		public string key
		{
			get {return _key;}
			set {_key = value;}
		}

		[Category ("Task"), Description ("Property value.")] 
		[viTaskAttribute ("value", Required = true)]
		public string value
		{
			get {return _value;}
			set {_value = value;}

		}
		#endregion

		public override void InitializeTask(XmlNode taskNode)
		{
			// Set while loading, so the attributes of the tasks that follow can use $(key).
			Job.SetProperty ("$(" + _key + ")", _value);
			base.InitializeTask (taskNode);
		}

		public override void ExecuteTask()
		{
		}

	}

	/// <summary>
	/// Summary description for viSubJob.
	/// </summary>
	[viTaskName("subjob"),
	viTaskGroup("Basic")]	
	public class viSubJobTask : viTaskContainer
	{
		public viSubJobTask ()
		{
		}

		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		/// <summary>
		/// The body runs on its own thread. This call returns at once without waiting for the
		/// nested tasks.
		/// </summary>
		internal override void Execute()
		{
			// create new thread to execute task
			ThreadStart starter = new ThreadStart (this.ExecuteThread);
			Thread thread = new Thread (starter);
			
			// make sure we can manipulate subthread in case of Abort
			Job.AddSubJob (thread);
			
			// start new thread which will call our override ExecuteTask
			thread.Start ();
		}

		internal override void ExecuteThread()
		{
			base.ExecuteThread ();
		}
	}



	/// <summary>
	/// Summary description for viTimeTask.
	/// </summary>
	[viTaskName("time"),
	viTaskGroup("Time")]
	public class viTimeTask : viTaskContainer
	{
		private string			_schedule;

		private List<DateTime> _arrDateTimes = new List<DateTime> ();
		private Timer _timer = null;
		// A failure of the nested tasks on the timer thread, thrown again by ExecuteTask.
		private Exception _error = null;


		public viTimeTask ()
		{
		}

		#region Task attribute properties
		[Category ("Task"), Description ("Hours and minutes to fire the event separated by commas. Example: 11:30AM")] 
		[viStringValidator(AllowEmpty=false)]
		[viTaskAttribute ("schedule", Required = true)]
		public string schedule
		{
			get {return _schedule;}
			set {_schedule = value;}
		}
		#endregion

		public override void InitializeTask (XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

		private void Fire (object stateInfo)
		{
			
			lock (this)
			{
				// The next timer is armed before the body runs; a failure of the nested tasks
				// stops it and ends the schedule.
				Reschedule ();
				try
				{
					base.ExecuteTask ();
				}
				catch (Exception ex)
				{
					_error = ex;
					_timer.Dispose ();
					_timer = null;
				}
				Monitor.Pulse (this);
			}
		}
		
		private void Reschedule ()
		{
			TimeSpan _delta = new TimeSpan (0, 0, 50);
			DateTime _machineTime = DateTime.Now;
			DateTime _now = _machineTime + _delta;
			
			_arrDateTimes.Clear ();
			string[] arrDateTimeStrings = _schedule.Split (new Char [] {','});
			foreach (string strDateTime in arrDateTimeStrings)
			{
				// In local time, a listed time earlier than now plus 50 seconds is moved to the
				// next day. For "11:30AM" at 11:29:30, today's 11:30 is before 11:30:20, so it
				// fires tomorrow at 11:30.
				DateTime _dateTime = DateTime.Parse (strDateTime);
				
				if (_dateTime < _now)
				{
					TimeSpan _day = new TimeSpan (24, 0,	0);
					_dateTime += _day;
				}

				_arrDateTimes.Add (_dateTime);
			}

			bool _needReschedule = false;
			DateTime _timerDate = _machineTime + new TimeSpan (365, 0, 0, 0, 0);
			// Picks the earliest entry after the current time and within 365 days. If none
			// qualifies, no timer is armed.
			foreach (DateTime _schedDate in _arrDateTimes)
			{
				if (_schedDate > _machineTime && _schedDate < _timerDate)
				{
					_timerDate = _schedDate;
					_needReschedule = true;
				}
			}

			if (_needReschedule)
			{
				TimerCallback _timerCallback = new TimerCallback (this.Fire);
				TimeSpan _time = (_timerDate - _machineTime);
				// A period of -1 milliseconds makes the timer one-shot. Each firing arms its
				// successor through Reschedule.
				TimeSpan _period = new TimeSpan (0, 0, 0, 0, -1);
				_timer = new Timer (_timerCallback, null, _time, _period);
			}

		}

		/// <summary>
		/// Override required by Job abstract class for execution the task.
		/// </summary>
		public override void ExecuteTask()
		{
			// Arms the first timer, then blocks this thread while a timer exists. Fire does the
			// work on a timer thread and pulses this monitor; a failure of the nested tasks is
			// thrown here, on the job's thread.
			Reschedule ();
			lock (this)
			{
				while (_timer != null)
				{
					Monitor.Wait (this);
				}
				if (_error != null)
				{
					Exception error = _error;
					_error = null;
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
				}
			}

		}
	} // viTimeTask

}

namespace bradato.xproc
{
	/// <summary>
	/// Summary description for viXProcVersion.
	/// </summary>
	public class viXProcVersion
	{
		// Build starting is 1055
		private const string _version = "1.165. Build 1055";
		private viXProcVersion (){}
		public static string Version
		{
			get {return _version;}
		}
	}
}
