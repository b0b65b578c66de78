/*
 * Runs one SQL statement over ODBC as a job task named sqlexecute, discarding any result. The sql
 * and connection values come from required, non-empty task attributes, and ExecuteTask hands them
 * to viOdbcUtil.ExecuteSQL, which opens and disposes its own connection on each call.
 */
using System;
using System.Xml;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

using bradato.odbctasks;

namespace bradato.odbctasks.tasks
{
	/// <summary>
	/// ODBC SQL Execute Task. No recordset returned.
	/// </summary>
	[viTaskGroupAttribute("ODBC")][viTaskNameAttribute("sqlexecute")]
	[Serializable] public class viSQLExecuteTask : viTask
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
		public viSQLExecuteTask() : base()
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
				// ExecuteSQL catches OdbcException, and ShowException rethrows it as a plain
				// Exception listing each ODBC error's message, native code, source and SQL state,
				// so database failures still reach the catch below.
				viOdbcUtil.ExecuteSQL(_connection, _sql);
			}
			catch(Exception taskException)
			{
				// The original failure is kept as the inner exception.
				throw new viJobException("sqlexecute execution failed.", taskException);
			}
		}

		#endregion
	}
}
