/*
 * Reads every email listed in a POP3 mailbox and turns each email that passes the filter into its
 * own multipart message on the job's named queue. It can then delete the email from the server,
 * and it runs the container's child tasks if any content was taken. The list is taken once. Each
 * entry is then retrieved in full and filtered by subject before its parts are collected. For a
 * multipart email, body components are kept unless attachmentsonly is set, and every other
 * component is kept as an attachment, binary or text. A single-part email contributes its body
 * named by its subject, or nothing when attachmentsonly is set. Once connected, the client is
 * disconnected in a finally, even when retrieval or deletion throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;
using System.Collections;

namespace bradato.iotasks.tasks
{
    [viTaskName("readpop3")]
    [viTaskGroupAttribute("Email")]
    public class viReadPop3Task : viTaskContainer
    {
        private string _queueName;
        private string _server;
        /// <summary>
        /// 110 is the standard POP3 port, used when no port is given.
        /// </summary>
        private int _port = 110;
        private string _username;
        private string _password;
        /// <summary>
        /// Empty by default, which turns the subject filter off.
        /// </summary>
        private string _subjectContains = "";
        private bool _attachmentsOnly = false;
        /// <summary>
        /// True by default, so emails stay on the server unless readonlymode is set to false.
        /// </summary>
        private bool _readOnly = true;

        public viReadPop3Task()
        {
            _queueName = viQueueUtils.DefaultName;
        }

        [viStringValidatorAttribute(AllowEmpty = false)]
        [System.ComponentModel.Description("POP3 email server.")]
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
        [System.ComponentModel.Description("Use only attachments as incoming data.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("attachmentsonly")]
        public bool attachmentsonly
        {
            get { return _attachmentsOnly; }
            set { _attachmentsOnly = value; }
        }
        [System.ComponentModel.Description("Read email but keep copies on server and do not remove it after read.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("readonlymode")]
        public bool readonlymode
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }
        [System.ComponentModel.Description("Read and add message to queue only if email subject contains this text.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("subjectcontains")]
        public string subjectcontains
        {
            get { return _subjectContains; }
            set { _subjectContains = value; }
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

        public override void InitializeTask(XmlNode taskNode)
        {
            base.InitializeTask(taskNode);
        }

        public override void ExecuteTask()
        {
            bool readSomething = false;
            viMessageQueue queue = viQueueUtils.GetQueue(this.Job, _queueName);
            
            viPop3Client pop3Client = new viPop3Client();
            // Connect is outside the try, so a failed connection throws before Disconnect is
            // reached.
            pop3Client.Connect(_server, _username, _password, _port);
            try
            {
                // Each listed entry is both retrieved and, when deleting, passed to Delete, so
                // both calls refer to the same listed email.
                ArrayList inMessages = pop3Client.List();
                foreach(viPop3Message inMessage in inMessages)
                {
                    viPop3Message message = pop3Client.Retrieve(inMessage);
                    // An email is skipped only when a filter is set and its subject lacks the
                    // text, as a case-sensitive match; an email with no subject is skipped too.
                    if (_subjectContains != null && _subjectContains.Length > 0 && (message.Subject == null || message.Subject.IndexOf(_subjectContains) == -1)) continue;
                    // A new message for each email, so every email becomes a separate queue entry
                    // rather than one shared message.
                    viMultipartMessage mpm = new viMultipartMessage();
                    if (message.IsMultipart)
                    {
                        foreach (viPop3Component component in message)
                        {
                            // Body components are stored as text from Data under their SourceName;
                            // with attachmentsonly set, they are dropped.
                            if (component.IsBody && !_attachmentsOnly)
                            {
                                readSomething = true;
                                mpm.Add(new viByteBuffer(new StringBuilder(component.Data), component.SourceName));
                            }
                            // this is attachment, lets process it
                            if (!component.IsBody)
                            {
                                readSomething = true;
                                // Binary attachments keep their raw bytes through BinaryData; text
                                // attachments are wrapped from Data. Both are named by the
                                // component's SourceName.
                                if (component.IsBinary) mpm.Add(new viByteBuffer(component.BinaryData, component.SourceName));
                                else mpm.Add(new viByteBuffer(new StringBuilder(component.Data), component.SourceName));
                            }
                        }
                    }
                    else
                    {
                        if (!_attachmentsOnly)
                        {
                            readSomething = true;
                            // The part is named after the subject, which can be null here only
                            // when no subject filter is set, because the filter skips emails that
                            // have no subject.
                            mpm.Add(new viByteBuffer(new StringBuilder(message.Body), message.Subject));
                        }
                    }
                    // An email that yields no parts, such as a single-part email with
                    // attachmentsonly set, is not queued but is still deleted below when
                    // readonlymode is false. Emails the filter skips are neither queued nor
                    // deleted.
                    if(mpm.Count > 0) queue.Enqueue(mpm);
                    if (!_readOnly)
                    {
                        pop3Client.Delete(inMessage);
                    }
                }
            }
            finally
            {
                pop3Client.Disconnect();
            }
            // check if pop3 read something
            if (readSomething)
            {
                // Unlike the file, FTP and MSMQ readers, children run only when this run took
                // content, regardless of what the queue already held.
                base.ExecuteTask();
            }
        }
    }
}
