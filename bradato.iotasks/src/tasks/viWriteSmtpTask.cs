using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Xml;

using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
	/// <summary>
	/// Send message over SMTP.
	/// </summary>
	[viTaskGroupAttribute("Email"), viTaskNameAttribute("writesmtp")] 
	public class viWriteSmtpTask : viTaskContainer
	{
		private string _queueName;
		private string _server;
		private int _port = 25;
		private string _from;
		private string _to;
		private string _subject;
		private string _body = "";
		private string _pattern;
		private bool _useAttachments = true;

		public viWriteSmtpTask() 
		{
			_queueName = viQueueUtils.DefaultName;
		}

		/// <summary>
		/// Remote SMTP server.
		/// </summary>
		[viTaskAttribute("server", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("SMTP server.")] 
		public string server
		{
			get { return _server; }
			set { _server = value; }
		}

		/// <summary>
		/// Remote SMTP server TCP port.
		/// </summary>
		[viTaskAttribute("port"), Description("Remote server port."), Category("Task")]
		public int port
		{
			get { return _port; }
			set { _port = value; }
		}

		/// <summary>
		/// Email from.
		/// </summary>
		[viTaskAttribute("from", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("From email address.")] 
		public string from
		{
			get { return _from; }
			set { _from = value; }
		}

		/// <summary>
		/// Email to.
		/// </summary>
		[viTaskAttribute("to", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("To email address.")] 
		public string to
		{
			get { return _to; }
			set { _to = value; }
		}

		/// <summary>
		/// Email subject.
		/// </summary>
		[viTaskAttribute("subject"), Description("Subject for email message."), Category("Task")] 
		public string subject
		{
			get { return _subject; }
			set { _subject = value; }
		}

		/// <summary>
		/// Email body.
		/// </summary>
		[viTaskAttribute("body"), Description("Body for email message."), Category("Task")] 
		public string body
		{
			get { return _body; }
			set { _body = value; }
		}
    
		/// <summary>
		/// Email attachment file name.
		/// </summary>
		[viTaskAttribute("pattern", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("Email attachment file name or pattern to name multiple files.")] 
		public string pattern
		{
			get { return _pattern; }
			set { _pattern = value; }
		}

		/// <summary>
		/// Email use attachments flag. 
		/// If set to true will use attachments to delivery messages else will place message in body.
		/// </summary>
		[viTaskAttribute("useattachments"), Description("Flag to use attachments instead of body to send messages."), Category("Task")]
		public bool useattachments
		{
			get { return _useAttachments; }
			set { _useAttachments = value; }
		}

		/// <summary>
		/// Name of the queue to store context information between task calls.
		/// </summary>
		[viTaskAttribute("qname"), Description("Name of the queue where data is stored between calls to tasks."), Category("Task"), viStringValidator(AllowEmpty = false)]
		public string qname
		{
			get { return _queueName; }
			set { _queueName = value; }
		}

        /// <summary>
        /// Initialize task with XML node.
        /// </summary>
        /// <param name="taskNode">Reference to the XmlNode task element.</param>
		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

        /// <summary>
        /// Execute task.
        /// </summary>
		public override void ExecuteTask()
		{
			bool messageReceived = false;
			viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);

			foreach (viIOMessage message in queue)
			{
				// Each job message becomes one e-mail, with all its buffers gathered into it; a message
				// without buffers sends none.
				bool hasBuffers = false;
				MailMessage mail = new MailMessage(_from, _to);
				mail.Body = _body;
				SmtpClient client = new SmtpClient(_server, _port);
				viFileMacro macro = new viFileMacro();
				viFileMacro bodyMacro = new viFileMacro();

				foreach(viBuffer buffer in message)
				{	
					messageReceived = true;
					hasBuffers = true;

					// The subject is set again for every buffer, so the last buffer's source name
					// decides it.
					mail.Subject = macro.FormatShort(_subject, buffer.SourceName);
                    
					if (!_useAttachments)
						mail.Body += buffer.ToString();
					else
					{
						// The stream belongs to the attachment and must stay open until the mail
						// is sent.
						MemoryStream stream = new MemoryStream(buffer.ToBytes());
						// Buffers that map to the same attachment name end up as attachments
						// sharing that name.
						string fileName = bodyMacro.FormatShort(_pattern, buffer.SourceName);
						mail.Attachments.Add(new Attachment(stream, fileName));
					}
				}
				// The mail, its attachment streams and the client are released even when sending fails.
				try
				{
					if (hasBuffers)
						client.Send(mail);
				}
				finally
				{
					mail.Dispose();
					client.Dispose();
				}
			}
			// Child tasks run once, after all mails are sent.
			if (messageReceived)
				base.ExecuteTask ();
		}
	}
}
