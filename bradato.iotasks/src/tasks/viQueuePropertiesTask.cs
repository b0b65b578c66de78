/*
 * Obtains the job's named data queue through viQueueUtils.GetQueue when the task runs and does not
 * use the returned queue, so running the task has only the effect of that lookup for this job. The
 * queue name starts as viQueueUtils.DefaultName, and qname can override it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Messaging;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [Serializable]
    [viTaskName("qproperties")]
    [viTaskGroupAttribute("Queue")]
    public class viQueuePropertiesTask : viTask
    {
        private string _queueName;
        private bool _persistent = false;

        public viQueuePropertiesTask()
        {
            // Uses the same default name as the reading tasks here, so tasks that omit qname all
            // address one queue.
            _queueName = viQueueUtils.DefaultName;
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

        [System.ComponentModel.Description("True if queue should be persistent")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("persistent")]
        public bool persistent
        {
            get { return _persistent; }
            set { _persistent = value; }
        }

        public override void ExecuteTask()
        {
            viQueueUtils.GetQueue(this.Job, _queueName);
        }
    }
}
