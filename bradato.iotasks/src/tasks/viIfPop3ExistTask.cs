/*
 * Runs its child tasks once when a POP3 mailbox reports that mail exists. The mailbox is reached
 * at server and port with the given username and password. ExecuteTask connects first, asks
 * Exists, runs the children inside the open session when the answer is true, and then disconnects.
 * The connection therefore stays open for as long as the child tasks take.
 */
using System.ComponentModel;
using System.Xml;
using bradato.iotasks;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks {
    [viTaskGroup("Email")]
    [viTaskName("ifpop3exist")]
    public class viIfPop3ExistTask : viTaskContainer {
        #region Variables

        private string _server;
        /// <summary>
        /// Defaults to 110, the standard unencrypted POP3 port.
        /// </summary>
        private int _port = 110;

        private string _username;
        private string _password;

        #endregion

        #region Constructors

        public viIfPop3ExistTask() {
        }

        #endregion

        #region Task Attributes

        /// <summary>
        /// Remote POP3 server name.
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
        /// Remote POP3 server port.
        /// </summary>
        [viTaskAttribute("port"),
        Description("Remote server port."),
        Category("Task")]
        public int port {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Username for opening connection.
        /// </summary>
        [viTaskAttribute("username", Required = true),
        Description("User name to open connection."),
        Category("Task")]
        public string username {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// Password for opening connection.
        /// </summary>
        [viTaskAttribute("password", Required = true),
        Description("Password to open connection."),
        Category("Task")]
        public string password {
            get { return _password; }
            set { _password = value; }
        }

        #endregion

        #region ITask Members

        public override void InitializeTask(XmlNode taskNode) {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask() {
            viPop3Client pop3 = new viPop3Client();
            // Connect sits before the try block. If connecting throws, the exception leaves the
            // task without a Disconnect call and no child runs.
            pop3.Connect(_server, _username, _password, _port);
            try {
                // The children run a single time, not once per message, and only while the session
                // opened above is still live.
                if (pop3.Exists()) {
                    base.ExecuteTask();
                }
            }
            finally {
                // Disconnect runs also when Exists or a child task throws.
                pop3.Disconnect();
            }
        }

        #endregion
    }
}
