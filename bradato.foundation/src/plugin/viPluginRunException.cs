/*
 * Exception subclass whose constructors pass a message, and optionally a causing exception, to the
 * base.
 */
using System;

namespace bradato.foundation.plugin
{
    public class viPluginRunException : Exception
    {
        public viPluginRunException(string str) : base(str)
        {
        }

        /// <summary>
        /// The given exception becomes InnerException, so its own stack trace is kept.
        /// </summary>
        public viPluginRunException(string str, Exception exp) : base(str, exp)
        {
        }
    }
}
