/*
 * Copies or moves the files in sourcedir that match the pattern into destinationdir, running the
 * child tasks once after each file. It stops after maxfilecount files. Both directories are given
 * a trailing separator first, the matching names are listed once up front, and each file keeps its
 * own name at the destination. An existing destination file is deleted first when overwrite is on.
 * Because the children run between files, they see the destination directory change one file at a
 * time.
 */
using System;
using System.ComponentModel;
using System.IO;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [viTaskGroup("Files")]
    [viTaskName("movefilesonebyone")]
    public class viMoveFilesOneByOneTask : viTaskContainer {
        private string _sourcedir;
        private string _destinationdir;
        private string _pattern;
        /// <summary>
        /// When overwrite is false and the destination file already exists, File.Copy and File.Move
        /// throw an IOException, which ends the loop.
        /// </summary>
        private bool _overwrite = true;
        /// <summary>
        /// Copy is on by default, so source files stay in place unless copy is set to false.
        /// </summary>
        private bool _copy = true;
        /// <summary>
        /// Caps the files handled per execution, 1000 by default.
        /// </summary>
        private int _maxfilecount = 1000;

        public viMoveFilesOneByOneTask() : base() {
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

        /// <summary>
        /// Maximum number of files that can be copied or moved.
        /// </summary>
        [viTaskAttribute("maxfilecount"),
        Description("Maximum number of files that can be copied or moved."),
        Category("Task")]
        public int maxfilecount {
            get { return _maxfilecount; }
            set { _maxfilecount = value; }
        }

        #endregion

        #region ITask Members

        public override void InitializeTask(System.Xml.XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            // A separator is appended only when one is missing. For example, "C:\in" becomes
            // "C:\in\", while "C:\in/" is left unchanged.
            string sourceDir = _sourcedir.EndsWith(@"\") || _sourcedir.EndsWith("/") ? _sourcedir : _sourcedir + @"\";
            string destinationDir = _destinationdir.EndsWith(@"\") || _destinationdir.EndsWith("/") ? _destinationdir : _destinationdir + @"\";

            int copyMove = 0;

            // The pattern is concatenated directly onto the directory, for example "C:\in\" +
            // "*.txt", so it must hold a single pattern.
            string[] filenames = viFileReader.GetFiles(sourceDir + _pattern);
            foreach (string sourceFileName in filenames) {
                // Only the bare name is kept, so a file "C:\in\a.txt" lands at destinationDir +
                // "a.txt".
                string filename = System.IO.Path.GetFileName(sourceFileName);
                string destinationFileName = destinationDir + filename;

                // Deleting before the copy or move lets both operations run without an overwrite
                // flag.
                if (_overwrite && File.Exists(destinationFileName)) {
                    File.Delete(destinationFileName);
                }

                if (_copy) {
                    File.Copy(sourceFileName, destinationFileName);
                    // The child tasks run after every single file. This task passes them no file
                    // name, so they have to find the file themselves.
                    base.ExecuteTask();
                } else {
                    File.Move(sourceFileName, destinationFileName);
                    base.ExecuteTask();
                }

                // make sure we do not copy more files than needed
                if (++copyMove >= maxfilecount) {
                    return;
                }
            }
        }

        #endregion
    }
}
