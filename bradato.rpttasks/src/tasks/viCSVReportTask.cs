using System;
using System.ComponentModel;
using bradato.xproc.attributes;
using bradato.xproc;
using System.Xml;

namespace bradato.rpttasks.tasks
{
	/// <summary>
	/// CSV report task.
	/// </summary>
	[ Serializable() ]
	[ viTaskName( "csvreport" ) ]
	[ viTaskGroup("Report") ]
	public class viCSVReportTask : viTask
	{
		/// <summary>
		/// Replaced by the "filename" attribute, which is marked required and non-empty.
		/// </summary>
		private string _fileName = "";
		
		/// <summary>
		/// Creates task.
		/// </summary>
		public viCSVReportTask()
		{}

		/// <summary>
		/// Path and file name where reporting information should be saved.
		/// </summary>
		[ viStringValidator( AllowEmpty=false ) ]
		[ viTaskAttribute("filename", Required=true) ]
		[ Description("Path and file name where reporting information should be saved.") ]
		[ CategoryAttribute("Task") ]
		public string filename
		{
			set { _fileName = value; }
			get { return _fileName; }
		}
		
		/// <summary>
		/// Initializes task.
		/// </summary>
		/// <param name="taskNode"></param>
		public override void InitializeTask( XmlNode taskNode )
		{
			base.InitializeTask( taskNode );		
		}

		/// <summary>
		/// Executes task.
		/// </summary>
		public override void ExecuteTask()
		{
			try
			{
				// This task writes nothing itself. Lines appear only when the job sends report
				// items to the registered listener.
				Job.Register( new viCSVReportListener( _fileName, Job ) );
			}
			catch( Exception ex )
			{
				throw new viJobException( "csvreport execution failed.", ex );
			}
		}
	}
}
