using System.Collections;

namespace bradato.iotasks
{
	/// <summary>
	/// A message in a viMessageQueue: an ordered list of viBuffer.
	/// </summary>
	internal abstract class viIOMessage : IEnumerable
	{
		protected ArrayList _buffers = new ArrayList();

		public int Count
		{
			get { return _buffers.Count; }
		}

		public viBuffer this[int index]
		{
			get { return (viBuffer)_buffers[index]; }
		}

		public void RemoveAt(int index)
		{
			_buffers.RemoveAt(index);
		}

		public IEnumerator GetEnumerator()
		{
			return _buffers.GetEnumerator();
		}
	}
}
