/*
 * A growable byte array that records where its data came from. Bytes are appended into a backing
 * array that is larger than the valid data; _length marks where the valid data ends, and ToBytes
 * and ToString read only up to it.
 */
using System;
using System.Text;

namespace bradato.iotasks
{
	/// <summary>
	/// Growing byte buffer with the name of its source. Text goes in and out as UTF-8.
	/// </summary>
	internal class viByteBuffer : viBuffer
	{
		private byte[] _bytes = new byte[0];
		private int _length = 0;
		private string _sourceName;

		public viByteBuffer(string sourceName)
		{
			_sourceName = sourceName;
		}

		public viByteBuffer(StringBuilder text, string sourceName)
			: this(Encoding.UTF8.GetBytes(text.ToString()), sourceName)
		{
		}

		public viByteBuffer(byte[] bytes, string sourceName)
			: this(sourceName)
		{
			Append(bytes, bytes.Length);
		}

		public int Length
		{
			get { return _length; }
		}

		public string SourceName
		{
			get { return _sourceName; }
		}

		public void Append(byte[] bytes, int count)
		{
			// Capacity at least doubles to keep repeated appends cheap. With capacity 4 and length
			// 3, appending 2 bytes resizes to Max(5, 8) = 8. From the empty start the capacity is
			// exactly the first count, because 0 * 2 is 0.
			if (_length + count > _bytes.Length)
				Array.Resize(ref _bytes, Math.Max(_length + count, _bytes.Length * 2));
			// Copies from index 0 of the given array, so count must not exceed bytes.Length or
			// Array.Copy throws.
			Array.Copy(bytes, 0, _bytes, _length, count);
			_length += count;
		}

		public byte[] ToBytes()
		{
			// Returns a new array trimmed to _length, so later appends don't change the result and
			// the caller never sees the unused capacity.
			byte[] bytes = new byte[_length];
			Array.Copy(_bytes, bytes, _length);
			return bytes;
		}

		public override string ToString()
		{
			return Encoding.UTF8.GetString(_bytes, 0, _length);
		}
	}
}
