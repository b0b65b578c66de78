/*
 * Loads job XML with viJobFile.Reload, makes itself the job's echo handler so that echoed messages
 * collect in Lines, and runs the job's top-level tasks. It also starts programs from the test
 * folder under mono, feeds them one line of input and captures their output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using bradato.xproc;

namespace bradato.Tests
{
	/// <summary>
	/// Loads jobs as the runner does and runs their top-level tasks behind the licence check.
	/// </summary>
	public class TestJobs : viEchoHandler
	{
		public readonly List<string> Lines = new List<string>();

		public void Echo(string jobName, string message)
		{
			lock (Lines)
				Lines.Add(message);
		}

		public static string Dir
		{
			get { return Path.GetDirectoryName(typeof(TestJobs).Assembly.Location); }
		}

		public static string NewTempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "bradato-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public viJob Load(string xml, params string[] args)
		{
			viJob job = viJobFile.Reload(xml, false, false, args);
			// Without this handler, messages from the job's tasks would not reach Lines.
			job.EchoHandler = this;
			return job;
		}

		public viJob Run(string xml, params string[] args)
		{
			viJob job = Load(xml, args);
			// Tasks run one after another in the job's order, and an exception from any task
			// reaches the caller.
			foreach (viTask task in job)
				task.ExecuteTask();
			return job;
		}

		/// <summary>Runs a program of the test folder under mono and gives its exit code and output.</summary>
		public static int RunProgram(string exe, string arguments, string input, out string output)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, exe) + "\" " + arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardInput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				if (input != null)
					process.StandardInput.WriteLine(input);
				// Standard input is closed before all output is read and before WaitForExit, so
				// the program sees end of input and cannot block on a full output pipe.
				process.StandardInput.Close();
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}
	}
}
