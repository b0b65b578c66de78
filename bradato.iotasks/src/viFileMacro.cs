/*
 * Expands placeholder macros in output file names: a running counter, the current date, the
 * current time and a source file's bare name. FormatLong joins a directory with the lowercased
 * pattern, then hands off to FormatShort, which does the substitution and advances the
 * per-instance counter.
 */
using System;

namespace bradato.iotasks
{
    class viFileMacro
    {
        /// <summary>
        /// The first expansion yields "0", and the counter advances after every non-null name, even
        /// one without %count%.
        /// </summary>
        private int _count = 0;
        const string _macroCount = "%count%";
        const string _macroDate = "%date%";
        const string _macroTime = "%time%";
        const string _macroSource = "%source%";

        public viFileMacro()
        {
        }

        public string FormatLong(string dir, string pattern, string sourceName)
        {
            // Adds a backslash only when dir lacks a trailing separator, so "out" plus
            // "Log%count%.txt" gives "out\log%count%.txt".
            string fileName = ((dir.EndsWith("\\") || dir.EndsWith("/")) ? dir : dir + "\\") + pattern.ToLower();
            return FormatShort(fileName, sourceName);
        }

        public string FormatShort(string fileName, string sourceName)
        {
            if (fileName != null)
            {
                if (fileName.IndexOf(_macroCount) > -1)
                {
                    fileName = fileName.Replace(_macroCount, _count.ToString());
                }

                if (fileName.IndexOf(_macroDate) > -1)
                {
                    fileName = fileName.Replace(_macroDate, DateTime.Now.ToString("yy-MM-dd"));
                }

                if (fileName.IndexOf(_macroTime) > -1)
                {
                    fileName = fileName.Replace(_macroTime, DateTime.Now.ToString("HH-mm-ss"));
                }

                // source filename macro
                if (fileName.IndexOf(_macroSource) > -1 && sourceName != null)
                {
                    // chop the filename from the path;
                    string name = System.IO.Path.GetFileName(sourceName);
                    fileName = fileName.Replace(_macroSource, name);
                }

                _count++;
                return fileName;
            }

            // A null name returns an empty string and leaves the counter unchanged.
            return "";
        }
    }
}
