/*
 * Copies or moves every file in sourcedir that matches the single pattern into destinationdir,
 * keeping each file's name. Both directory strings get a trailing backslash when they lack any
 * separator. The matching names are listed once, and each file is then handled in turn. When
 * overwrite is on, an existing destination is deleted before the copy or move. Unlike
 * viMoveFilesOneByOneTask, it runs no child tasks and has no file-count limit.
 */
using System;
using System.ComponentModel;
using System.IO;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [viTaskName("movefiles")]
    [viTaskGroup("Files")]
    public class viMoveFilesTask : viTask {
        #region Variables

        private string _sourcedir;
        private string _destinationdir;
        private string _pattern;
        /// <summary>
        /// With overwrite false, an existing destination file makes File.Copy or File.Move throw an
        /// IOException, which stops the loop.
        /// </summary>
        private bool _overwrite = true;
        /// <summary>
        /// Copying is the default, so originals are kept unless copy is set to false.
        /// </summary>
        private bool _copy = true;

        #endregion

        public viMoveFilesTask() : base() {
        }

        #region Task Attributes

        /// <summary>
        /// Source directory.
        /// </summary>
        [viTaskAttribute("sourcedir", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Directory to read files from."),
        Category("Task")]
        public string sourcedir {
            get { return _sourcedir; }
            set { _sourcedir = value; }
        }

        /// <summary>
        /// Destination directory.
        /// </summary>
        [viTaskAttribute("destinationdir", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Directory to write files to."),
        Category("Task")]
        public string destinationdir {
            get { return _destinationdir; }
            set { _destinationdir = value; }
        }

        /// <summary>
        /// Overwrite destination files if they exist.
        /// </summary>
        [viTaskAttribute("overwrite"),
        Description("Overwrite destination files if they exist."),
        Category("Task")]
        public bool overwrite {
            get { return _overwrite; }
            set { _overwrite = value; }
        }

        /// <summary>
        /// Make copy and keep original file.
        /// </summary>
        [viTaskAttribute("copy"),
        Description("Make copy and keep original file."),
        Category("Task")]
        public bool copy {
            get { return _copy; }
            set { _copy = value; }
        }

        /// <summary>
        /// File pattern to look for. Note that only one pattern is allowed unlike in .Net
        /// </summary>
        [viTaskAttribute("pattern", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Move files matching this pattern."),
        Category("Task")]
        public string pattern {
            get { return _pattern; }
            set { _pattern = value; }
        }

        #endregion

        #region ITask Members

        public override void InitializeTask(System.Xml.XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            // For example, "D:\out" becomes "D:\out\", while "D:\out\" and "D:\out/" stay as
            // given.
            string sourceDir = _sourcedir.EndsWith(@"\") || _sourcedir.EndsWith("/") ? _sourcedir : _sourcedir + @"\";
            string destinationDir = _destinationdir.EndsWith(@"\") || _destinationdir.EndsWith("/") ? _destinationdir : _destinationdir + @"\";

            // Directory and pattern are joined into one string, for example "C:\in\" + "*.xml",
            // before listing.
            string[] filenames = viFileReader.GetFiles(sourceDir + _pattern);
            // An exception from Delete, Copy or Move ends the loop. Files handled before it stay
            // at the destination, and the remaining ones are left in the source.
            foreach (string sourceFileName in filenames) {
                string filename = System.IO.Path.GetFileName(sourceFileName);
                // Only the file name survives, so files from the listing that share a name
                // overwrite each other or collide at the destination.
                string destinationFileName = destinationDir + filename;

                if (_overwrite && File.Exists(destinationFileName)) {
                    File.Delete(destinationFileName);
                }

                if (_copy) {
                    File.Copy(sourceFileName, destinationFileName);
                } else {
                    File.Move(sourceFileName, destinationFileName);
                }
            }
        }

        #endregion
    }
}
