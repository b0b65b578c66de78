using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;

using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
	/// <summary>
	/// This task splits the input on a user defined boundary and writes output into a queue, where the name can be a user defined pattern.
	/// </summary>
	[viTaskGroupAttribute("Queue"), viTaskNameAttribute("splitq")] 
	public class viSplitQueueTask : viTask
	{
		private string _pattern;
		/// <summary>
		/// Defaults to splitting whole X12 interchanges.
		/// </summary>
		private viSplitBoundary _boundary = viSplitBoundary.x12_interchange;
		private string _queueName = "";

		/// <summary>
		/// Create default object instance.
		/// </summary>
		public viSplitQueueTask() 
		{
			// Every task falls back to the shared default queue name, so tasks left without qname
			// read and write the same job queue.
			_queueName = viQueueUtils.DefaultName;
		}

        /// <summary>
        /// Split on specific boundary.
        /// </summary>
		[viTaskAttribute("boundary"), Description("Split input based on various boundaries."), Category("Task")] 
		public viSplitBoundary boundary
		{
			get { return _boundary; }
			set { _boundary = value; }
		}

        /// <summary>
        /// Pattern to name output queues.
        /// </summary>
        [viTaskAttribute("pattern", Required = true), viStringValidator(AllowEmpty = false), Description("Pattern to name split buffers or files."), Category("Task")]
		public string pattern
		{
			get { return _pattern; }
			set { _pattern = value; }
		}

        /// <summary>
        /// Name of the queue to store context information between task calls.
        /// </summary>
        [viTaskAttribute("qname"), viStringValidator(AllowEmpty = false), Description("Name of the queue where data is stored between calls to tasks."), Category("Task")]
		public string qname
		{
			get { return _queueName; }
			set { _queueName = value; }
		}

        /// <summary>
        /// Initialize task with XML node.
        /// </summary>
        /// <param name="taskNode">Reference to XmlNode task element.</param>
		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

        /// <summary>
        /// Execute task.
        /// </summary>
		public override void ExecuteTask() 
		{
			ArrayList results = new ArrayList();
			viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);

			foreach(viIOMessage message in queue)
			{
				// Buffers are walked from last to first, so the split pieces of the last buffer
				// come first in the results.
				for (int i=message.Count - 1;i>-1;i--)
				{
					viBuffer buffer = message[i];

					viFileMacro macro = new viFileMacro();
					string fileName = macro.FormatShort(_pattern, buffer.SourceName);

					viBufferUtil bufferUtil = new viBufferUtil(buffer);			

					ArrayList splitted = null;	

					// Any boundary not named here, including edifact_message, splits on UNB/UNZ,
					// the EDIFACT interchange envelope.
					if (_boundary == viSplitBoundary.x12_interchange)
						splitted = bufferUtil.Split("ISA", "IEA", fileName);
					else if (_boundary == viSplitBoundary.x12_transaction) 
						splitted = bufferUtil.Split("ST", "SE", fileName);
					else if (_boundary == viSplitBoundary.edifact_transaction) 
						splitted = bufferUtil.Split("UNH", "UNT", fileName);
					else
						splitted = bufferUtil.Split("UNB", "UNZ", fileName);

					// Each split piece becomes its own message, so one input buffer can yield many
					// queued messages.
					foreach (viBuffer buff in splitted)
					{
						results.Add(new viMultipartMessage(buff));
					}
				}
			}

			// The queue is cleared only after every buffer has been split; an exception before
			// this point leaves the original messages in place.
			queue.Clear();

			// Results replace the old contents, so later tasks on this queue see only the split
			// pieces.
			foreach (viIOMessage message in results)
				queue.Enqueue(message);	
		}
	}
}
