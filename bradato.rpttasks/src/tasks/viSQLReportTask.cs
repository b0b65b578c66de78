using System;
using bradato.xproc.attributes;
using System.ComponentModel;
using bradato.xproc;
using System.Xml;

namespace bradato.rpttasks.tasks
{
	/// <summary>
	/// SQL report task.
	/// </summary>
	[ Serializable() ]
	[ viTaskName( "sqlreport" ) ]
	[ viTaskGroup("Report") ]
	public class viSQLReportTask : viTask
	{
		/// <summary>
		/// Replaced by the "connection" attribute, which is marked required and non-empty. Its
		/// value is passed unchanged to OdbcConnection.
		/// </summary>
		private string _connection = "";
		/// <summary>
		/// Default only. The "table" attribute is marked required and non-empty, so task XML
		/// supplies the name.
		/// </summary>
		private string _table = "EP_REPORT";

		/// <summary>
		/// Creates task.
		/// </summary>
		public viSQLReportTask()
		{}

		/// <summary>
		/// Connection string, example: DSN=datasource;UID=myname;PWD=mypassword.
		/// </summary>
		[ viStringValidator( AllowEmpty=false ) ]
		[ viTaskAttribute("connection", Required=true) ]
		[ Description("Connection string, example: DSN=datasource;UID=myname;PWD=mypassword.") ]
		[ CategoryAttribute("Task") ]
		public string connection
		{
			set { _connection = value; }
			get { return _connection; }
		}

		/// <summary>
		/// SQL table name where report will be saved.
		/// </summary>
		[ viStringValidator( AllowEmpty=false ) ]
		[ viTaskAttribute("table", Required=true) ]
		[ Description("SQL table name where report will be saved.") ]
		[ CategoryAttribute("Task") ]
		public string table
		{
			set { _table = value; }
			get { return _table; }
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
				// The listener receives the connection and table strings current at registration.
				// Later changes to the properties do not reach it.
				Job.Register( new viSQLReportListener( _connection, _table ) );
			}
			catch( Exception ex )
			{
				throw new viJobException( "sqlreport execution failed.", ex );
			}
		}
	}
}
