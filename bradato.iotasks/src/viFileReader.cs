using System;
using System.IO;
using System.Text;

namespace bradato.iotasks
{
	/// <summary>
	/// Reads one whole file into a viByteBuffer named after the file.
	/// </summary>
	internal class viFileReader : IDisposable
	{
		private string _fileName;
		private FileStream _stream;
		private viEncoding _encoding;

		public viFileReader(string fileName, bool complete, viEncoding encoding)
		{
			_fileName = fileName;
			_encoding = encoding;
			if (complete)
			{
				// Waits until the file has not been written for 4 seconds, at most 29 times.
				for (int i = 1; i < 30; i++)
				{
					DateTime lastWrite = File.GetLastWriteTime(fileName);
					System.Threading.Thread.Sleep(4000);
					if (lastWrite == File.GetLastWriteTime(fileName)) break;
				}
			}
			_stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
		}

		public viByteBuffer Read()
		{
			byte[] bytes = new byte[_stream.Length];
			int read = 0, count;
			while (read < bytes.Length && (count = _stream.Read(bytes, read, bytes.Length - read)) > 0)
				read += count;
			// ASCII, the default, keeps the bytes as they are, so binary files pass unchanged; Unicode
			// and European_8bit files are read as text in that encoding.
			if (_encoding != viEncoding.ASCII)
				return new viByteBuffer(new StringBuilder(new StreamReader(new MemoryStream(bytes, 0, read), viFileWriter.GetEncoding(_encoding)).ReadToEnd()), _fileName);
			viByteBuffer buffer = new viByteBuffer(_fileName);
			buffer.Append(bytes, read);
			return buffer;
		}

		/// <summary>
		/// Files matching the pattern after the last separator ("\" or else "/") in the folder
		/// before it, e.g. "C:\data\*.txt".
		/// </summary>
		public static string[] GetFiles(string dataPath)
		{
			int index = dataPath.LastIndexOf("\\");
			if (index == -1) index = dataPath.LastIndexOf("/");
			if (index == -1) throw new Exception("Directory must contain separators \\ or /");
			return Directory.GetFiles(dataPath.Substring(0, index), dataPath.Substring(index + 1));
		}

		public void Dispose()
		{
			if (_stream != null) _stream.Close();
			_stream = null;
		}
	}
}
