/*
 * Empties a named message queue kept on the current job, creating it there first if the name is
 * not yet in use, so later tasks using the same name see an empty queue.
 */
using System;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [Serializable]
    [viTaskGroup("Queue")]
    [viTaskName("clearq")]
    public class viClearQueueTask : viTask
    {
        private string _queueName;

        public viClearQueueTask()
        {
            _queueName = viQueueUtils.DefaultName;
        }

        [viStringValidator(AllowEmpty = false)]
        [viTaskAttribute("qname")]
        [System.ComponentModel.Category("Task")]
        [System.ComponentModel.Description("Name of the queue where data is stored between calls to tasks.")]
        public string qname
        {
            get { return _queueName; }
            set { this._queueName = value; }
        }

        public override void ExecuteTask()
        {
            // Throws viJobException when the job already holds a property of that name that is not
            // a queue.
            viMessageQueue queue = viQueueUtils.GetQueue(this.Job, this._queueName);
            queue.Clear();
        }
    }
}
