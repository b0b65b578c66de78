/*
 * Runs the formxt task through TestJobs against an example X12 purchase order and small temporary
 * maps, then checks the written forms, the numbered log entries and the lines the job echoed. Job
 * builds the job XML that every test runs, Map writes a map file, and Log pulls the log entries
 * out of the echoed lines in their original order. Each test also checks where the nested echo
 * lands among the other lines. A readable map lets the nested tasks run after the form work, even
 * when an input fails. A map that cannot be read stops the job before they run.
 */
using System;
using System.IO;
using System.Linq;
using bradato.xproc;
using Xunit;

namespace bradato.Tests
{
	/// <summary>
	/// formxt checks no licence key of its own (its license attribute only becomes the map parameter
	/// "license"), so its jobs run whole behind the runner's check.
	/// </summary>
	public class FormXTTests
	{
		/// <summary>
		/// The examples folder is found two levels above TestJobs.Dir, so the tests depend on that
		/// layout of the checkout.
		/// </summary>
		static readonly string Examples = Path.GetFullPath(Path.Combine(TestJobs.Dir, "..", "..", "examples"));
		static readonly string Sample = Path.Combine(Examples, "po850.x12");

		/// <summary>
		/// Every job nests an echo of "nested" inside formxt, so a test can see whether the nested
		/// tasks ran and whether they came after the form work. The verbose flag decides whether
		/// the runner adds its own lines.
		/// </summary>
		static string Job(string map, string input, string output, string parameters = "", string verbose = "true")
		{
			return "<job verbose='" + verbose + "'><formxt mapfile='" + map + "' input='" + input + "' output='" + output
				+ "' parameters='" + parameters + "' license='KEY-1'><echo message='nested'/></formxt></job>";
		}

		static string Map(string dir, string text)
		{
			string file = Path.Combine(dir, "test.fxt");
			File.WriteAllText(file, text);
			return file;
		}

		static string[] Log(TestJobs echo)
		{
			// A line such as "Log: x Entry: 1 Message: ..." is cut at the space before " Entry: ",
			// and the +1 drops that space, which leaves "Entry: 1 Message: ...". Lines without the
			// "Log: " prefix are ignored.
			return echo.Lines.Where(l => l.StartsWith("Log: ")).Select(l => l.Substring(l.IndexOf(" Entry: ") + 1)).ToArray();
		}

		[Fact]
		public void TheExampleMapFillsAFormFromAnX12File()
		{
			string output = Path.Combine(TestJobs.NewTempDir(), "form.txt");
			TestJobs echo = new TestJobs();
			// The parameters string's first token, "formxt", never becomes a value; only
			// approver=Purchasing reaches the map, as the form's last line shows.
			echo.Run(Job(Path.Combine(Examples, "po850.fxt"), Sample, output, "formxt approver=Purchasing"));
			Assert.Equal(new[] {
				"PURCHASE ORDER PO-1001                    dated 20240115", "From SENDER to RECEIVER", "",
				"Ship to: Acme Warehouse, 1 Main Street", "First item: 10 EA of W-100 at 9.95", "Line items: 2", "",
				"Approved by: Purchasing" }, File.ReadAllLines(output));
			// A verbose run with nothing wrong logs no entries and echoes no "FormXT finished"
			// status line.
			Assert.Empty(Log(echo));
			Assert.DoesNotContain(echo.Lines, l => l.StartsWith("FormXT finished"));
			Assert.Contains("nested", echo.Lines);
		}

		[Fact]
		public void OneFormPerFileOfAFolderAndUnreadableInputIsAnError()
		{
			string dir = TestJobs.NewTempDir(), output = TestJobs.NewTempDir();
			File.Copy(Sample, Path.Combine(dir, "a.x12"));
			// b.x12 differs from a.x12 only in its purchase order number, so each output file can
			// be tied back to its input.
			File.WriteAllText(Path.Combine(dir, "b.x12"), File.ReadAllText(Sample).Replace("PO-1001", "PO-2002"));
			File.WriteAllText(Path.Combine(dir, "c.x12"), "not EDI");
			File.WriteAllText(Path.Combine(dir, "d.txt"), "not matched");
			string map = Map(TestJobs.NewTempDir(), "[form]\n{BEG03} {N104}\n");
			TestJobs echo = new TestJobs();
			echo.Run(Job(map, Path.Combine(dir, "*.x12"), output));
			// Only inputs matching *.x12 are read, and each output takes its input's name with
			// .txt. c.x12 fails, so no c.txt is written, and d.txt is never touched.
			Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
			Assert.Equal("PO-1001 1001\n", File.ReadAllText(Path.Combine(output, "a.txt")));
			Assert.Equal("PO-2002 1001\n", File.ReadAllText(Path.Combine(output, "b.txt")));
			// The unreadable file becomes one error entry that has no segment and position 0, and
			// the other files are still formed.
			Assert.Equal(new[] { "Entry: 1 Message: Error, , 0, Unable to detect separators in " + Path.Combine(dir, "c.x12") }, Log(echo));
			Assert.Contains("FormXT finished with errors", echo.Lines);
			// Runner lines that start with "<<" are skipped here, so this shows that the nested
			// echo is the last thing the job printed.
			Assert.Equal("nested", echo.Lines.Last(l => !l.StartsWith("<<")));

			// A single file that isn't there is an error too, and the run still ends with its nested tasks.
			echo = new TestJobs();
			// verbose is off, so apart from the error the echo should hold only the runner's first
			// line and the nested echo.
			echo.Run(Job(map, Path.Combine(dir, "none.x12"), Path.Combine(output, "x.txt"), "", "false"));
			Assert.StartsWith("Entry: 1 Message: Error, , 0, Unable to read " + Path.Combine(dir, "none.x12"), Log(echo).Single());
			Assert.Equal(new[] { echo.Lines[0], "nested" }, echo.Lines);
			// A failed single input leaves no output file behind.
			Assert.False(File.Exists(Path.Combine(output, "x.txt")));
		}

		[Fact]
		public void ParametersAfterTheFirstTokenFillTheFormAndMissingValuesWarn()
		{
			string dir = TestJobs.NewTempDir(), output = Path.Combine(dir, "form.txt");
			string map = Map(dir, "; comment\nSuppressMultipleNotifications=false\n[form]\n{$first}|{$second}|{$ID:x}|{$input}|{$output}|{$license}|{BEG04}|{ZZ01}\n");
			TestJobs echo = new TestJobs();
			// The first token "first=1" is dropped, so {$first} warns. "second=2=3" splits at its
			// first '=' only, giving "2=3". "ID:x=4" still leaves {$ID:x} empty, and "plain" has
			// no '='. input=wrong and license=wrong do not replace the task's own input path or
			// license attribute.
			echo.Run(Job(map, Sample, output, "first=1 second=2=3 ID:x=4 plain input=wrong license=wrong"));
			// The fields, traced in map order, are empty, "2=3", empty, the input path, the output
			// path, the license attribute, then empty BEG04 and ZZ01.
			Assert.Equal("|2=3||" + Sample + "|" + output + "|KEY-1||\n", File.ReadAllText(output));
			// A placeholder that names a BEG element reports segment BEG and position 4, while
			// {ZZ01} reports no segment and position 0. Entries are numbered from 1 in the order
			// found.
			Assert.Equal(new[] {
				"Entry: 1 Message: Warning, , 0, No value for {$first} in po850.x12",
				"Entry: 2 Message: Warning, , 0, No value for {$ID:x} in po850.x12",
				"Entry: 3 Message: Warning, BEG, 4, No value for {BEG04} in po850.x12",
				"Entry: 4 Message: Warning, , 0, No value for {ZZ01} in po850.x12" }, Log(echo));
			Assert.Contains("FormXT finished with warnings", echo.Lines);

			// The map's SuppressMultipleNotifications keeps only the first item about a segment; items
			// about no segment, as an unreadable input's error, all stay.
			map = Map(dir, "SuppressMultipleNotifications=true\n[form]\n{$first}{BEG04}{ZZ01}{BEG04}\n");
			string inputs = TestJobs.NewTempDir();
			File.Copy(Sample, Path.Combine(inputs, "a.x12"));
			File.WriteAllText(Path.Combine(inputs, "b.x12"), "not EDI");
			echo = new TestJobs();
			echo.Run(Job(map, Path.Combine(inputs, "*.x12"), TestJobs.NewTempDir()));
			// The entries from the two files can come in either order, so they are compared sorted
			// by ordinal. BEG04 appears twice in the map but only one of its warnings stays.
			Assert.Equal(new[] { "Error, , 0, Unable to detect separators in " + Path.Combine(inputs, "b.x12"),
				"Warning, , 0, No value for {$first} in a.x12", "Warning, , 0, No value for {ZZ01} in a.x12", "Warning, BEG, 4, No value for {BEG04} in a.x12" },
				Log(echo).Select(l => l.Substring(l.IndexOf("Message: ") + 9)).OrderBy(l => l, StringComparer.Ordinal));
			Assert.Contains("FormXT finished with errors", echo.Lines);
		}

		[Fact]
		public void AMissingMapFailsTheTaskBeforeItsNestedTasks()
		{
			string dir = TestJobs.NewTempDir();
			TestJobs echo = new TestJobs();
			// A missing map file throws from the job itself: a viJobException whose inner
			// exception is the FileNotFoundException, and nothing is echoed, not even the nested
			// task.
			viJobException ex = Assert.Throws<viJobException>(() => echo.Run(Job(Path.Combine(dir, "none.fxt"), Sample, Path.Combine(dir, "form.txt"))));
			Assert.Equal("FormXT execution failed.", ex.Message);
			Assert.IsType<FileNotFoundException>(ex.InnerException);
			Assert.Empty(echo.Lines);
		}
	}
}
