/*
 * Writes strings to a file, which is created or appended to according to the constructor flag and
 * held exclusively until Close. European_8bit text goes byte by byte straight to the FileStream.
 * Unicode and ASCII text goes through a StreamWriter that wraps the same stream.
 */
using System;
using System.IO;
using System.Text;

namespace bradato.foundation.io
{
	public class viFileWriter : viWriter
	{
		viEncoding _encoding;
		FileStream _fsWrite = null;
		StreamWriter _srWrite = null;
		
		public viFileWriter(string fileName,viEncoding encoding,bool append)
			: base()
		{
			_encoding = encoding;

			FileMode mode = append? FileMode.Append : FileMode.Create;
				
			_fsWrite = new FileStream(fileName,mode,FileAccess.Write,FileShare.None);
			
			if(encoding == viEncoding.Unicode) 
				_srWrite = new StreamWriter(_fsWrite,System.Text.Encoding.Unicode);
			else if(encoding == viEncoding.ASCII) 
				_srWrite = new StreamWriter(_fsWrite,System.Text.Encoding.ASCII);				

			base.Open();
		}
		
		public override void Write(string buffer)
		{
			if(_encoding == viEncoding.European_8bit) 
			{
				byte [] byteBuf = Convert(buffer);
				_fsWrite.Write(byteBuf,0,byteBuf.Length);
				_fsWrite.Flush();
			}
			else
			{
				
				_srWrite.Write(buffer);
				_srWrite.Flush();
			}
			
		}
		
		public override void Close()
		{
			if(_srWrite != null) _srWrite.Close();
			if(_fsWrite != null) _fsWrite.Close();
		
		}

		private byte [] Convert(string strBuffer)
		{
			int i = strBuffer.Length;
			byte [] byteBuf = new byte[i];
			for(int j= 0 ; j < i ; j++)
			{
				// The cast keeps only the low 8 bits, so chars above U+00FF do not survive.
				byteBuf[j] = (byte)strBuffer[j];
			}
			return byteBuf;
		}
	}
}
