using System;
using System.IO;

namespace bradato.iotasks
{
	/// <summary>
	/// Writes the bytes of buffers to one file, appended or replacing it.
	/// </summary>
	internal class viFileWriter : IDisposable
	{
		private FileStream _stream;

		public viFileWriter(string fileName, bool append)
		{
			_stream = new FileStream(fileName, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None);
		}

		public void Write(viBuffer buffer)
		{
			byte[] bytes = buffer.ToBytes();
			_stream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose()
		{
			if (_stream != null) _stream.Close();
			_stream = null;
		}
	}
}
