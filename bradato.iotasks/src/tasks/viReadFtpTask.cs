/*
 * Downloads every file on an FTP or FTPS server that matches a pattern and puts the files together
 * as one multipart message on the job's named queue. It can then delete them from the server, and
 * it runs the container's child tasks if the queue holds anything. Every run copies all connection
 * settings from the task's properties onto a new viFtpSslClient, so property changes between runs
 * take effect on the next execution. The file list is taken once. Files are downloaded in list
 * order, one viByteBuffer each, and the same list drives the deletions. An exception while listing
 * or downloading ends the run before anything is queued or deleted.
 */
using System;
using System.IO;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [Serializable]
    [viTaskName("readftp")]
    [viTaskGroupAttribute("FTP")]
    public class viReadFtpTask : viTaskContainer
    {
        private string _queueName;
        private string _server;
        /// <summary>
        /// 21 is the standard FTP control port, used when no port is given.
        /// </summary>
        private int _port = 21;
        private string _dir;
        private string _pattern;
        private string _username;
        private string _password;
        private bool _readOnly = true;
        /// <summary>
        /// Defaults are binary on and passive, keep-alive and SSL off; each is copied to the client
        /// unchanged.
        /// </summary>
        private bool _binaryMode = true;
        private bool _passiveMode = false;
        private bool _keepAlive = false;
        private bool _ssl = false;
        private string _certificateFile;
        /// <summary>
        /// Passed to the client as is, 60 by default.
        /// </summary>
        private int _timeout = 60;
        /// <summary>
        /// True unless set otherwise; it is copied to the client's StandardFTP alongside the SSL
        /// flag.
        /// </summary>
        private bool _standardftp = true;

        public viReadFtpTask()
        {
            _queueName = viQueueUtils.DefaultName;
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("Remote server.")]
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
        [System.ComponentModel.Description("Remote server directory.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("dir")]
        public string dir
        {
            get { return _dir; }
            set { _dir = value; }
        }
        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("Remote file name or pattern to select multiple files.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("pattern", Required = true)]
        public string pattern
        {
            get { return _pattern; }
            set { _pattern = value; }
        }
        [System.ComponentModel.Description("User name to open connection.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("username", Required = true)]
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }
        [System.ComponentModel.Description("Password to open connection.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("password", Required = true)]
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
        [System.ComponentModel.Description("Use binary transfer mode.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("binary")]
        public bool binary
        {
            get { return _binaryMode; }
            set { _binaryMode = value; }
        }
        [System.ComponentModel.Description("Use passive transfer mode.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("passive")]
        public bool passive
        {
            get { return _passiveMode; }
            set { _passiveMode = value; }
        }
        [System.ComponentModel.Description("Keep connection alive between requests to FTP server.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("keepalive")]
        public bool keepalive
        {
            get { return _keepAlive; }
            set { _keepAlive = value; }
        }
        [System.ComponentModel.Description("Use FTP over SSL (FTPS).")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("ssl")]
        public bool ssl
        {
            get { return _ssl; }
            set { _ssl = value; }
        }
        [System.ComponentModel.Description("Use X509 certificate file for SSL (FTPS).")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("certificatefile")]
        public string certificatefile
        {
            get { return _certificateFile; }
            set { _certificateFile = value; }
        }
        [System.ComponentModel.Description("Connection timeout in seconds.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("timeout")]
        public int timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        [System.ComponentModel.Description("Read files but keep original files on server and do not remove them after read from remote directory.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("readonlymode")]
        public bool readonlymode
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }
        [System.ComponentModel.Description("Set to False only on FTP servers that are not fully compliant with RFC. SSL will not work if this set to False.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("standardftp")]
        public bool standardftp
        {
            get { return _standardftp; }
            set { _standardftp = value; }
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

        public override void ExecuteTask()
        {
            bool readSomething = false;
            // All settings are assigned before the first call on the client, which is GetFileList,
            // so every call in this run uses the same configuration.
            viFtpSslClient ftpClient = new viFtpSslClient();
            ftpClient.Server = _server;
            ftpClient.Port = _port;
            ftpClient.Path = _dir;
            ftpClient.UserName = _username;
            ftpClient.Password = _password;
            ftpClient.PassiveMode = _passiveMode;
            ftpClient.KeepAlive = _keepAlive;
            ftpClient.BinaryMode = _binaryMode;
            ftpClient.UseSSL = _ssl;
            ftpClient.CertificateFile = _certificateFile;
            ftpClient.Timeout = _timeout;
            ftpClient.StandardFTP = _standardftp;
            // Fetched before contacting the server, and the same instance is used both to enqueue
            // and for the final Count check.
            viMessageQueue queue = viQueueUtils.GetQueue(this.Job, _queueName);
            try
            {
                // The message is created even when the list is empty. It is queued only if at
                // least one file was downloaded.
                viMultipartMessage mpm = new viMultipartMessage();
                // list files
                string[] files = ftpClient.GetFileList(_pattern);
                foreach (string remoteFile in files)
                {
                    // Each buffer is named with the remote file name as listed. For example, a
                    // list of a.txt and b.txt yields two parts in that order.
                    viByteBuffer data = new viByteBuffer(remoteFile);
                    // download file from ftp
                    ftpClient.Download(remoteFile, data);
                    mpm.Add(data);
                    // Set only after a download returns, so a list with entries still counts as
                    // read only once a file has arrived.
                    readSomething = true;
                }
                // check if message contains incoming file data
                if (readSomething) queue.Enqueue(mpm);
                // delete files if readOnly == false, once their message is queued, so a failed
                // download leaves them all on the server
                if (!_readOnly)
                    foreach (string remoteFile in files)
                        ftpClient.DeleteRemoteFile(remoteFile);
                // execute children tasks
                if (queue.Count > 0)
                {
                    // Runs when the queue holds any message, even if this run downloaded nothing,
                    // because earlier runs or other tasks may have queued data under the same
                    // name.
                    base.ExecuteTask();
                }
            }
            finally
            {
            }
        }
    }
}
