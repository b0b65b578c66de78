/*
 * Appends one text line to a log file for every buffer held by the messages of a named job queue,
 * naming the buffer's source. ExecuteTask first resolves the log path, then walks each message and
 * each buffer in it. For each buffer it opens the file in append mode, writes one line, and closes
 * it. Each line carries the job name and the configured message, with the current time first when
 * timestamp is on.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.IO;
using bradato.iotasks;
using bradato.xproc.attributes;

namespace bradato.xproc.tasks {

    [viTaskName("logfilenames")]
    [viTaskGroup("Files")]
    public class viLogFileNamesTask : viTask {
        private string _file;
        private string _message;
        /// <summary>
        /// Starts as true, so lines get the time prefix unless the task sets timestamp to false.
        /// </summary>
        private bool _timestamp = true;
        private string _queueName = "";

        #region Constructors

        public viLogFileNamesTask() : base() {
            // The queue name starts as the shared default, so a task without qname reads the same
            // queue as the other queue tasks that are left at their default.
            _queueName = viQueueUtils.DefaultName;
        }

        #endregion

        #region Task Attributes

        /// <summary>
        /// Log file name.
        /// </summary>
        [viTaskAttribute("file", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Log file name."),
        Category("Task")]
        public string file {
            get { return _file; }
            set { _file = value; }
        }

        /// <summary>
        /// Message to be written to the log file.
        /// </summary>
        [viTaskAttribute("message", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Message to be written to the log file."),
        Category("Task")]
        public string message {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// If set to true it will prefix each new entry in the log with timestamp.
        /// </summary>
        [viTaskAttribute("timestamp"),
        Description("If set to true it will prefix each new entry in the log with timestamp."),
        Category("Task")]
        public bool timestamp {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// Name of the queue where data is stored between calls to tasks.
        /// </summary>
        [viTaskAttribute("qname"),
        viStringValidator(AllowEmpty = false),
        Description("Name of the queue where data is stored between calls to tasks."),
        Category("Task")]
        public string qname {
            get { return _queueName; }
            set { _queueName = value; }
        }

        #endregion

        #region iTask Members

        public override void InitializeTask(XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            string filepath = _file;
            // A name with no forward or back slash is placed under Job.usedir with a backslash.
            // For example, "run.log" becomes usedir + "\run.log", while "logs/run.log" is passed
            // on unchanged, so StreamWriter resolves it against the process's current directory.
            if (_file.IndexOf("/") == -1 && _file.IndexOf("\\") == -1) {
                filepath = Job.usedir + "\\" + _file;
            }
            viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);
            // An empty queue, or messages with no buffers, produce no lines, and the log file is
            // then not even created.
            foreach (viIOMessage message in queue) {
                foreach (viBuffer buffer in message) {
                    // The append flag (true) creates the file if it is missing and otherwise adds
                    // to its end. The writer is opened and disposed once per buffer, so the file
                    // is not held open between lines.
                    using (StreamWriter sw = new StreamWriter(filepath, true)) {
                        // Example: "<now>, job1, Processed in.txt"; without timestamp the line is
                        // "job1, Processed in.txt".
                        if (_timestamp)
                            sw.Write(string.Format("{0}, {1}, {2} {3}\r\n", DateTime.Now.ToString(), Job.name, _message, buffer.SourceName));
                        else
                            sw.Write(string.Format("{0}, {1} {2}\r\n", Job.name, _message, buffer.SourceName));
                        sw.Close();
                    }
                }
            }
        }

        #endregion
    }
}
