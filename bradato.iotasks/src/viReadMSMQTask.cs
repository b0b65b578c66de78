/*
 * Drains an MSMQ queue into one multipart message. It receives messages one after another, with
 * each wait limited to the given number of seconds, until a receive times out. It then queues the
 * collected message on the job's named queue and runs the container's child tasks if that queue
 * holds anything. The receive loop has no exit of its own. The only normal way out is the
 * MessageQueueException with IOTimeout that Receive throws when no message arrives in time, and
 * that exception is caught and dropped. Any other queue error is rethrown, and nothing collected
 * in that run is queued.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Messaging;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks
{
    [viTaskGroupAttribute("MSMQ")]
    [viTaskName("readmsmq")]
    public class viReadMSMQTask : viTaskContainer
    {
        private string _queueName;
        private string _msmqname = "";
        /// <summary>
        /// Thirty seconds per receive by default, so a burst of messages is read back to back and
        /// the loop ends thirty seconds after the last one arrives.
        /// </summary>
        private int _seconds = 30;

        public viReadMSMQTask()
        {
            _queueName = viQueueUtils.DefaultName;
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("MSMQ name. For example local queue name: .\\myQueue")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("msmqname", Required = true)]
        public string msmqname
        {
            get { return _msmqname; }
            set { _msmqname = value; }
        }
        [System.ComponentModel.Description("Number of seconds to wait for every incoming message.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("seconds")]
        public int seconds
        {
            get { return _seconds; }
            set { _seconds = value; }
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

        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask()
        {
            bool readSomething = false;
            viMessageQueue queue = viQueueUtils.GetQueue(this.Job, _queueName);
            viMultipartMessage mpm = new viMultipartMessage();
            try
            {
                using (MessageQueue mq = new MessageQueue(_msmqname))
                {
                    // TimeSpan(0, 0, s) is s seconds; for example, 90 gives one minute thirty. The
                    // same span applies to every receive, not to the whole drain.
                    TimeSpan ts = new TimeSpan(0, 0, _seconds);
                    while (true)
                    {
                        // Receive removes each message from the MSMQ queue as it returns it.
                        Message mess = mq.Receive(ts);
                        // Every buffer is named "msmq" and holds the text form of the received
                        // message's body.
                        mpm.Add(new viByteBuffer(new StringBuilder(mess.Body.ToString()), "msmq"));
                        readSomething = true;
                    }
                }
            }
            catch (MessageQueueException mqe)
            {
                // Only the timeout counts as the end of input; any other error code goes to the
                // caller.
                if (mqe.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout) throw mqe;
            }
            // check if message contains data from Message Queue
            if (readSomething) queue.Enqueue(mpm);
            // execute children tasks
            if (queue.Count > 0)
            {
                // Runs when the queue holds any message, including messages other tasks queued
                // under the same name, even if this run received nothing.
                base.ExecuteTask();
            }
        }
    }
}
