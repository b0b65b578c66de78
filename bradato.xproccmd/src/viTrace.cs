namespace bradato.xproccmd
{
    using System.Diagnostics;

    /// <summary>
    /// Tracing helper for this assembly; do not use for logging as this is assembly global.
    /// </summary>
    internal class viTrace
    {
        /// <summary>
        /// Used both as the trace switch name and as the category or suffix on every entry.
        /// </summary>
        static readonly string namespaceName = "bradato.xproccmd";
        private static TraceSwitch assemblySwitch = new TraceSwitch(namespaceName, "bradato.xproccmd");

        /// <summary>
        /// Writes a trace entry.
        /// </summary>
        /// <param name="level">the level at which it will be traced</param>
        /// <param name="obj">the object to output</param>
        static internal void Write(TraceLevel level, object obj)
        {
            // Writes without a line break, with the namespace as the trace category, when the
            // switch is set to the level or above (it is off unless the program's config sets it).
            if (assemblySwitch.Level >= level)
                System.Diagnostics.Trace.Write(obj, namespaceName);
        }


        /// <summary>
        /// Writes a trace line.
        /// </summary>
        /// <param name="level">the level at which it will be traced</param>
        /// <param name="str">the text to output</param>
        static internal void Write(TraceLevel level, string str)
        {
            // The namespace is appended to the end of the text rather than passed as a category.
            if (assemblySwitch.Level >= level)
                System.Diagnostics.Trace.WriteLine(str + " " + namespaceName);
        }

        static internal void WriteEnter(string str)
        {
            Write(TraceLevel.Info, " " + str);
        }

        /// <summary>
        /// The "! " prefix sets errors apart from enter (one space) and info (two spaces) entries.
        /// </summary>
        static internal void WriteError(string str)
        {
            Write(TraceLevel.Info, "! " + str);
        }

        static internal void WriteInfo(string str)
        {
            Write(TraceLevel.Info, "  " + str);
        }
    }
}
