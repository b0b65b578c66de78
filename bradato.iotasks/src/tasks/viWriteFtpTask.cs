/*
 * Uploads each buffer of each message in the job's named queue to an FTP server, then runs the
 * contained child tasks if at least one buffer was uploaded. The attribute-bound properties only
 * hold settings; ExecuteTask copies them all onto a new viFtpSslClient before any upload. Each
 * remote file name is built from the pattern and the buffer's source name. The queue is only read
 * here and is left as it is.
 */
using System;
using System.ComponentModel;

using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
	/// <summary>
	/// Write messages to FTP server.
	/// </summary>
	[Serializable]
	[viTaskNameAttribute("writeftp"), viTaskGroupAttribute("FTP")]
	public class viWriteFtpTask : viTaskContainer
	{
		/// <summary>
		/// Starts as viQueueUtils.DefaultName from the constructor and is replaced when the qname
		/// attribute is given.
		/// </summary>
		private string _queueName;
		private string _server;
		private string _dir;
		private string _pattern;
		private string _username;
		private string _password;
		private string _certificateFile;
		/// <summary>
		/// Defaults to 21 unless the port attribute sets another value.
		/// </summary>
		private int _port = 21;
		private bool _binaryMode = true;
		private bool _passiveMode = false;
		private bool _keepAlive = false;
		private bool _ssl = false;
		/// <summary>
		/// Given in seconds and handed to client.Timeout unchanged.
		/// </summary>
		private int _timeout = 60; //sec
		/// <summary>
		/// Copied to client.StandardFTP; defaults to true.
		/// </summary>
		private bool _standardftp = true;

		public viWriteFtpTask()
		{
			_queueName = viQueueUtils.DefaultName;
		}

		/// <summary>
		/// Remote FTP server.
		/// </summary>
		[viTaskAttribute("server", Required = true), viStringValidator(AllowEmpty = false), Description("Remote server."), Category("Task")]
		public string server
		{
			get { return _server; }
			set { _server = value; }
		}

		/// <summary>
		/// Remote server port.
		/// </summary>
		[viTaskAttribute("port"), Description("Remote server port."), Category("Task")]
		public int port
		{
			get { return _port; }
			set { _port = value; }
		}

		/// <summary>
		/// Remote FTP server path.
		/// </summary>
		[viTaskAttribute("dir"), viStringValidator(AllowEmpty = false), Description("Remote server directory."), Category("Task")]
		public string directory
		{
			get { return _dir; }
			set { _dir = value; }
		}

		/// <summary>
		/// Name to be used for uploaded file.
		/// </summary>
		[viTaskAttribute("pattern", Required = true), viStringValidator(AllowEmpty = false), Description("Remote file name or pattern to select multiple files."), Category("Task")]
		public string pattern
		{
			get { return _pattern; }
			set { _pattern = value; }
		}

		/// <summary>
		/// Remote user name.
		/// </summary>
		[viTaskAttribute("username"), Description("User name to open connection."), Category("Task")]
		public string username
		{
			get { return _username; }
			set { _username = value; }
		}

		/// <summary>
		/// Remote password.
		/// </summary>
		[viTaskAttribute("password"), Description("Password to open connection."), Category("Task")]
		public string password
		{
			get { return _password; }
			set { _password = value; }
		}

		/// <summary>
		/// Upload in binary mode.
		/// </summary>
		[viTaskAttribute("binary"), Description("Use binary transfer mode."), Category("Task")]
		public bool binary
		{
			get { return _binaryMode; }
			set { _binaryMode = value; }
		}

		/// <summary>
		/// Use passive FTP.
		/// </summary>
		[viTaskAttribute("passive"), Description("Use passive transfer mode."), Category("Task")]
		public bool passive
		{
			get { return _passiveMode; }
			set { _passiveMode = value; }
		}

		/// <summary>
		/// Keep connection open.
		/// </summary>
		[viTaskAttribute("keepalive"), Description("Keep connection alive between requests to FTP server."), Category("Task")]
		public bool keepalive
		{
			get { return _keepAlive; }
			set { _keepAlive = value; }
		}

		/// <summary>
		/// Connect over SSL.
		/// </summary>
		[viTaskAttribute("ssl"), Description("Use FTP over SSL (FTPS)."), Category("Task")]
		public bool ssl
		{
			get { return _ssl; }
			set { _ssl = value; }
		}

		/// <summary>
		/// Passed to client.CertificateFile as is, so it stays null when the attribute is absent.
		/// </summary>
		[viTaskAttribute("certificatefile"), Description("Use X509 certificate file for SSL (FTPS)."), Category("Task")]
		public string certificatefile
		{
			get { return _certificateFile; }
			set { _certificateFile = value; }
		}

		/// <summary>
		/// Set connection timeout in seconds.
		/// </summary>
		[viTaskAttribute("timeout"), Description("Connection timeout in seconds."), Category("Task")]
		public int timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		[viTaskAttribute("standardftp"), Description("Set to False only on FTP servers that are not fully compliant with RFC. SSL will not work if this set to False."), Category("Task")]
		public bool standardftp
		{
			get { return _standardftp; }
			set { _standardftp = value; }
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
        /// Execute task.
        /// </summary>
		public override void ExecuteTask()
		{
			// Becomes true only when a buffer is actually seen, so an empty queue, or messages
			// with no buffers, skip the child tasks.
			bool messageReceived = false;
	
			// A fresh client is built on each run, so property changes made between runs apply to
			// the next upload.
			viFtpSslClient client = new viFtpSslClient();
			client.Server = _server;
			client.Port = _port;
			// The remote directory goes on the client's Path, so the formatted name below is a
			// bare file name rather than a full path.
			client.Path = _dir;
			client.UserName = _username;
			client.Password = _password;
			client.PassiveMode = _passiveMode;
			client.KeepAlive = _keepAlive;
			client.BinaryMode = _binaryMode;
            client.UseSSL = _ssl;
			client.CertificateFile = _certificateFile;
			client.Timeout = _timeout;
			client.StandardFTP = _standardftp;

			try
			{   
				viFileMacro macro = new viFileMacro();

				foreach (viIOMessage message in viQueueUtils.GetQueue(Job, _queueName))
				{
					foreach(viBuffer buffer in message)
					{
                        messageReceived = true;
                        // Each buffer gets its own name from the same pattern, derived from that
                        // buffer's SourceName.
                        string newName = macro.FormatShort(_pattern, buffer.SourceName);
						// Uploads happen one at a time in queue order; an exception here ends the
						// run before the child tasks start.
						client.Upload(newName, buffer);
					}
				}
				
				// Child tasks run only after every buffer in the queue has been uploaded.
				if (messageReceived)
					base.ExecuteTask ();
			}
			finally
			{   
			}
		}
	}
}
