/*
 * Runs its child tasks once, and only when an FTP listing finds at least one remote file. The
 * listing is taken in the configured directory and matches the configured pattern. Each execution
 * creates a new FTP client and copies every connection setting onto it: server, port, timeout,
 * path, credentials, SSL, certificate file, passive mode and keep-alive. It then makes a single
 * GetFileList call. No client or connection is kept on the task between executions, so each run
 * starts from the attribute values alone. When the listing is empty, the children are skipped.
 */
using System;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [Serializable]
    [viTaskGroup("FTP")]
    [viTaskName("ifftpexist")]
    public class viIfFtpFilesExistTask : viTaskContainer {
        #region Variables

        private string _server;
        private string _dir;
        private string _pattern;
        private string _username;
        private string _password;
        private string _certificateFile;

        /// <summary>
        /// Defaults to 21, the standard FTP control port, and is used as given when ssl is switched
        /// on.
        /// </summary>
        private int _port = 21;
        private int _timeout = 60 * 1; // 60 seconds (1 minute)
        /// <summary>
        /// Plain FTP is used unless ssl is set to true. The certificate file is passed along either
        /// way.
        /// </summary>
        private bool _ssl = false;

        /// <summary>
        /// Passive mode and keep-alive both stay off unless the task sets them.
        /// </summary>
        private bool _passiveMode = false;
        private bool _keepAlive = false;

        #endregion

        #region Constructors

        public viIfFtpFilesExistTask() {
        }

        #endregion

        #region Task Attributes

        /// <summary>
        /// Remote server name.
        /// </summary>
        [viTaskAttribute("server", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Remote server."),
        Category("Task")]
        public string server {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Remote server port.
        /// </summary>
        [viTaskAttribute("port"),
        Description("Remote server port."),
        Category("Task")]
        public int port {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Directory on remote server.
        /// </summary>
        [viTaskAttribute("dir"),
        viStringValidator(AllowEmpty = false),
        Description("Remote server directory."),
        Category("Task")]
        public string dir {
            get { return _dir; }
            set { _dir = value; }
        }

        /// <summary>
        /// Remote file name or search string.
        /// </summary>
        [viTaskAttribute("pattern", Required = true),
        viStringValidator(AllowEmpty = false),
        Description("Remote file name or pattern to select multiple files."),
        Category("Task")]
        public string pattern {
            get { return _pattern; }
            set { _pattern = value; }
        }

        /// <summary>
        /// Username for opening connection.
        /// </summary>
        [viTaskAttribute("username"),
        Description("User name to open connection."),
        Category("Task")]
        public string username {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// Password for opening connection.
        /// </summary>
        [viTaskAttribute("password"),
        Description("Password to open connection."),
        Category("Task")]
        public string password {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Connection timeout in seconds.
        /// </summary>
        [viTaskAttribute("timeout"),
        Description("Connection timeout in seconds."),
        Category("Task")]
        public int timeout {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Use FTP over SSL.
        /// </summary>
        [viTaskAttribute("ssl"),
        Description("Use FTP over SSL (FTPS)."),
        Category("Task")]
        public bool ssl {
            get { return _ssl; }
            set { _ssl = value; }
        }

        /// <summary>
        /// Use X509 certificate file for SSL connection.
        /// </summary>
        [viTaskAttribute("certificatefile"),
        Description("Use X509 certificate file for SSL (FTPS)."),
        Category("Task")]
        public string certificatefile {
            get { return _certificateFile; }
            set { _certificateFile = value; }
        }

        /// <summary>
        /// Use passive transfer mode.
        /// </summary>
        [viTaskAttribute("passive"),
        Description("Use passive transfer mode."),
        Category("Task")]
        public bool passive {
            get { return _passiveMode; }
            set { _passiveMode = value; }
        }

        /// <summary>
        /// Keep connection alive.
        /// </summary>
        [viTaskAttribute("keepalive"),
        Description("Keep connection alive between requests to FTP server."),
        Category("Task")]
        public bool keepalive {
            get { return _keepAlive; }
            set { _keepAlive = value; }
        }

        #endregion

        #region ITask Members

        public override void ExecuteTask() {
            bool exists = false;
            // A new client per execution means settings changed between runs take effect on the
            // next run.
            viFtpSslClient ftpClient = new viFtpSslClient();

            // Username and password are optional attributes here, so null values are passed
            // through to the client when they are not set.
            ftpClient.Server = _server;
            ftpClient.Port = _port;
            ftpClient.Timeout = _timeout;
            // _dir may be null when the dir attribute is absent, since only pattern and server are
            // required.
            ftpClient.Path = _dir;
            ftpClient.UserName = _username;
            ftpClient.Password = _password;

            ftpClient.UseSSL = _ssl;
            ftpClient.CertificateFile = _certificateFile;

            ftpClient.PassiveMode = _passiveMode;
            ftpClient.KeepAlive = _keepAlive;

            // The pattern is applied within the client's Path. A plain file name works as well as
            // a wildcard, for example "report.csv" or "*.csv".
            string[] files = ftpClient.GetFileList(_pattern);
            // A zero-length array means no match. Any positive count, for example 1 or 200, counts
            // the same.
            exists = (files.Length > 0);

            if (exists) {
                // The children run once after the listing. They do not receive the file names, so
                // any later download task has to select the files again itself.
                base.ExecuteTask();
            }
        }

        #endregion
    }
}
