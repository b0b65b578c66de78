/*
 * Runs its child tasks once, and only when a directory scan finds at least one file. The scan
 * covers dir, takes files matching the include pattern, and drops files matching the exclude
 * pattern. The scanner is built fresh on each execution, given the base directory and the patterns
 * that are set, and scanned before its file list is checked. When nothing matches, the children
 * are skipped and the task ends silently.
 */
using System;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [Serializable]
    [viTaskGroup("Files")]
    [viTaskName("iffilesexist")]
    public class viIfFilesExistTask : viTaskContainer {
        #region Variables

        private string _dir;
        /// <summary>
        /// Null until set. Only non-null patterns are handed to the scanner, so an absent exclude
        /// adds no exclusion rule.
        /// </summary>
        private string _include = null;
        private string _exclude = null;

        #endregion

        #region Constructors

        public viIfFilesExistTask() {
        }

        #endregion

        #region Task Attributes

        /// <summary>
        /// Directory name.
        /// </summary>
        [viTaskAttribute("dir", Required = true),
        Description("Directory where to search for the files."),
        Category("Task")]
        public string dir {
            get { return _dir; }
            set { _dir = value; }
        }

        /// <summary>
        /// Include files that match this pattern.
        /// </summary>
        [viTaskAttribute("include", Required = true),
        Description("Include files that match this pattern. Pattern examples: *.txt or *.xml."),
        Category("Task")]
        public string include {
            get { return _include; }
            set { _include = value; }
        }

        /// <summary>
        /// Exclude files that match this pattern.
        /// </summary>
        [viTaskAttribute("exclude"),
        Description("Exclude files that match this pattern. Pattern examples: *.txt or *.xml."),
        Category("Task")]
        public string exclude {
            get { return _exclude; }
            set { _exclude = value; }
        }

        #endregion

        #region ITask Members

        public override void InitializeTask(System.Xml.XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            viDirectoryScanner dirScanner = new viDirectoryScanner();
            // The scan is rooted at _dir exactly as given, with no joining to the job's directory.
            dirScanner.BaseDirectory = new System.IO.DirectoryInfo(_dir);
            if (_include != null) {
                dirScanner.Includes.Add(_include);
            }
            if (_exclude != null) {
                dirScanner.Excludes.Add(_exclude);
            }
            dirScanner.Scan();
            // The children run a single time however many files match, for example once for 1
            // match or for 50. They get no file names from this task.
            if (dirScanner.FileNames.Count > 0) {
                base.ExecuteTask();
            }
        }

        #endregion
    }
}
