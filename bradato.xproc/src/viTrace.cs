/*
 * Holds a TraceSwitch named after the namespace and the static entry points the job code calls for
 * tracing. Log returns the message with the current local time and a comma in front, as in "time,
 * message".
 */
namespace bradato.xproc
{
	using System;
	using System.Diagnostics;

	internal class viTrace
	{
		private static readonly String namespaceName = "bradato.xproc";

		private static TraceSwitch assemblySwitch = new TraceSwitch( namespaceName, "The switch for this assembly");

		internal static void Write(TraceLevel level, object obj)
		{
		}

		internal static string Log(string str)
		{
			return String.Format(@"{0}, {1}", DateTime.Now, str);
		}
		
		internal static void Write(TraceLevel level, string str)
		{
		}

		internal static void WriteEnter(string str)
		{
		}

		internal static void WriteError(string str)
		{
		}

		internal static void WriteInfo(string str)
		{
		}
	}
}
