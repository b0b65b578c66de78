/*
 * Resolves a named queue stored as a job property, so every task using the same name on one job
 * shares the same queue object.
 */
using System.Collections.Generic;
using bradato.xproc;
using System.Collections;

namespace bradato.iotasks
{
    internal sealed class viQueueUtils
    {
        private static readonly string _defaultName = "default";

        internal static string DefaultName
        {
            get { return _defaultName; }
        }

        private viQueueUtils()
        {
        }

        public static viMessageQueue GetQueue(viJob job, string queueName)
        {
            viMessageQueue queue = null;

            // An existing property must be a viMessageQueue; any other value under that name
            // throws viJobException instead of being replaced. An absent name gets a new
            // viSimpleMessageQueue stored under it.
            if (job.GetProperty(queueName) != null)
            {
                queue = job.GetProperty(queueName) as viMessageQueue;
                if (queue != null)
                    return queue;
                else
                    throw new viJobException("Queue name [" + queueName + "] is already used");
            }
            else
            {
                queue = new viSimpleMessageQueue();
                job.SetProperty(queueName, queue);
                return queue;
            }

        }
    }
}
