/*
 * Reads a whole file as one string, and can first wait until the file stops changing. The
 * constructor opens a read stream. Read takes every byte through ReadToEnd and decodes it by the
 * chosen encoding, and Close releases the stream. GetFiles is a separate helper that lists the
 * files matching a path ending in a wildcard file name.
 */
using System;
using System.IO;
using System.Text;

namespace bradato.foundation.io
{
	public class viFileReader : viReader
	{
		viEncoding _encoding;
		
		FileStream _frReadToEnd = null;

		public viFileReader(string fileName,viEncoding encoding,bool complete)
			: base()
		{
			_encoding = encoding;

			if (complete)
			{
				DateTime dt1;
				DateTime dt2;
				// The loop makes at most 29 checks, about 116 seconds in all; if the file is still
				// changing after that, it is opened anyway.
				for(int i=1;i<30;i++)
				{
					dt1 = System.IO.File.GetLastWriteTime(fileName);
					// Waits until the file has not been written for 4 seconds
				    System.Threading.Thread.Sleep(4000);
				    dt2 = System.IO.File.GetLastWriteTime(fileName);
				    if (dt1 == dt2) break;
				}
			}

			_frReadToEnd = System.IO.File.Open(fileName,FileMode.Open,FileAccess.Read);
			base.Open();
		}
		

		public override string Read()
		{
			string strRet;	 
			byte [] byteBuf = this.ReadToEnd();

			if(_encoding == viEncoding.European_8bit)
				strRet = Convert(byteBuf);
			else if(_encoding == viEncoding.Unicode)
				strRet = System.Text.Encoding.Unicode.GetString(byteBuf);
			else
				strRet = System.Text.Encoding.ASCII.GetString(byteBuf);
			return strRet;
		}
		
		/// <summary>
		/// Maps each byte to the char with the same code, so byte 0xE9 becomes U+00E9.
		/// </summary>
		private string Convert(byte [] byteBuf)
		{
			int i = byteBuf.Length;
			StringBuilder strRet = new StringBuilder(i + 10);

			for(int j= 0 ; j < i ; j++)
			{
				strRet.Append((char)byteBuf[j]);
			}
	
			return strRet.ToString();
		}

		byte [] ReadToEnd()
		{	
			int len = (int)_frReadToEnd.Length;
			byte [] buf = new byte[len];
			_frReadToEnd.Read(buf,0,len);
			return buf;
		}

		public static string [] GetFiles(string dataPath)
		{
			// Splits at the last separator, so C:\data\*.csv gives the directory C:\data and the
			// pattern *.csv.
			int nIndx = dataPath.LastIndexOf("\\");
			if(nIndx == -1) nIndx = dataPath.LastIndexOf("/");
			if(nIndx == -1) throw new Exception("Directory must contain separators \\ or /");

			string dir = dataPath.Substring(0,nIndx);
			string searchPattern = dataPath.Substring(nIndx + 1);
			return Directory.GetFiles(dir, searchPattern);
		}

		public override void Close()
		{
			if(_frReadToEnd !=null) _frReadToEnd.Close();
			// Setting the field to null makes a second Close do nothing.
			_frReadToEnd = null;
		}
	}
}
