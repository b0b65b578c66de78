/*
 * Deletes every file that the file reader returns for a directory and pattern: the directory gets
 * a trailing separator if needed, is joined to the pattern, and each listed path is passed to
 * File.Delete in turn.
 */
using System;
using System.IO;
using System.Xml;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [viTaskGroup("Files")]
    [viTaskName("deletefiles")]
    public class viDeleteFilesTask : viTask
    {
        private string _dir;
        private string _pattern;
        public viDeleteFilesTask()
        {
        }

        [viStringValidator(AllowEmpty = false)]
        [viTaskAttribute("dir", Required=true)]
        [System.ComponentModel.Description("Directory to read files from.")]
        [System.ComponentModel.Category("Task")]
        public string dir
        {
            get { return _dir; }
            set { this._dir = value; }
        }

        [viStringValidator(AllowEmpty = false)]
        [System.ComponentModel.Description("Read files matching this pattern.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("pattern", Required = true)]
        public string pattern
        {
            get { return _pattern; }
            set { this._pattern = value; }
        }

        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask()
        {
            string sDir = _dir;

            // A directory ending in either slash is kept as is; otherwise a backslash is added, so
            // dir "C:\data" with pattern "*.tmp" gives "C:\data\*.tmp".
            if (!sDir.EndsWith("\\") && !sDir.EndsWith("/"))
            {
                sDir = _dir + "\\";
            }
            string[] files = viFileReader.GetFiles(sDir + _pattern);
            foreach (string file in files)
            {
                // An exception from any single delete stops the loop, leaving the remaining files
                // in place.
                File.Delete(file);
            }
        }
    }
}
