using System.Collections;

namespace bradato.iotasks
{
	/// <summary>
	/// In-memory queue of viIOMessage, kept as a job property and handed between tasks.
	/// </summary>
	internal class viMessageQueue : IEnumerable
	{
		private ArrayList _messages = new ArrayList();

		public int Count
		{
			get { return _messages.Count; }
		}

		public void Enqueue(viIOMessage message)
		{
			_messages.Add(message);
		}

		public void Clear()
		{
			_messages.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return _messages.GetEnumerator();
		}
	}
}
