using System.ComponentModel;
using System.Xml;

using bradato.xproc;
using bradato.xproc.attributes;

namespace bradato.iotasks.tasks
{
	/// <summary>
	/// Task to write messages to http server.
	/// </summary>
	[viTaskGroupAttribute("Http"), viTaskNameAttribute("writehttp")] 
	public class viWriteHttpTask : viTaskContainer
	{
		private string _queueName;
		private string _server;
		private string _method = "POST";
		/// <summary>
		/// The form-urlencoded default only fits if the buffer bytes are already in that format;
		/// set contenttype for raw EDI or XML.
		/// </summary>
		private string _contentType = "application/x-www-form-urlencoded";

		public viWriteHttpTask() 
		{
			_queueName = viQueueUtils.DefaultName;
		}

		/// <summary>
		/// Set Remote HTTP server.
		/// </summary>
		[viTaskAttribute("server", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("Remote server.")] 
		public string server
		{
			get { return _server; }
			set { _server = value; }
		}

		/// <summary>
		/// Set HTTP request method.
		/// </summary>
		[viTaskAttribute("method", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("HTTP request method.")] 
		public string method
		{
			get { return _method; }
			set { _method = value; }
		}

		/// <summary>
		/// Set request content type.
		/// </summary>
		[viTaskAttribute("contenttype", Required = true), Category("Task"), viStringValidator(AllowEmpty = false), Description("HTTP request content type.")]
		public string contenttype
		{
			get { return _contentType; }
			set { _contentType = value; }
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
        /// <param name="taskNode">Reference to XmlNode.</param>
		public override void InitializeTask(XmlNode taskNode)
		{
			base.InitializeTask (taskNode);
		}

        /// <summary>
        /// Execute task.
        /// </summary>
		public override void ExecuteTask ()
		{
			// Unlike the other writers, this task never runs child tasks.
			viMessageQueue queue = viQueueUtils.GetQueue(Job, _queueName);
			
			foreach (viIOMessage message in queue)
			{
				foreach (viBuffer buffer in message)
				{
					byte[] data = buffer.ToBytes();
					// Each buffer is sent as a separate request to the same server address.
					System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(_server);
					request.Method=_method;
					request.ContentType = _contentType;
					// The length is set before the stream is opened, since it must match the bytes
					// written below.
					request.ContentLength = data.Length;
					// Only the request body is written; the response is closed unread, which frees
					// the connection for the next buffer.
					using (System.IO.Stream stream = request.GetRequestStream())
						stream.Write(data, 0, data.Length);
					request.GetResponse().Close();
				}
			}
		}
	}
}
