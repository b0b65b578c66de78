/*
 * Trace helpers for this assembly under a TraceSwitch named after the namespace; Log prefixes a
 * message with the current local date and time.
 */
using System;
using System.Diagnostics;


namespace bradato.iotasks
{
  internal class viTrace
  {
    static private readonly string namespaceName = "bradato.iotasks";
    static private TraceSwitch assemblySwitch = new TraceSwitch(namespaceName, "bradato.iotasks");

    internal static void Write(TraceLevel level, object obj)
    {
    }

    /// <summary>
    /// For example, "started" becomes the DateTime.Now string in the current culture, then a comma
    /// and a space, then "started".
    /// </summary>
    internal static string Log(string str)
    {
      return string.Format("{0}, {1}", DateTime.Now, str);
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
