/*
 * Runs its child tasks only when the named queue holds at least one message and no message in it
 * carries a buffer. It is the counterpart of viIfQueueNotEmptyTask, with the test inverted for
 * queues that hold messages. A queue with zero messages skips the children here as well, so
 * "empty" means messages with no data rather than no messages.
 */
using System;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [Serializable]
    [viTaskName("ifqempty")]
    [viTaskGroup("Queue")]
    public class viIfQueueEmptyTask : viTaskContainer {
        private string _queueName;

        public viIfQueueEmptyTask() : base() {
            _queueName = viQueueUtils.DefaultName;
        }

        #region Task Attributes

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

        #region ITask Members

        public override void ExecuteTask() {
            viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);
            // With Count at 0 the whole test is skipped and the children do not run.
            if (queue.Count > 0) {
                // check each message and if contains any data then terminate
                bool hasBuffers = false;
                foreach (viIOMessage message in queue) {
                    foreach (viBuffer buffer in message) {
                        // Finding a buffer only sets the flag. The loops still visit every
                        // remaining message and buffer.
                        hasBuffers = true;
                    }
                }
                if (!hasBuffers) {
                    base.ExecuteTask();
                }
            }
        }

        #endregion
    }
}
