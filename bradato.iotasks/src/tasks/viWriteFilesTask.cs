using System.ComponentModel;
using System.Xml;

using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
	/// <summary>
	/// Task to write buffer to files.
	/// </summary>
	[viTaskGroupAttribute("Files"), viTaskNameAttribute("writefiles")] 
	public class viWriteFilesTask : viTaskContainer
	{
		private string _dir;
		private string _pattern;
		private viEncoding _encoding = viEncoding.ASCII;
		private bool _append = false;
		private string _queueName = "";

		public viWriteFilesTask() 
		{
			_queueName = viQueueUtils.DefaultName;
		}

        /// <summary>
        /// Remote directory where to write files.
        /// </summary>
        [viTaskAttribute("dir", Required = true), viStringValidator(AllowEmpty = false), Description("Directory where to write output files."), Category("Task")]
		public string dir
		{
			get { return _dir; }
			set { _dir = value; }
		}

        /// <summary>
        /// Name to use for the output file.
        /// </summary>
        [viTaskAttribute("pattern", Required = true), viStringValidator(AllowEmpty = false), Description("Pattern for the output file name."), Category("Task")]
		public string pattern
		{
			get { return _pattern; }
			set { _pattern = value; }
		}

        /// <summary>
        /// Write using specified encoding.
        /// </summary>
        [viTaskAttribute("encoding"), Description("Encoding for the file."), Category("Task")]
		public viEncoding encoding
		{
			get { return _encoding; }
			set { _encoding = value; }
		}

        /// <summary>
        /// Append to existing file.
        /// </summary>
        [viTaskAttribute("append"), Description("If set to true will append to existing file."), Category("Task")]
		public bool append
		{
			get { return _append; }
			set { _append = value; }
		}

        /// <summary>
        /// Name of the queue to store context information between task calls.
        /// </summary>
        [viTaskAttribute("qname"), Description("Name of the queue where data is stored between calls to tasks."), Category("Task"), viStringValidator(AllowEmpty = false)]
		public string qname
		{
			get { return _queueName; }
			set { _queueName = value; }
		}

        /// <summary>
        /// Initialize task with XML node.
        /// </summary>
        /// <param name="taskNode">Reference to XmlNode.</param>
		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

        /// <summary>
        /// Execute task. Write message content to a file.
        /// </summary>
		public override void ExecuteTask() 
		{
			// Child tasks run only if at least one buffer was written; an empty queue skips them.
			bool messageReceived = false;
			viFileMacro macro = new viFileMacro();

			foreach (viIOMessage message in viQueueUtils.GetQueue(Job, _queueName))
			{
				foreach(viBuffer buffer in message)
				{
					messageReceived = true;
					// The full path comes from dir plus the pattern, expanded against each
					// buffer's source name, so a pattern without per-buffer parts sends every
					// buffer to one file.
					string fileName = macro.FormatLong(_dir, _pattern, buffer.SourceName);
					// With append false, buffers that map to the same file name overwrite each
					// other and only the last one remains.
					using (viFileWriter fileWriter = new viFileWriter(fileName, _encoding, _append))
					{
						fileWriter.Write (buffer);
					}
				}
			}

			if (messageReceived)
				base.ExecuteTask ();
		}
	}
}
