// Stand-in for System.Messaging (MSMQ), which can't be had here: only the members that the
// readmsmq and writemsmq tasks call. Each queue is a folder of message files, so that one
// process's writemsmq is another's readmsmq.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace System.Messaging
{
	/// <summary>
	/// A queue kept as files in bradato-msmq/NAME under the temp folder (NAME: the path, e.g.
	/// .\myQueue, with every char that is not a letter, digit, '-' or '_' made '_').
	/// </summary>
	public class MessageQueue : IDisposable
	{
		private static int _sent = 0;
		private string _dir;

		/// <summary>
		/// Nothing to release: each call opens and closes its own files.
		/// </summary>
		public void Dispose()
		{
		}

		public MessageQueue(string path)
		{
			StringBuilder name = new StringBuilder();
			foreach (char c in path)
				name.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
			_dir = Path.Combine(Path.Combine(Path.GetTempPath(), "bradato-msmq"), name.ToString());
			Directory.CreateDirectory(_dir);
		}

		/// <summary>
		/// Stores the text form of obj as the newest message.
		/// </summary>
		public void Send(object obj)
		{
			string name = DateTime.UtcNow.Ticks.ToString("D20") + "-" + Interlocked.Increment(ref _sent).ToString("D10") + "-" + Guid.NewGuid().ToString("N");
			string temp = Path.Combine(_dir, name + ".tmp");
			File.WriteAllText(temp, obj.ToString(), Encoding.UTF8);
			File.Move(temp, Path.Combine(_dir, name + ".msg"));
		}

		/// <summary>
		/// Takes the oldest message, waiting up to timeout for one to arrive; past it throws
		/// MessageQueueException with IOTimeout.
		/// </summary>
		public Message Receive(TimeSpan timeout)
		{
			DateTime until = DateTime.UtcNow + timeout;
			while (true)
			{
				string[] files = Directory.GetFiles(_dir, "*.msg");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					string taken = file + ".taken";
					try
					{
						// a receiver owns the message once it has renamed the file
						File.Move(file, taken);
					}
					catch (IOException)
					{
						continue;
					}
					string body = File.ReadAllText(taken, Encoding.UTF8);
					File.Delete(taken);
					return new Message(body);
				}
				if (DateTime.UtcNow >= until)
					throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
				Thread.Sleep(100);
			}
		}
	}

	public class Message
	{
		private object _body;

		internal Message(object body)
		{
			_body = body;
		}

		public object Body
		{
			get { return _body; }
		}
	}

	public enum MessageQueueErrorCode
	{
		IOTimeout
	}

	public class MessageQueueException : Exception
	{
		private MessageQueueErrorCode _code;

		internal MessageQueueException(MessageQueueErrorCode code)
			: base("Timeout for the requested operation has expired.")
		{
			_code = code;
		}

		public MessageQueueErrorCode MessageQueueErrorCode
		{
			get { return _code; }
		}
	}
}
