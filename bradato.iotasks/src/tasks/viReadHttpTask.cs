/*
 * Fetches one resource from the URL in server, stores the whole response as a single-part message
 * on the job's named queue, and then runs the container's child tasks. The part is named after the
 * local path of the response URI. Binary mode, the default, copies raw bytes in 1024-byte chunks.
 * Text mode reads lines and rebuilds the text with CRLF endings. Each branch closes the response
 * in a finally. Unlike the file, FTP and MSMQ readers, the children run after every successful
 * fetch, with no check of the queue count.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.ComponentModel;
using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
    [viTaskName("readhttp")]
    [viTaskGroupAttribute("Http")]
    public class viReadHttpTask : viTaskContainer
    {
        private string _queueName;
        private string _server;
        private bool _binaryMode = true;

        public viReadHttpTask()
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
        [System.ComponentModel.Description("Use binary transfer mode.")]
        [System.ComponentModel.Category("Task")]
        [viTaskAttribute("binary")]
        public bool binary
        {
            get { return _binaryMode; }
            set { _binaryMode = value; }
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
            viMessageQueue queue = viQueueUtils.GetQueue(this.Job, _queueName);
            // WebRequest.Create picks the request type from the URI scheme. The cast on the next
            // line therefore requires an http or https URL and throws InvalidCastException for
            // schemes such as file or ftp.
            System.Net.WebRequest webrequest = System.Net.WebRequest.Create(_server);
            // GetResponse throws WebException for error status codes such as 404, so only
            // successful responses reach the reading code.
            System.Net.HttpWebResponse webresponse = (System.Net.HttpWebResponse)webrequest.GetResponse();
            if (webresponse != null)
            {
                Uri url = webresponse.ResponseUri;
                if (!_binaryMode)
                {
                    // Text mode reads line by line and ends each line with CRLF, e.g. "a\nb" is
                    // stored as "a\r\nb\r\n".
                    System.IO.StreamReader objreader = new StreamReader(webresponse.GetResponseStream());
                    string sLine = "";
                    string sText = "";
                    int i = 0;
                    try
                    {
                        while (sLine != null)
                        {
                            i++;
                            sLine = objreader.ReadLine();
                            // Every line, including the last, gets CRLF appended, so an empty
                            // response yields an empty string and a one-line response ends in
                            // CRLF.
                            if (sLine != null) sText += sLine + "\r\n";
                        }
                    }
                    finally
                    {
                        webresponse.Close();
                    }
                    queue.Enqueue(new viMultipartMessage(new viByteBuffer(new StringBuilder(sText), url.LocalPath)));
                    base.ExecuteTask();
                }
                else
                {
                    BufferedStream inStream = new BufferedStream(webresponse.GetResponseStream());
                    byte[] buffer = new byte[1024];
                    int bytesRead = 0, currPos = 0;
                    viByteBuffer dataBuffer = new viByteBuffer(url.LocalPath);
                    try
                    {
                        // Each Read asks for up to 1024 bytes at the start of the buffer, and only
                        // the count actually returned is appended, so a short final read of, say,
                        // 300 bytes adds just those 300.
                        while ((bytesRead = inStream.Read(buffer, currPos, 1024)) > 0)
                        {
                            dataBuffer.Append(buffer, bytesRead);
                        }
                    }
                    finally
                    {
                        webresponse.Close();
                    }
                    // The message always has exactly one part holding the full response body.
                    queue.Enqueue(new viMultipartMessage(dataBuffer));
                    base.ExecuteTask();
                }
            }
        }
    }
}
