/*
 * Sends one plain-text email per run through an SMTP server, taking sender, recipient, subject and
 * body from the task's settable properties. The properties only store values. ExecuteTask reads
 * the backing fields directly, builds a MailMessage from them, and sends it with an SmtpClient
 * made for the configured server and port. The message and the client are both disposed after the
 * send, whether it succeeds or throws, so a failed send passes its exception to the caller.
 * InitializeTask adds nothing to the base task's setup.
 */
using System.Xml;
using System.ComponentModel;
using System.Net.Mail;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [viTaskGroupAttribute("Email")]
    [viTaskName("notifysmtp")]
    public class viNotifySmtpTask : viTask
    {
        private string _server;
        /// <summary>
        /// Defaults to 25, the standard SMTP port, when no port is given.
        /// </summary>
        private int _port = 25;
        private string _from;
        private string _to;
        private string _subject;
        /// <summary>
        /// Starts empty rather than null, so an unset body sends an empty body; the subject has no
        /// such default and stays null unless set.
        /// </summary>
        private string _body = "";

        public viNotifySmtpTask()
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

        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask()
        {
            // The MailMessage(string, string) constructor parses both addresses, so a null, empty
            // or malformed from or to throws here, before any connection is attempted.
            MailMessage mailMessage = new MailMessage(_from, _to);
            mailMessage.Body = _body;
            mailMessage.Subject = _subject;
            // A new client is built per run and released after it, so nothing is held open between
            // job executions.
            SmtpClient sc = new SmtpClient(_server, _port);
            try
            {
                // Send blocks until the server accepts the message or an exception such as
                // SmtpException is raised; the finally block runs in both cases.
                sc.Send(mailMessage);
            }
            finally
            {
                mailMessage.Dispose();
                sc.Dispose();
            }
        }
    }
}
