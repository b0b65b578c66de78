/*
 * Runs the nested tasks through the base container and, only when they throw, logs the failure and
 * emails a report built from the configured server, port, sender, recipient, subject and body. A
 * run where every nested task succeeds sends no mail. Job-exit signals and thread aborts are never
 * swallowed: around the nested tasks and around the report alike, both are rethrown as a new
 * viJobExitException. Any other failure, whether from a nested task or from sending the report,
 * ends in a log line, so ExecuteTask returns normally.
 */
using System;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.Net.Mail;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    /// <summary>
    /// Container that runs nested tasks and turns any ordinary failure into a logged message plus
    /// an optional email, so the job continues past the error.
    /// </summary>
    [viTaskName("onerrorsmtp")]
    [viTaskGroupAttribute("Email")]
    public class viOnErrorSmtpTask : viTaskContainer
    {
        /// <summary>
        /// These mail settings are read only in the error path, so a wrong server or address stays
        /// unnoticed until a nested task fails.
        /// </summary>
        private string _server;
        /// <summary>
        /// Defaults to 25 when the port attribute is omitted.
        /// </summary>
        private int _port = 25;
        private string _from;
        private string _to;
        private string _subject;
        private string _body = "";
        /// <summary>
        /// When true, the message text and stack trace of the caught error and of its inner
        /// exception are appended to the body.
        /// </summary>
        private bool _sendError;

        public viOnErrorSmtpTask()
        {
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("SMTP server.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("server", Required = true)]
        public string server
        {
            get { return _server; }
            set { _server = value; }
        }
        [System.ComponentModel.Description("Remote server port.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("port")]
        public int port
        {
            get { return _port; }
            set { _port = value; }
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("From email address.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("from", Required = true)]
        public string from
        {
            get { return _from; }
            set { _from = value; }
        }
        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("To email address.")]
        [viTaskAttribute("to", Required = true)]
        [System.ComponentModel.Category("Task")]
        public string to
        {
            get { return _to; }
            set { _to = value; }
        }

        [System.ComponentModel.Description("Subject for email message.")]
        [viTaskAttribute("subject")]
        [System.ComponentModel.Category("Task")]
        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        [System.ComponentModel.Description("Body for email message.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("body")]
        public string body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// The backing field is not initialized, so it defaults to false and only the configured
        /// body is sent unless senderror is set.
        /// </summary>
        [viTaskAttribute("senderror")]
        [System.ComponentModel.Description("Include error message in the body.")]
        [System.ComponentModel.Category("Task")]
        public bool senderror
        {
            get { return _sendError; }
            set { _sendError = value; }
        }

        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask()
        {
            try
            {
                // The whole nested task sequence runs here; the first task that throws stops the
                // rest of the sequence from running.
                base.ExecuteTask();
            }
            catch (viJobExitException)
            {
                // A fresh exception is thrown in place of the caught one, so its stack trace and
                // any inner exception do not travel upward with the exit request.
                throw new viJobExitException();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // An abort of the running thread is passed upward as the same job-exit exception
                // instead of being treated as an ordinary error.
                throw new viJobExitException();
            }
            catch (System.Exception ex)
            {
                // Ordinary failures are logged to the job output and to the trace, then reported
                // by email.
                Job.Echo(string.Format("ERROR caught: {0}. Processing continues.", ex.Message));
                viTrace.WriteInfo("Error caught: " + ex.Message);
                try
                {
                    // A malformed from or to address throws here and lands in the inner catch, so
                    // the report is lost but processing still continues.
                    MailMessage mailMessage = new MailMessage(_from, _to);
                    mailMessage.Body = _body;
                    if (_sendError)
                    {
                        StringBuilder sb = new StringBuilder();
                        // The error details start on a new line after the configured body.
                        sb.Append("\r\n");
                        sb.Append("ERROR: " + ex.Message);
                        // With ex.Message "boom" and no inner exception, the added text is a line
                        // break, then "ERROR: boom-------- StackTrace: " followed by the trace.
                        if (ex.InnerException != null) sb.Append("Caused by: " + ex.InnerException.Message);
                        // The parts are appended without separators between them.
                        sb.Append("-------- StackTrace: " + ex.StackTrace);
                        if (ex.InnerException != null) sb.Append("Caused by StackTrace: " + ex.InnerException.StackTrace);
                        mailMessage.Body += sb.ToString();
                    }
                    mailMessage.Subject = _subject;
                    // A new client is built for each reported failure and disposed together with
                    // the message in the finally block, even when Send throws.
                    SmtpClient sc = new SmtpClient(_server, _port);
                    try
                    {
                        sc.Send(mailMessage);
                    }
                    finally
                    {
                        mailMessage.Dispose();
                        sc.Dispose();
                    }
                }
                catch (viJobExitException)
                {
                    throw new viJobExitException();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw new viJobExitException();
                }
                catch (System.Exception e)
                {
                    // This logs only the send failure; the original error was already logged
                    // above, in the same format.
                    Job.Echo(string.Format("ERROR caught: {0}. Processing continues.", e.Message));
                    viTrace.WriteInfo("Error caught: " + e.Message);
                }
            }
        }
    }
}
