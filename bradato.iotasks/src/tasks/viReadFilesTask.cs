/*
 * Collects every file in a directory that matches a pattern into one multipart message and puts
 * that message on the job's named queue. It can then delete the source files, and it runs the
 * container's child tasks if the queue holds anything. Files are read one at a time through
 * viFileReader, which receives the complete flag and the encoding. Each result becomes one part,
 * in the order the file list gives, or sorted by path when sortorder is Ascending. The children
 * run whenever the queue is non-empty, even if this run read nothing, so data an earlier run or
 * task left on the same queue is still handed on.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Messaging;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [viTaskName("readfiles")]
    [viTaskGroupAttribute("Files")]
    public class viReadFilesTask : viTaskContainer
    {
        private string _dir;
        private string _pattern;
        private bool _complete;
        /// <summary>
        /// ASCII is the default encoding passed to each viFileReader.
        /// </summary>
        private viEncoding _encoding = viEncoding.ASCII;
        private string _queueName = "";
        /// <summary>
        /// True by default, so source files stay in place unless readonlymode is set to false.
        /// </summary>
        private bool _readOnly = true;
        /// <summary>
        /// Only Ascending changes the order in ExecuteTask; any other value keeps the order
        /// GetFiles returns.
        /// </summary>
        private viSortOrder _sortOrder = viSortOrder.Unordered;

        public viReadFilesTask()
        {
            _queueName = viQueueUtils.DefaultName;
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("Directory to read files from.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("dir", Required = true)]
        public string dir
        {
            get { return _dir; }
            set { _dir = value; }
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("Read files matching this pattern.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("pattern", Required = true)]
        public string pattern
        {
            get { return _pattern; }
            set { _pattern = value; }
        }
        [System.ComponentModel.Description("File encoding.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("encoding")]
        public viEncoding encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }
        [System.ComponentModel.Description("Check if file is complete before reading it.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("complete")]
        public bool complete
        {
            get { return _complete; }
            set { _complete = value; }
        }
        [System.ComponentModel.Description("Read files but keep original files and do not remove them after read from source directory.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("readonlymode")]
        public bool readonlymode
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("Name of the queue where data is stored between calls to tasks.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("qname")]
        public string qname
        {
            get { return _queueName; }
            set { _queueName = value; }
        }
        [System.ComponentModel.Description("If there are many files to read, processing can read them in defined order.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("sortorder")]
        public viSortOrder sortorder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask()
        {
            bool readSomething = false;
            viMultipartMessage mpm = new viMultipartMessage();
            viMessageQueue queue = viQueueUtils.GetQueue(this.Job, _queueName);
            // Appends a backslash only when dir ends in neither separator. For example, "C:\in"
            // becomes "C:\in\", while "C:\in/" is kept as it is, so the pattern is joined onto the
            // directory as a child.
            string fullDir = (_dir.EndsWith("\\") || _dir.EndsWith("/")) ? _dir : _dir + "\\";
            // read files
            string[] files = viFileReader.GetFiles(fullDir + _pattern);
            // Array.Sort compares the full paths with the default string comparer, so with a
            // single directory prefix this orders the files by name.
            if (_sortOrder == viSortOrder.Ascending) Array.Sort(files);
            foreach (string fileName in files)
            {
                // The using block disposes each reader right after its single Read, before the
                // next file is opened.
                using (viFileReader reader = new viFileReader(fileName, _complete, _encoding))
                    mpm.Add(reader.Read());
                readSomething = true;
            }
            // check if message contains incoming file data
            if (readSomething) queue.Enqueue(mpm);
            // The files are deleted only once their message is queued, so a file that fails to
            // read leaves them all in place.
            if (!_readOnly)
                foreach (string fileName in files)
                    File.Delete(fileName);
            // execute children tasks
            if (queue.Count > 0)
            {
                // Reached when the queue holds any message, including messages queued by other
                // tasks under the same name.
                base.ExecuteTask();
            }
        }
    }
}
