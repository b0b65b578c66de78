/*
 * Runs a script file from the command line: it checks that the first argument names an existing
 * file, loads that file as a job, attaches a console echo handler and executes the job. The exit
 * code is 0 on success and -1 for a missing argument, a missing file or any exception, which is
 * reported to the console and to the trace.
 */
namespace bradato.xproccmd
{
    using System;
    using System.IO;

    using System.Text;

    using bradato.xproc;

    public class viScriptCmdLineRun
    {
        public static void Main(string[] args)
        {
            System.Console.WriteLine("Extreme Processing command line runner");
            System.Console.WriteLine("Copyright (C) 2005-2006 Raldebex Inc.");
            System.Console.WriteLine("");

            if (args.Length<1)
            {
                System.Console.WriteLine("Error: Missing script file name.");
                System.Environment.ExitCode = -1;
                return;
            }
    
            string filename = args[0];

            if (!System.IO.File.Exists(filename))
            {
                System.Console.WriteLine("Error: Missing script file.");
                System.Environment.ExitCode = -1;
                return;
            }

            bool stopIfError = false;

            if (args.Length>1)
            {
                string cmd = args[1];

                // Case-insensitive, so "/StopIfError" or "-STOPIFERROR" sets it, while any other
                // second argument leaves it false.
                stopIfError = ((cmd.ToLower() == "-stopiferror") || (cmd.ToLower() == "/stopiferror"));
            }

            try
            {
                // The whole argument array, file name included, goes to the loader.
                viJob job = viJobFile.Load(filename, false, false, args);
                    
                job.EchoHandler = new viConsoleEchoHandler();

                job.Execute();

                System.Environment.ExitCode = 0;
            }
            catch (Exception ex)
            {
                StringBuilder msg = new StringBuilder();

                // Only this leading break separates output, so the following parts run together on
                // one line.
                msg.Append("\r\n");
                msg.Append("ERROR: " + ex.Message);

                if (ex.InnerException!=null)
                {
                    msg.Append("Caused by: " + ex.InnerException.Message);
                }

                msg.Append("-------- StackTrace: " + ex.StackTrace);

                if (ex.InnerException!=null)
                {
                    msg.Append("Caused by StackTrace: " + ex.InnerException.StackTrace);
                }

                System.Console.WriteLine(msg.ToString());

                viTrace.WriteError(msg.ToString());

                if (stopIfError)
                {
                    System.Console.WriteLine();
                    System.Console.WriteLine("... Press any key.");
                    // ReadLine waits for Enter, not any key, keeping the console open.
                    System.Console.ReadLine();
                }

                System.Environment.ExitCode = -1;
            }
        }

    }

}
