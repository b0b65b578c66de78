/*
 * Keeps in every message of the named queue only the buffers that start with startswith, end with
 * endswith, or contain the contains text. For contains, the search may be bounded by from and to.
 * All other buffers are removed. It uses the same matching and backward walk as viFilterQueueTask
 * with the outcome reversed: a match is traced and kept, and a miss is removed. A message whose
 * buffers all miss is left in the queue with zero buffers.
 */
using System.ComponentModel;
using System.Xml;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks {
    [viTaskGroup("Queue")]
    [viTaskName("keepq")]
    public class viKeepQueueTask : viTask {
        private string _queueName;
        /// <summary>
        /// Unset criteria stay null and reach viBufferUtil as null. Whether a null criterion
        /// matches is decided there, and that decides whether an attribute-free task keeps or
        /// removes everything.
        /// </summary>
        private string _contains;
        private string _from;
        private string _to;
        private string _startsWith;
        private string _endsWith;

        public viKeepQueueTask() : base() {
            _queueName = viQueueUtils.DefaultName;
        }

        #region Properties

        /// <summary>
        /// Keep message in queue if message contains this text.
        /// </summary>
        [viTaskAttribute("contains"),
        Description("Keep message in queue if message contains this text."),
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
        /// End looking for 'contains' up to this text.
        /// </summary>
        [viTaskAttribute("to"),
        Description("End looking for 'contains' up to this text."),
        Category("Task. Content Search")]
        public string to {
            get { return _to; }
            set { _to = value; }
        }

        /// <summary>
        /// Keep message in queue if message starts with this text.
        /// </summary>
        [viTaskAttribute("startswith"),
        Description("Keep message in queue if message starts with this text."),
        Category("Task")]
        public string startsWith {
            get { return _startsWith; }
            set { _startsWith = value; }
        }

        /// <summary>
        /// Keep message in queue if message ends with this text.
        /// </summary>
        [viTaskAttribute("endswith"),
        Description("Keep message in queue if message ends with this text."),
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

        #region iTask Members

        public override void InitializeTask(XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);
            foreach (viIOMessage message in queue) {
                // Starting from Count - 1 means an empty message skips the loop entirely.
                int index = message.Count - 1;
                // Going from the end keeps removals from shifting unvisited buffers. With [a, b,
                // c] and only a matching, c and then b are removed, and a is still reached at
                // index 0.
                while (index > -1) {
                    viBuffer buffer = message[index];
                    viBufferUtil bufferUtil = new viBufferUtil(buffer);
                    // Any single passing test keeps the buffer. Later tests are skipped once one
                    // succeeds.
                    if (bufferUtil.StartsWith(_startsWith) ||
                        bufferUtil.EndsWith(_endsWith) ||
                        bufferUtil.Contains(_contains, _from, _to)) {
                        // One trace line is written per kept buffer, while removals are silent,
                        // the reverse of viFilterQueueTask.
                        viTrace.WriteInfo("Kept message buffer");
                    } else {
                        // After this, a message may hold no buffers. viIfQueueNotEmptyTask would
                        // then skip its children if no other message still has data.
                        message.RemoveAt(index);
                    }
                    index--;
                }
            }
        }

        #endregion
    }
}
