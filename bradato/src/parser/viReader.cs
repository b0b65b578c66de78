/*
 * Loads a whole file, or takes a given StringBuilder, into an in-memory text buffer. Callers can
 * then strip chosen characters from it, read it back, and release the file handles with Close.
 */
using System;
using System.Text;
using System.IO;

namespace bradato.parser
{
	public class viReader
	{
		StringBuilder	m_buffer = null;
		StreamReader	m_srReadToEnd = null;
        FileStream      m_frReadToEnd = null;
		string			m_fileName = "";

		public viReader(string fileName,viEncoding encoding)
		{
			m_fileName = fileName;

            // European_8bit reads raw bytes so that each byte becomes one char; any other encoding
            // is decoded as ASCII.
            if (encoding == viEncoding.European_8bit)
                m_frReadToEnd = File.Open(fileName, FileMode.Open, FileAccess.Read);
			else
				m_srReadToEnd = new StreamReader(File.OpenRead(fileName),Encoding.ASCII);

			// The constructor reads the entire content at once, but the opened stream stays open
			// until Close.
			m_buffer = new StringBuilder(ReadToEnd(encoding));

		}

		public viReader(StringBuilder buffer)
		{
			m_buffer = buffer;
		}

		public string FileName{ get{ return m_fileName;}}

		public void Filter(string filter)
		{
			// Removes every occurrence of any character in filter. charCount counts the kept
			// characters since start, and a match flushes them and skips the match. For example,
			// "a,b" with "," appends "a" at index 1 and then "b" at the end, giving "ab".
			if (filter != null && filter.Length > 0)
			{
				string str   = m_buffer.ToString();
				int start    = 0;
				int charCount= 0;
				StringBuilder sb = new StringBuilder();

				for (int i=0; i<str.Length; i++)
				{
					for (int j=0; j<filter.Length; j++)
						if (filter[j] == str[i])
						{
							sb.Append(str.Substring(start,charCount));
							start = start+charCount+1;
							charCount = -1;
							break;
						}
					charCount ++;
				}
				sb.Append(str.Substring(start,charCount));
				m_buffer = sb;
			}
		}
		public string Buffer{ get{ return m_buffer.ToString();}}

        private string ReadToEnd(viEncoding encoding)
        {
            if (encoding == viEncoding.European_8bit)
            {
                int iBytesToRead = (int)m_frReadToEnd.Length;
                byte[] arBytes = new byte[iBytesToRead];
                m_frReadToEnd.Read( arBytes, 0, iBytesToRead );
                
                return Convert( arBytes );
            }
            else
                return m_srReadToEnd.ReadToEnd();
        }
        private string Convert(byte[] byteBuf)
        {
            int iStreamLen = byteBuf.Length;
            
            StringBuilder sbResult = new StringBuilder( iStreamLen + 10 );
            for ( int i = 0; i < iStreamLen; i++ )
            {
                // Each byte value from 0 to 255 becomes the char with the same code.
                sbResult.Append( (char)byteBuf[i] );
            }

            return sbResult.ToString();
        }

		public static string[] GetFiles(string dataPath)
		{
			// A backslash takes precedence over a slash. For example, "data\\*.edi" lists the
			// files matching "*.edi" in "data".
			int i = dataPath.LastIndexOf("\\");
			if (i == -1)
				i = dataPath.LastIndexOf("/");
			if (i == -1)
				throw new Exception("Directory must contain separators \\ or /");

			string path = dataPath.Substring(0,i);
			string filter = dataPath.Substring(i+1);

			return Directory.GetFiles(path,filter);
		}

		public virtual void Close()
		{
			m_buffer = null;
			
			if (m_frReadToEnd != null)
				m_frReadToEnd.Close();

			if (m_srReadToEnd != null)
				m_srReadToEnd.Close();
		
			m_frReadToEnd = null;
			m_srReadToEnd = null;
		}

    }
}
