/*
 * Removes from every message of the named queue each buffer that starts with startswith, ends with
 * endswith, or contains the contains text. For contains, the search may be bounded by the from and
 * to texts. Matching is done per buffer by a viBufferUtil wrapper, and each removal is traced.
 * Messages themselves stay in the queue even when all their buffers are removed.
 * viIfQueueEmptyTask then treats such a queue as empty, because it counts buffers, not messages.
 */
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks {
    [viTaskName("filterq")]
    [viTaskGroup("Queue")]
    public class viFilterQueueTask : viTask {
        private string _queueName;
        /// <summary>
        /// Unset criteria stay null and are passed to viBufferUtil as null. How a null criterion
        /// matches is decided there.
        /// </summary>
        private string _contains;
        private string _from;
        private string _to;
        private string _startsWith;
        private string _endsWith;

        public viFilterQueueTask() : base() {
            _queueName = viQueueUtils.DefaultName;
        }

        #region Task Attributes

        /// <summary>
        /// Filter message from queue if message contains this text.
        /// </summary>
        [viTaskAttribute("contains"),
        Description("Filter message from queue if message contains this text."),
        Category("Task. Content Search")]
        public string contains {
            get { return _contains; }
            set { _contains = value; }
        }

        /// <summary>
        /// Start looking for 'contains' from this text.
        /// </summary>
        [viTaskAttribute("from"),
        Description("Start looking for 'contains' from this text."),
        Category("Task. Content Search")]
        public string from {
            get { return _from; }
            set { _from = value; }
        }
 
        /// <summary>
        /// Start looking for 'contains' up to this text.
        /// </summary>
        [viTaskAttribute("to"),
        Description("Start looking for 'contains' up to this text."),
        Category("Task. Content Search")]
        public string to {
            get { return _to; }
            set { _to = value; }
        }

        /// <summary>
        /// Filter message from queue if message starts with this text.
        /// </summary>
        [viTaskAttribute("startswith"),
        Description("Filter message from queue if message starts with this text."),
        Category("Task")]
        public string startsWith {
            get { return _startsWith; }
            set { _startsWith = value; }
        }

        
        /// <summary>
        /// Filter message from queue if message ends with this text.
        /// </summary>
        [viTaskAttribute("endswith"),
        Description("Filter message from queue if message ends with this text."),
        Category("Task")]
        public string endsWith {
            get { return _endsWith; }
            set { _endsWith = value; }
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

        #region ITask Members

        public override void InitializeTask(System.Xml.XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);
            foreach (viIOMessage message in queue) {
                // The walk starts at the last index. An empty message gives -1 and the loop body
                // never runs.
                int index = message.Count - 1;
                // Walking backwards keeps RemoveAt safe. Removing index 1 of [a, b, c] shifts only
                // c, which was already checked at index 2, so a at index 0 is still visited.
                while (index > -1) {
                    viBuffer buffer = message[index];
                    viBufferUtil bufferUtil = new viBufferUtil(buffer);
                    // One passing test is enough. The OR short-circuits, so EndsWith and Contains
                    // are not evaluated once StartsWith matches.
                    if (bufferUtil.StartsWith(_startsWith) ||
                        bufferUtil.EndsWith(_endsWith) ||
                        bufferUtil.Contains(_contains, _from, _to)) {
                        message.RemoveAt(index);
                        // One trace line is written for each removed buffer, not one per message.
                        viTrace.WriteInfo("Filtered message buffer");
                    }
                    index--;
                }
            }
        }

        #endregion
    }
}
