/*
 * xUnit tests that run jobs written as inline XML and check what they echo, write or throw. They
 * cover the command-line runner, loading, saving and editing jobs, and the built-in tasks,
 * including timed ones that keep running in the background. TestJobs serves as both loader and
 * echo collector: a test creates one, loads or runs XML through it, and reads the echoed lines
 * from Lines. The timing tests rely on real sleeps, so their counts are given as exact values or
 * ranges that are expected to hold at those intervals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using bradato.xproc;
using Xunit;

namespace bradato.Tests
{
	public class RunnerTests
	{
		[Fact]
		public void MissingNameOrFileIsAnErrorAndMinusOne()
		{
			string output;
			// An empty argument string is expected to print the banner plus an error and exit with
			// status 255.
			Assert.Equal(255, TestJobs.RunProgram("xproccmd.exe", "", null, out output));
			Assert.Contains("Extreme Processing command line runner", output);
			Assert.Contains("Error: Missing script file name.", output);
			// A path that doesn't exist gives a different message from a missing name, with the
			// same status.
			Assert.Equal(255, TestJobs.RunProgram("xproccmd.exe", "/no/such/job.xml", null, out output));
			Assert.Contains("Error: Missing script file.", output);
		}

		[Fact]
		public void JobWithoutValidLicenceIsRefused()
		{
			string file = Path.Combine(TestJobs.NewTempDir(), "job.xml");
			File.WriteAllText(file, "<job name='j' license='ABC-123-456'><echo message='hi'/></job>");
			string output;
			// A newline is fed to stdin because the runner waits for a key press after the error,
			// as the "Press any key" line shows.
			Assert.Equal(255, TestJobs.RunProgram("xproccmd.exe", "\"" + file + "\" -stopiferror", "\n", out output));
			Assert.Contains("ERROR: Product is not licensed.", output);
			Assert.Contains("... Press any key.", output);
			// The refused job must not have run its echo task at all.
			Assert.DoesNotContain(", j, hi", output);
		}

		[Fact]
		public void CommandLinePropertiesReachTaskAttributes()
		{
			string file = Path.Combine(TestJobs.NewTempDir(), "job.xml");
			File.WriteAllText(file, "<job name='j'><echo message='to $(who) and $(Undefined)'/></job>");
			TestJobs echo = new TestJobs();
			// The argument array takes the job file first, then key=value pairs written as
			// "$(name)=value".
			viJob job = viJobFile.Load(file, false, false, new string[] { file, "$(who)=you" });
			job.EchoHandler = echo;
			foreach (viTask task in job)
				task.ExecuteTask();
			// Tasks are executed one by one without running the job. A defined property is
			// replaced, and an undefined one is left as literal text.
			Assert.Equal(new[] { "to you and $(Undefined)" }, echo.Lines);
		}
	}

	public class EngineTests
	{
		[Fact]
		public void TasksAreFoundInTheEngineFolderWithTheirGroups()
		{
			viJob job = new TestJobs().Load("<job tasksdir='.'/>");
			// tasksdir='.' is expected to resolve to the test directory, which is where the task
			// builders are found.
			Assert.Equal(TestJobs.Dir, job.usedir);
			Dictionary<string, string> groups = new Dictionary<string, string>();
			IEnumerator builders = job.GetTaskBuilderEnumerator();
			while (builders.MoveNext())
			{
				viTaskBuilder builder = (viTaskBuilder)builders.Current;
				groups[builder.TaskName] = builder.TaskGroup;
			}
			Assert.Equal("Basic", groups["echo"]);
			Assert.Equal("Execute", groups["exec"]);
			Assert.Equal("Time", groups["calendar"]);
		}

		[Fact]
		public void ADllThatFailsToLoadFailsTheScanOnlyWithFailOnError()
		{
			string dir = TestJobs.NewTempDir();
			File.WriteAllText(Path.Combine(dir, "broken.dll"), "not an assembly");
			// A file named .dll that isn't an assembly makes the load throw while failonerror has
			// its default value.
			Assert.Throws<viJobException>(() => new TestJobs().Load("<job tasksdir='" + dir + "'/>"));
			// With failonerror='false', the bad DLL is skipped and the echo task still loads.
			viJob job = new TestJobs().Load("<job failonerror='false' tasksdir='" + dir + "'><echo message='x'/></job>");
			Assert.Equal(1, job.Count);
		}

		[Fact]
		public void UnknownTaskFailsTheLoadOrIsSkipped()
		{
			Exception ex = Assert.Throws<viJobException>(() => new TestJobs().Load("<job><nosuchtask/></job>"));
			// The message sits two levels down the InnerException chain, so the outer exceptions
			// wrap the loader's error.
			Assert.Contains("Unknown task 'nosuchtask'", ex.InnerException.InnerException.Message);
			viJob job = new TestJobs().Load("<job failonerror='false'><nosuchtask/><echo message='x'/></job>");
			Assert.Equal(1, job.Count);
		}

		[Fact]
		public void PropertiesAndMacrosAreSubstituted()
		{
			TestJobs echo = new TestJobs();
			echo.Run("<job><property key='who' value='me'/>"
				+ "<echo message='$(who) $(Count1) $(Count6_2) $(DateLong)'/><echo message='$(Count1) $(Count6_1) $(Count2)'/></job>");
			// $(Count1) gives 1 on first use, $(Count6_2) gives a six-digit zero-padded value, and
			// $(DateLong) is compared with today's date as yyyyMMdd.
			Assert.Equal("me 1 000001 " + DateTime.Now.ToString("yyyyMMdd"), echo.Lines[0]);
			// The second echo shows that the counters persist across tasks: $(Count1) has moved on
			// to 2.
			Assert.Equal("2 000003 2", echo.Lines[1]);
		}

		[Fact]
		public void LoadingChecksRequiredAttributesAndInStrictModeValidatorsAndUnknownAttributes()
		{
			Exception ex = Assert.Throws<viJobException>(() => new TestJobs().Load("<job><echo/></job>"));
			Assert.Contains("Missing required attribute 'message'", ex.InnerException.InnerException.Message);
			// In non-strict mode, Reload accepts an empty message and an unknown attribute without
			// error; the third argument, true, turns on strict checking.
			viJobFile.Reload("<job><echo message=''/></job>", false, false, null);
			viJobFile.Reload("<job><echo message='x' color='red'/></job>", false, false, null);
			// In strict mode the same job fails: the empty message is rejected by the attribute's
			// validator, and a leftover attribute is counted as unprocessed.
			ex = Assert.Throws<viJobException>(() => viJobFile.Reload("<job><echo message=''/></job>", true, false, null));
			Assert.Contains("is not a valid value for attribute 'message'", ex.InnerException.InnerException.Message);
			ex = Assert.Throws<viJobException>(() => viJobFile.Reload("<job><echo message='x' color='red'/></job>", true, false, null));
			Assert.Contains("Number of unprocessed attributes 1", ex.InnerException.InnerException.Message);
			// In strict mode a value that the property can't take fails the load too.
			viJobFile.Reload("<job><exec program='true' timeout='ten'/></job>", false, false, null);
			ex = Assert.Throws<viJobException>(() => viJobFile.Reload("<job><exec program='true' timeout='ten'/></job>", true, false, null));
			Assert.Contains("'ten' is not a valid value for attribute 'timeout'", ex.InnerException.InnerException.Message);
			ex = Assert.Throws<viJobException>(() => viJobFile.Reload("<job><readfiles dir='d' pattern='*' sortorder='Sideways'/></job>", true, false, null));
			Assert.Contains("'Sideways' is not a valid value for attribute 'sortorder'", ex.InnerException.InnerException.Message);
		}

		[Fact]
		public void VerboseEchoesNestedTasksStartAndFinish()
		{
			TestJobs echo = new TestJobs();
			echo.Run("<job verbose='true'><catch><echo name='n' message='x'/></catch></job>");
			// In verbose mode, a task nested in catch is framed by start and finish lines that
			// show its tag and name.
			Assert.Equal(new[] { ">> Task: [echo - n] has started", "x", "<< Task: [echo - n] has finished" }, echo.Lines);
			echo = new TestJobs();
			echo.Run("<job verbose='false'><catch><echo message='x'/></catch></job>");
			Assert.Equal(new[] { "x" }, echo.Lines);
		}

		[Fact]
		public void JobFileRoundTripsAndTasksAreCreatedAndRemoved()
		{
			string xml = "<job name='rt' license='L' failonerror='false' verbose='true' tasksdir='.'>"
				+ "<catch name='c'><echo message='a'/></catch><log file='x.log' message='m'/></job>";
			viJob job = new TestJobs().Load(xml);
			string file = Path.Combine(TestJobs.NewTempDir(), "rt.xml");
			viJobFile.Save(file, job);
			viJob loaded = viJobFile.Load(file, true, false, null);
			// The job is saved, then loaded in strict mode, and its XML must match the original
			// exactly.
			Assert.Equal(job.GetXml(), loaded.GetXml());
			// The saved form includes timestamp="true" for the log task even though the source XML
			// didn't set it.
			Assert.Contains("<log file=\"x.log\" message=\"m\" timestamp=\"true\" />", loaded.GetXml());
			Assert.False(loaded.failonerror);

			viTask added = loaded.CreateTask("fail");
			loaded.Add(added);
			Assert.Equal(3, loaded.Count);
			viTask nested = null;
			foreach (viTask task in loaded)
				foreach (viTask child in task)
					nested = child;
			// The nested echo inside catch is removed by calling RemoveTask on the job with its
			// Id, so removal also reaches child tasks. After removing the added task as well, the
			// count is back to 2 and no echo remains.
			loaded.RemoveTask(nested.Id);
			loaded.RemoveTask(added.Id);
			Assert.Equal(2, loaded.Count);
			Assert.DoesNotContain("<echo", loaded.GetXml());
			// CreateTask refuses a name that has no task builder.
			Assert.Throws<viJobException>(() => loaded.CreateTask("nosuchtask"));
		}
	}

	public class BuiltInTaskTests
	{
		[Fact]
		public void LogWritesABareFileNameUnderUseDir()
		{
			string dir = TestJobs.NewTempDir();
			viJob job = new TestJobs().Run("<job name='lj' tasksdir='" + dir + "'><log file='run.log' message='logged'/>"
				+ "<log file='run.log' message='plain' timestamp='false'/></job>");
			// Only file='run.log' is given, so the file is expected in the job's tasksdir.
			string[] lines = File.ReadAllText(Path.Combine(dir, "run.log")).Split('\n');
			// The lines end in "\r", so entries are written with CRLF line endings. With a
			// timestamp, the line ends ", lj, logged"; the part before that isn't checked because
			// it varies.
			Assert.EndsWith(", lj, logged\r", lines[0]);
			// timestamp='false' leaves only "job name, message". The empty third element comes
			// from the final newline.
			Assert.Equal(new[] { "lj, plain\r", "" }, new[] { lines[1], lines[2] });
		}

		[Fact]
		public void FailAndExitThrowAndCatchEchoesTheErrorAndGoesOn()
		{
			TestJobs echo = new TestJobs();
			Exception ex = Assert.Throws<viJobException>(() => echo.Run("<job><fail message='boom'/></job>"));
			Assert.Equal("boom", ex.Message);
			// exit throws its own exception type, and catch is expected to let it through.
			Assert.Throws<viJobExitException>(() => echo.Run("<job><exit/></job>"));
			Assert.Throws<viJobExitException>(() => echo.Run("<job><catch><exit/></catch></job>"));
			echo = new TestJobs();
			echo.Run("<job verbose='false'><catch><fail message='boom'/><echo message='skipped'/></catch><echo message='after'/><GC/></job>");
			// fail inside catch skips the remaining tasks in that catch, echoes the error, and the
			// job goes on with the echo that comes after it.
			Assert.Equal(new[] { "ERROR caught: boom. Processing continues.", "after" }, echo.Lines);
		}

		[Fact]
		public void ExternalJobsStopAtTheLicenceCheck()
		{
			string file = Path.Combine(TestJobs.NewTempDir(), "ext.xml");
			File.WriteAllText(file, "<job><echo message='$(p)'/></job>");
			TestJobs echo = new TestJobs();
			// execjob's licence failure isn't caught by the job and comes out as
			// viLicenseException.
			Assert.Throws<viLicenseException>(() => echo.Run("<job verbose='false'><execjob file='" + file + "' parameters='$(p)=v'><echo message='nested'/></execjob></job>"));
			echo.Run("<job verbose='false'><onerror file='" + file + "'><echo message='nested'/></onerror></job>");
			// onerror turns the same failure into an echoed error and lets the job finish.
			Assert.Equal(new[] { "ERROR caught: Product is not licensed. License key is not valid.. Processing continues." }, echo.Lines);
		}

		[Fact]
		public void ExecRunsNestedTasksByExitCodeAndTimesOut()
		{
			string dir = TestJobs.NewTempDir();
			TestJobs echo = new TestJobs();
			echo.Run("<job verbose='false'>"
				+ "<exec program='/bin/sh' parameters='-c \"pwd; exit 3\"' workingdir='" + dir + "' checkexitcode='true' ifexitcode='3'><echo message='three'/></exec>"
				+ "<exec program='/bin/sh' parameters='-c \"exit 3\"' checkexitcode='true'><echo message='zero'/></exec>"
				+ "<exec program='/bin/sh' parameters='-c \"exit 3\"'><echo message='unchecked'/></exec></job>");
			// The first exec's exit code 3 matches ifexitcode, so its tasks run. The second checks
			// the code but sets no expected value, and its tasks don't run, as the missing "zero"
			// line shows. The third doesn't check the code, so its tasks always run.
			Assert.Equal(new[] { "three", "unchecked" }, echo.Lines);
			// A 5-second sleep with timeout='1' fails with the exact message checked next.
			Exception ex = Assert.Throws<viJobException>(() => echo.Run("<job><exec program='/bin/sleep' parameters='5' timeout='1'/></job>"));
			Assert.Equal("External Program /bin/sleep did not finish within 1 seconds.", ex.Message);
			// An exit task inside exec ends the job, as it does elsewhere.
			Assert.Throws<viJobExitException>(() => echo.Run("<job><exec program='/bin/true'><exit/></exec></job>"));
		}

		[Fact]
		public void PauseWaits()
		{
			DateTime start = DateTime.Now;
			new TestJobs().Run("<job><pause seconds='1'/></job>");
			// Only a lower bound is checked, so a slow machine can't fail this test.
			Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(1));
		}

		/// <summary>Runs the job's first task, whose subjob holds the tested task, then ends the job.</summary>
		private static int Fired(string task, int seconds)
		{
			TestJobs echo = new TestJobs();
			viJob job = echo.Run("<job verbose='false'><catch><subjob>" + task + "</subjob></catch></job>");
			// Run is expected to return while the subjob keeps firing, which is why sleeping here
			// lets echoes pile up.
			Thread.Sleep(seconds * 1000);
			// Executing the job a second time is expected to throw viLicenseException.
			Assert.Throws<viLicenseException>(() => job.Execute());
			int fired = echo.Lines.Count;
			// After a 300 ms wait, the echo count must not have grown, so the background subjob
			// has stopped. The count taken before the wait is returned.
			Thread.Sleep(300);
			Assert.Equal(fired, echo.Lines.Count);
			return fired;
		}

		[Fact]
		public void LoopAndIntervalRunOnASubjobUntilTheJobEnds()
		{
			// With pause seconds='0', the loop fires many times in one second; more than 2 is all
			// that's required.
			Assert.True(Fired("<loop><echo message='l'/><pause seconds='0'/></loop>", 1) > 2);
			int fired = Fired("<interval seconds='1'><echo message='i'/></interval>", 3);
			// A 1-second interval over about 3 seconds of sleep gives 2 to 4 echoes, allowing for
			// timing at both ends.
			Assert.InRange(fired, 2, 4);
		}

		[Fact]
		public void CalendarFiresAtItsDates()
		{
			// The schedule holds two dates, 2 and 4 seconds ahead, in MM/dd/yyyy HH:mm:ss format,
			// separated by a comma.
			string at = DateTime.Now.AddSeconds(2).ToString("MM/dd/yyyy HH:mm:ss") + "," + DateTime.Now.AddSeconds(4).ToString("MM/dd/yyyy HH:mm:ss");
			// After its last date the calendar ends; a failure of its nested tasks ends it with that failure.
			string[] dates = at.Split(',');
			TestJobs ended = new TestJobs();
			Exception error = null;
			Thread direct = new Thread(() =>
			{
				// Run blocks here until the calendar has passed its only date, so "c" is echoed
				// once before the second job starts.
				ended.Run("<job verbose='false'><calendar schedule='" + dates[0] + "'><echo message='c'/></calendar></job>");
				try { new TestJobs().Run("<job><calendar schedule='" + dates[1] + "'><fail message='late'/></calendar></job>"); }
				catch (Exception ex) { error = ex; }
			});
			direct.Start();
			// Fired sleeps 6 seconds, so both dates, at +2 and +4 seconds, have passed and exactly
			// two echoes are expected.
			Assert.Equal(2, Fired("<calendar schedule='" + at + "'><echo message='c'/></calendar>", 6));
			// The background thread must finish within 5 more seconds; both of its dates lie
			// inside the 6 seconds already waited.
			Assert.True(direct.Join(5000));
			Assert.Equal(new[] { "c" }, ended.Lines);
			Assert.Equal("late", error.Message);
		}

		[Fact]
		public void TimeFiresAtItsTimeOfDay()
		{
			// The time is 53 seconds ahead in HH:mm:ss, and only the time of day is given, so the
			// task fires at that moment of the current day.
			string at = DateTime.Now.AddSeconds(53).ToString("HH:mm:ss");
			// A failure of the nested tasks at the time ends the task with that failure.
			Exception error = null;
			Thread failing = new Thread(() =>
			{
				try { new TestJobs().Run("<job><time schedule='" + at + "'><fail message='late'/></time></job>"); }
				catch (Exception ex) { error = ex; }
			});
			failing.Start();
			// The 56-second wait passes the time once, so exactly one echo is expected.
			Assert.Equal(1, Fired("<time schedule='" + at + "'><echo message='t'/></time>", 56));
			Assert.True(failing.Join(5000));
			Assert.Equal("late", error.Message);
		}
	}
}
