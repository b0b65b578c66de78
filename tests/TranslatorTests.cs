/*
 * Checks the xtranslator and splitfiles tasks. Each xtranslator test writes a small map with its
 * query filled in and runs the job through Run. Run loads the job, registers a Listener and
 * executes every task once. The test then compares the output file, the echoed lines and the
 * report items the Listener collected as joined text. splitfiles is checked through the piece
 * files it writes beside its inputs.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using bradato.epreport;
using bradato.xproc;
using Xunit;

namespace bradato.Tests
{
	public class TranslatorTests
	{
		/// <summary>
		/// Records each report item as map|source|dest|input|output, so one item compares as one
		/// string.
		/// </summary>
		private class Listener : viReportListener
		{
			public readonly List<string> Items = new List<string>();

			public override void Send(viReportItem item)
			{
				Items.Add(string.Join("|", item.MapFile, item.SourceName, item.DestName, item.Input, item.Output));
			}
		}

		/// <summary>
		/// {0} takes the query. param property='region' supplies the region property to the query's
		/// ?, and the output field property='batch' writes the batch property in place of an input
		/// field.
		/// </summary>
		private const string Map = "<map><property name='batch' value='0'/><property name='region' value='south'/>"
			+ "<input delimiter=','><field name='id'/><field name='name'/><field name='qty'/>"
			+ "<query>{0}</query><param property='region'/></input>"
			+ "<output delimiter=';'><field name='id'/><field property='batch'/><field name='name'/></output></map>";

		private static string WriteMap(string dir, string query)
		{
			string file = Path.Combine(dir, "orders.xmp");
			File.WriteAllText(file, string.Format(Map, query));
			return file;
		}

		private static viJob Run(TestJobs echo, Listener listener, string xml)
		{
			// Registering before any task executes makes sure the listener receives the items the
			// translation sends.
			viJob job = echo.Load(xml);
			job.Register(listener);
			foreach (viTask task in job)
				task.ExecuteTask();
			return job;
		}

		[Fact]
		public void XTranslatorTranslatesEachFileOfTheFolderThenRunsItsTasks()
		{
			string dir = TestJobs.NewTempDir();
			string map = WriteMap(dir, "");
			Directory.CreateDirectory(Path.Combine(dir, "in", "sub"));
			Directory.CreateDirectory(Path.Combine(dir, "out"));
			// Record 2 holds only an id, so it produces a warning and no output line. Records 1
			// and 3 are written.
			File.WriteAllText(Path.Combine(dir, "in", "a.csv"), "1,ann,5\n2\n3,cy,7\n");
			File.WriteAllText(Path.Combine(dir, "in", "sub", "b.csv"), "4,dee,1\n");
			File.WriteAllText(Path.Combine(dir, "in", "c.txt"), "x\n");
			// The stale text must be gone after the run, which shows an existing output file is
			// replaced.
			File.WriteAllText(Path.Combine(dir, "out", "a.csv"), "stale\n");
			// batch=7 in parameters sets the batch property, which appears as the second field of
			// every output line.
			string task = "<xtranslator input='" + dir + "\\in\\*.csv' output='" + Path.Combine(dir, "out") + "' mapfile='" + map
				+ "' parameters='orders batch=7 ID:batch=9 =x' license='none' includedirectories='{0}'><echo message='next'/></xtranslator>";

			TestJobs echo = new TestJobs();
			Listener listener = new Listener();
			Run(echo, listener, "<job verbose='false'>" + string.Format(task, "false") + "</job>");
			Assert.Equal("1;7;ann\n3;7;cy\n", File.ReadAllText(Path.Combine(dir, "out", "a.csv")));
			// With includedirectories='false' the sub folder is skipped, and c.txt doesn't match
			// *.csv.
			Assert.False(File.Exists(Path.Combine(dir, "out", "b.csv")));
			Assert.Equal(new[] { "next" }, echo.Lines);
			// One item is reported for a.csv, with File as both the input and the output kind.
			Assert.Equal(new[] { map + "|" + Path.Combine(dir, "in", "a.csv") + "|" + Path.Combine(dir, "out", "a.csv") + "|File|File" }, listener.Items);

			echo = new TestJobs();
			// With includedirectories='true' both files are translated, so "next" is echoed twice.
			// The listener is shared with the first run and reaches three items.
			Run(echo, listener, "<job verbose='true'>" + string.Format(task, "true") + "</job>");
			Assert.Equal("4;7;dee\n", File.ReadAllText(Path.Combine(dir, "out", "b.csv")));
			// Verbose mode adds " Task: " progress lines, which are filtered out here. It also
			// adds the record warning and the completion line.
			Assert.Equal(new[] { "Record 2: field 'name' is missing.", "Translation completed without warnings." },
				echo.Lines.FindAll(line => !line.Contains(" Task: ") && line != "next"));
			Assert.Equal(2, echo.Lines.FindAll(line => line == "next").Count);
			Assert.Equal(3, listener.Items.Count);
		}

		[Fact]
		public void XTranslatorReadsTheRowsOfTheMapsQueryFromADsn()
		{
			string connection = Environment.GetEnvironmentVariable("BRADATO_ODBC");
			Assert.False(string.IsNullOrEmpty(connection), "BRADATO_ODBC is not set");
			string dir = TestJobs.NewTempDir();
			string table = "tr_" + Guid.NewGuid().ToString("N");
			using (OdbcConnection db = new OdbcConnection(connection))
			{
				db.Open();
				new OdbcCommand("CREATE TABLE " + table + " (id int, name varchar(20), region varchar(10))", db).ExecuteNonQuery();
				try
				{
					// The NULL name makes record 2 incomplete. The query's region parameter leaves
					// out the south row.
					foreach (object[] row in new[] { new object[] { 1, "ann", "north" }, new object[] { 2, DBNull.Value, "north" },
						new object[] { 3, "cy", "north" }, new object[] { 4, "dee", "south" } })
					{
						OdbcCommand insert = new OdbcCommand("INSERT INTO " + table + " VALUES (?, ?, ?)", db);
						foreach (object value in row)
							insert.Parameters.AddWithValue("p", value);
						insert.ExecuteNonQuery();
					}
					string map = WriteMap(dir, "SELECT id, name FROM " + table + " WHERE region = ? ORDER BY id");
					string output = Path.Combine(dir, "out.csv");
					TestJobs echo = new TestJobs();
					Listener listener = new Listener();
					// The connection string itself is the input. region=north fills the query's
					// parameter, and batch=3 fills the output field.
					Run(echo, listener, "<job verbose='true'><xtranslator input='" + connection + "' output='" + output + "' mapfile='" + map
						+ "' parameters='orders region=north batch=3' license='none'/></job>");
					Assert.Equal("1;3;ann\n3;3;cy\n", File.ReadAllText(output));
					Assert.Contains("Record 2: field 'name' is missing.", echo.Lines);
					// For ODBC input, the reported source name is "bradato" and the input kind is
					// ODBC.
					Assert.Equal(new[] { map + "|bradato|" + output + "|ODBC|File" }, listener.Items);
				}
				finally
				{
					new OdbcCommand("DROP TABLE " + table, db).ExecuteNonQuery();
				}
			}
		}

		[Fact]
		public void XTranslatorFailsOnAMissingMapOrAnEmptyInput()
		{
			string dir = TestJobs.NewTempDir();
			string map = WriteMap(dir, "");
			string job = "<job><xtranslator input='{0}' output='" + Path.Combine(dir, "o.csv") + "' mapfile='{1}' license='none'/></job>";
			// A map path that doesn't exist fails with a FileNotFoundException, wrapped in
			// viJobException.
			Exception ex = Assert.Throws<viJobException>(() => new TestJobs().Run(string.Format(job, dir + "\\*.csv", map + ".none")));
			Assert.Equal("XTranslator execution failed.", ex.Message);
			Assert.IsType<FileNotFoundException>(ex.InnerException);
			// An empty input fails with its own message, before any file is read.
			ex = Assert.Throws<viJobException>(() => new TestJobs().Run(string.Format(job, "", map)));
			Assert.Equal("XTranslator execution failed.", ex.Message);
			Assert.Equal("Input property is invalid.", ex.InnerException.Message);
		}

		[Fact]
		public void SplitFilesCutsEachFileAtTheBoundaryWithOrWithoutTheHeader()
		{
			string dir = TestJobs.NewTempDir();
			// Each file holds two ST* pieces. For a.edi the ISA line before the first boundary is
			// the header, and for b.edi the GS line.
			File.WriteAllText(Path.Combine(dir, "a.edi"), "ISA\nST*1\nA\nST*2\nB\n");
			File.WriteAllText(Path.Combine(dir, "b.edi"), "GS\nST*3\nC\nST*4\n");
			string job = "<job><splitfiles dir='" + dir + "' pattern='*.edi' outputpattern='out*.txt' boundary='ST*' keepheader='{0}'/></job>";
			new TestJobs().Run(string.Format(job, "true"));
			List<string> pieces = new List<string>();
			foreach (string name in new[] { "out1_1.txt", "out1_2.txt", "out2_1.txt", "out2_2.txt" })
				pieces.Add(File.ReadAllText(Path.Combine(dir, name)));
			pieces.Sort();
			Assert.Equal(new[] { "GS\nST*3\nC\n", "GS\nST*4\n", "ISA\nST*1\nA\n", "ISA\nST*2\nB\n" }, pieces);
			// Two inputs plus four pieces: the input files stay in place.
			Assert.Equal(6, Directory.GetFiles(dir).Length);

			File.Delete(Path.Combine(dir, "b.edi"));
			// The folder may end in '/'.
			new TestJobs().Run(string.Format(job, "false").Replace("dir='" + dir + "'", "dir='" + dir + "/'"));
			// keepheader='false' drops the ISA line. a.edi is now the only input, so its pieces
			// are numbered 1.
			Assert.Equal("ST*1\nA\n", File.ReadAllText(Path.Combine(dir, "out1_1.txt")));
			Assert.Equal("ST*2\nB\n", File.ReadAllText(Path.Combine(dir, "out1_2.txt")));
		}
	}
}
