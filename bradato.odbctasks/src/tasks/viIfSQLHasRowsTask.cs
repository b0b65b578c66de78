using System;
using System.Xml;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

using bradato.odbctasks;

namespace bradato.odbctasks.tasks
{
	/// <summary> Executes the specified sql via ODBC and runs the contained tasks if the query has results. </summary>
	[viTaskGroupAttribute("ODBC")][viTaskNameAttribute("ifsqlhasrows")]
	[Serializable] public class viIfSQLHasRowsTask : viTaskContainer
	{
		#region class members

		private string _sql				= "";
		private string _connection		= "";

		[Description("SQL statement for execution."), Category("Task")]
		[viTaskAttributeAttribute("sql", Required=true),viStringValidatorAttribute (AllowEmpty = false)]
		public string sql			{get{ return _sql;} set{ _sql = value;}}

		[viTaskAttributeAttribute("connection", Required=true),viStringValidatorAttribute (AllowEmpty = false)]
		[Description("Connection string, example: DSN=datasource;UID=myname;PWD=mypassword."), Category("Task")]
		public string connection	{get{ return _connection;} set{ _connection = value;}}

		#endregion

		#region class constructor

		/// <summary> Constructor </summary>
		public viIfSQLHasRowsTask() : base()
		{ }

		#endregion

		#region class methods

		/// <summary> Process the configuration of the _Task. Called immediately after its instantiation. </summary>
		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask(taskNode);
		}

		/// <summary> Execute the task. </summary>
		public override void ExecuteTask()
		{ 
			try
			{
				// The query is checked once, and its connection is closed before the children
				// start. The child tasks run at most once, and not at all when no rows come back.
				if (viOdbcUtil.IfSQLHasRows(_connection, _sql)) 
				  base.ExecuteTask();
			}
			catch(Exception taskException)
			{
				// Failures from the query and from the child tasks are both wrapped in
				// viJobException.
				throw new viJobException("ifsqlhasrows execution failed.", taskException);
			}
		}

		#endregion
	}
}
