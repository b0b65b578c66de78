/*
 * Checks the ODBC tasks and the report tasks against a live database. Each test creates its own
 * uniquely named table, runs a job that queries or writes it, checks the result with direct
 * statements and drops the table in finally. Sql opens a connection per statement and binds values
 * in order, and Table builds on Sql. Run formats the task XML with the escaped connection string
 * in place of {0}. Failing statements come back as viJobException, whose inner message carries the
 * ODBC error text and SQLSTATE.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Security;
using bradato.epreport;
using bradato.xproc;
using Xunit;

namespace bradato.Tests
{
	/// <summary>
	/// ODBC tasks and report tasks. The database is reached through the ODBC connection
	/// string in BRADATO_ODBC (.ci/run starts PostgreSQL and sets it; see README).
	/// </summary>
	public class OdbcReportTests
	{
		/// <summary>
		/// Read on every use. It throws when the variable is unset, so a missing database shows up
		/// as this message rather than as a connection failure.
		/// </summary>
		private static string Odbc
		{
			get
			{
				string connection = Environment.GetEnvironmentVariable("BRADATO_ODBC");
				if (string.IsNullOrEmpty(connection))
					throw new InvalidOperationException("BRADATO_ODBC is not set: see README, ODBC tasks.");
				return connection;
			}
		}

		/// <summary>A table name of its own for each test, created with one column and a row per value.</summary>
		private static string Table(string column, params object[] rows)
		{
			// The "N" format gives 32 hex digits with no dashes, so the name is a plain identifier
			// and doesn't clash with other tests.
			string table = "t_" + Guid.NewGuid().ToString("N");
			Sql("CREATE TABLE " + table + " (" + column + ")");
			foreach (object row in rows)
				Sql("INSERT INTO " + table + " VALUES (?)", row);
			return table;
		}

		/// <summary>Runs the statement with the values bound to its ? parameters in order.</summary>
		private static object Sql(string sql, params object[] values)
		{
			using (OdbcConnection connection = new OdbcConnection(Odbc))
			{
				connection.Open();
				OdbcCommand command = new OdbcCommand(sql, connection);
				foreach (object value in values)
					command.Parameters.AddWithValue("p", value);
				// ExecuteScalar returns the first column of the first row, which is how COUNT(*)
				// results reach the asserts.
				return command.ExecuteScalar();
			}
		}

		/// <summary>Runs the tasks as a job whose {0} stands for the connection string.</summary>
		private static TestJobs Run(string tasks)
		{
			TestJobs echo = new TestJobs();
			// Escape turns quotes, & and angle brackets into entities, so the connection string
			// survives inside an attribute. Because string.Format is used, any literal brace in
			// tasks would have to be doubled.
			echo.Run("<job verbose='false'>" + string.Format(tasks, SecurityElement.Escape(Odbc)) + "</job>");
			return echo;
		}

		[Fact]
		public void SqlExecuteRunsAStatementAndAFailingOneGivesTheOdbcErrorText()
		{
			string table = Table("n INT");
			try
			{
				Run("<sqlexecute connection='{0}' sql='INSERT INTO " + table + " VALUES (1), (2)'/>");
				Assert.Equal("2", Sql("SELECT COUNT(*) FROM " + table).ToString());

				// The &apos; entities put quotes around x inside the attribute, so the statement
				// inserts text into the INT column and the database rejects it.
				viJobException ex = Assert.Throws<viJobException>(() => Run("<sqlexecute connection='{0}' sql='INSERT INTO " + table + " VALUES (&apos;x&apos;)'/>"));
				Assert.Equal("sqlexecute execution failed.", ex.Message);
				// The inner message lists each ODBC error by index, starting with #0, then its
				// message and the SQLSTATE.
				Assert.StartsWith("Index #0\nMessage: ", ex.InnerException.Message);
				Assert.Contains("invalid input syntax for type integer", ex.InnerException.Message);
				Assert.Contains("SQL: 22P02", ex.InnerException.Message);
			}
			finally
			{
				Sql("DROP TABLE " + table);
			}
		}

		[Fact]
		public void IfSqlHasRowsRunsItsTasksOnlyWhenTheQueryReturnsRows()
		{
			string table = Table("n INT", 1);
			try
			{
				TestJobs echo = Run("<ifsqlhasrows connection='{0}' sql='SELECT n FROM " + table + " WHERE n = 1'><echo message='one'/></ifsqlhasrows>"
					+ "<ifsqlhasrows connection='{0}' sql='SELECT n FROM " + table + " WHERE n = 2'><echo message='two'/></ifsqlhasrows>");
				Assert.Equal(new[] { "one" }, echo.Lines);

				viJobException ex = Assert.Throws<viJobException>(() => Run("<ifsqlhasrows connection='{0}' sql='SELECT x FROM " + table + "'><echo message='x'/></ifsqlhasrows>"));
				Assert.Equal("ifsqlhasrows execution failed.", ex.Message);
				// Selecting a column that doesn't exist fails with SQLSTATE 42703. It isn't
				// treated as a query with no rows.
				Assert.Contains("SQL: 42703", ex.InnerException.Message);
			}
			finally
			{
				Sql("DROP TABLE " + table);
			}
		}

		[Fact]
		public void UntilSqlHasRowsRepeatsItsTasksUntilTheyEmptyTheQuery()
		{
			string table = Table("n INT", 1, 2, 3);
			try
			{
				// Each pass deletes the smallest n. After three passes the query returns no rows
				// and the loop stops, so "pass" is echoed three times.
				TestJobs echo = Run("<untilsqlhasrows connection='{0}' sql='SELECT n FROM " + table + "'><echo message='pass'/>"
					+ "<sqlexecute connection='{0}' sql='DELETE FROM " + table + " WHERE n = (SELECT MIN(n) FROM " + table + ")'/></untilsqlhasrows>");
				Assert.Equal(new[] { "pass", "pass", "pass" }, echo.Lines);
				Assert.Equal("0", Sql("SELECT COUNT(*) FROM " + table).ToString());
			}
			finally
			{
				Sql("DROP TABLE " + table);
			}
		}

		/// <summary>
		/// Fixed input, output and time values let the report entries be compared as exact text.
		/// </summary>
		private static viReportItem Item()
		{
			viReportItem item = new viReportItem();
			item.SetInputReport("map.xtr", "file", "in.edi");
			item.SetOutputReport("map.xtr", "xml", "out.xml");
			item.ProcessDateTime = new DateTime(2024, 5, 6, 7, 8, 9);
			return item;
		}

		[Fact]
		public void CsvAndXmlReportsWriteOneEntryPerItemAndBareNamesLandUnderUseDir()
		{
			// The report tasks are found in the job's tasksdir, which is also its usedir.
			string dir = TestJobs.NewTempDir();
			// The report tasks' assembly is copied into the new folder, which then serves as the
			// job's tasksdir.
			File.Copy(Path.Combine(TestJobs.Dir, "bradato.rpttasks.dll"), Path.Combine(dir, "bradato.rpttasks.dll"));
			string other = TestJobs.NewTempDir();
			string xmlFile = Path.Combine(other, "report.xml");
			// report.csv is a bare name, so it lands in dir. xmlFile is a full path, so it lands
			// in other. Each Send below adds one entry to both reports.
			viJob job = new TestJobs().Run("<job tasksdir='" + dir + "'><csvreport filename='report.csv'/><xmlreport filename='" + xmlFile + "'/></job>");
			job.Send(Item());
			job.Send(Item());

			// Formatted with the parameterless ToString, matching how the time appears in both
			// reports.
			string date = new DateTime(2024, 5, 6, 7, 8, 9).ToString();
			string line = "\"map.xtr\", \"in.edi\", \"out.xml\", \"file\", \"xml\", \"" + date + "\"\r\n";
			Assert.Equal(line + line, File.ReadAllText(Path.Combine(dir, "report.csv")));
			string block = "<report>\r\n    <mapfile>map.xtr</mapfile>\r\n    <sourcename>in.edi</sourcename>\r\n    <destname>out.xml</destname>\r\n"
				+ "    <input>file</input>\r\n    <output>xml</output>\r\n    <processdatetime>" + date + "</processdatetime>\r\n</report>\r\n";
			Assert.Equal(block + block, File.ReadAllText(xmlFile));
			// other holds only report.xml, which shows the bare CSV name did not resolve there.
			Assert.Equal(new[] { "report.xml" }, Array.ConvertAll(Directory.GetFiles(other), Path.GetFileName));

			viReportItem odd = Item();
			// The ampersand and angle brackets must be escaped in the XML report. LoadXml fails on
			// unescaped text, and InnerText returns the original name.
			odd.SetInputReport("map.xtr", "file", "R&D <1>.edi");
			job.Send(odd);
			System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
			// The file holds one report element per item, so it is wrapped in a single root
			// element before parsing.
			xml.LoadXml("<reports>" + File.ReadAllText(xmlFile) + "</reports>");
			Assert.Equal("R&D <1>.edi", xml.SelectNodes("//sourcename")[2].InnerText);
		}

		[Fact]
		public void SqlReportWritesOneRowPerItemIntoTheShippedTable()
		{
			// The part's schema, under a table name of this test's own.
			string table = "r_" + Guid.NewGuid().ToString("N");
			// report.sql creates a table called EP_REPORT. Replacing that name gives this test its
			// own table.
			Sql(File.ReadAllText(Path.Combine(TestJobs.Dir, "sql", "report.sql")).Replace("EP_REPORT", table));
			try
			{
				viJob job = new TestJobs().Load("<job><sqlreport connection='" + SecurityElement.Escape(Odbc) + "' table='" + table + "'/></job>");
				// Each task is executed once before any item is sent to the job.
				foreach (viTask task in job)
					task.ExecuteTask();
				job.Send(Item());

				Assert.Equal("1", Sql("SELECT COUNT(*) FROM " + table).ToString());
				// The || operator joins the columns in SQL. The stored time must read back in the
				// same text form as the DateTime's ToString.
				Assert.Equal("map.xtr|in.edi|out.xml|file|xml|" + new DateTime(2024, 5, 6, 7, 8, 9),
					Sql("SELECT MAPFILE || '|' || SOURCENAME || '|' || DESTNAME || '|' || INPUT || '|' || OUTPUT || '|' || PROCESSDATETIME FROM " + table));

				Sql("DROP TABLE " + table);
				// Once the table is dropped, Send fails with SQLSTATE 42P01. That is why the
				// finally block uses IF EXISTS.
				viJobException ex = Assert.Throws<viJobException>(() => job.Send(Item()));
				Assert.Equal("sqlreport execution failed.", ex.Message);
				Assert.Contains("SQL: 42P01", ex.InnerException.Message);
			}
			finally
			{
				Sql("DROP TABLE IF EXISTS " + table);
			}
		}
	}
}
