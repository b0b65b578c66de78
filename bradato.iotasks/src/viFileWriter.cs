using System;
using System.IO;
using System.Text;

namespace bradato.iotasks
{
	/// <summary>
	/// Writes the bytes of buffers to one file, appended or replacing it.
	/// </summary>
	internal class viFileWriter : IDisposable
	{
		private FileStream _stream;
		private viEncoding _encoding;

		public viFileWriter(string fileName, viEncoding encoding, bool append)
		{
			_encoding = encoding;
			_stream = new FileStream(fileName, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None);
		}

		/// <summary>
		/// ASCII, the default, writes the bytes as they are, so binary data passes unchanged; Unicode
		/// and European_8bit write the buffer's text in that encoding (Unicode with its byte order
		/// mark at the start of the file).
		/// </summary>
		public void Write(viBuffer buffer)
		{
			if (_encoding != viEncoding.ASCII)
			{
				StreamWriter writer = new StreamWriter(_stream, GetEncoding(_encoding));
				writer.Write(buffer.ToString());
				writer.Flush();
				return;
			}
			byte[] bytes = buffer.ToBytes();
			_stream.Write(bytes, 0, bytes.Length);
		}

		public static Encoding GetEncoding(viEncoding encoding)
		{
			return encoding == viEncoding.Unicode ? Encoding.Unicode : Encoding.GetEncoding(28591);
		}

		public void Dispose()
		{
			if (_stream != null) _stream.Close();
			_stream = null;
		}
	}
}
