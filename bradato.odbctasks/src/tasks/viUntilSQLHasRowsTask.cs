using System;
using System.Xml;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

using bradato.odbctasks;

namespace bradato.odbctasks.tasks
{
	/// <summary>
	/// Executes the specified sql via ODBC and repeats the contained tasks until the query has no results.
	/// </summary>
	[viTaskGroupAttribute("ODBC")][viTaskNameAttribute("untilsqlhasrows")]
	[Serializable] public class viUntilSQLHasRowsTask : viTaskContainer
	{
		#region class members

		private string _sql				= "";
		private string _connection		= "";

		[Description("SQL statement for execution."), Category("Task")]
		[viTaskAttributeAttribute("sql", Required=true),viStringValidatorAttribute (AllowEmpty = false)]
		public string sql			{get{ return _sql;} set{ _sql = value;}}

		[Description("Connection string, example: DSN=datasource;UID=myname;PWD=mypassword."), Category("Task")]
		[viTaskAttributeAttribute("connection", Required=true),viStringValidatorAttribute (AllowEmpty = false)]
		public string connection	{get{ return _connection;} set{ _connection = value;}}

		#endregion

		#region class constructor

		/// <summary> Constructor </summary>
		public viUntilSQLHasRowsTask() : base()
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
				// The query runs again before every pass, each time on a new connection. The loop
				// stops only when it returns no rows, so the child tasks must change what the
				// query sees or it never ends.
				while (viOdbcUtil.IfSQLHasRows(_connection, _sql))
				  base.ExecuteTask();
			}
			catch(Exception taskException)
			{
				// A failure in the query or in any child task ends the loop and is wrapped here.
				throw new viJobException("untilsqlhasrows execution failed.", taskException);
			}
		}


		#endregion
	}
}
