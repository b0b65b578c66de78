/*
 * Runs its child tasks when any message in the named queue holds at least one buffer. The queue is
 * read from the job through the shared default name unless qname is set. It walks every message
 * and buffer, so one buffer anywhere is enough. For example, three messages where only the last
 * has a buffer still run the children once.
 */
using System;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [Serializable]
    [viTaskGroup("Queue")]
    [viTaskName("ifqnotempty")]
    public class viIfQueueNotEmptyTask : viTaskContainer {
        private string _queueName;

        public viIfQueueNotEmptyTask() : base() {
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
            // A queue with no messages fails this guard. It would find no buffers anyway, so the
            // outcome is the same.
            if (queue.Count > 0) {
                // check each message and if contains no data then terminate
                bool keepOn = false;
                foreach (viIOMessage message in queue) {
                    foreach (viBuffer buffer in message) {
                        keepOn = true;
                    }
                }
                // The children run once, however many buffers were found.
                if (keepOn) {
                    base.ExecuteTask();
                }
            }
        }

        #endregion
    }
}
