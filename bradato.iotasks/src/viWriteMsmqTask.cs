using System.ComponentModel;
using System.Messaging;
using System.Xml;

using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks
{
    /// <summary>
    /// Send message to the queue.
    /// </summary>
    [viTaskGroupAttribute("MSMQ"), viTaskNameAttribute("writemsmq")]
    public class viWriteMSMQTask : viTaskContainer
    {
        private string _queueName;
        private string _msmqname = "";

        public viWriteMSMQTask()
        {
            _queueName = viQueueUtils.DefaultName;
        }

        /// <summary>
        /// MSMQ name. For example local queue name: .\myQueue
        /// </summary>
        [viTaskAttribute("msmqname", Required = true), viStringValidator(AllowEmpty = false), Description("MSMQ name. For example local queue name: .\\myQueue"), Category("Task")]
        public string msmqname
        {
            get { return _msmqname; }
            set { _msmqname = value; }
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
        /// <param name="taskNode">Reference to the XmlNode task element.</param>
        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        /// <summary>
        /// Execute task.
        /// </summary>
        public override void ExecuteTask()
        {
            bool messageReceived = false;

            try
            {
                // The queue path is read through the msmqname property, for example .\myQueue for
                // a local queue.
                using (MessageQueue messageQueue = new MessageQueue(msmqname))
                {
                    foreach (viIOMessage message in viQueueUtils.GetQueue(Job, _queueName))
                    {
                        foreach (viBuffer buffer in message)
                        {
                            messageReceived = true;
                            // Each buffer is sent as its own MSMQ message holding the buffer's
                            // string form, not its raw bytes.
                            messageQueue.Send(buffer.ToString());
                        }
                    }
                }

                // Child tasks run only if at least one buffer was sent.
                if (messageReceived)
                    base.ExecuteTask();
            }
            finally
            {
            }
        }
    }
}
