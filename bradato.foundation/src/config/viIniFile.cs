using System;
using System.Collections;
using System.IO;
using System.Text;

namespace bradato.foundation.config
{
	/// <summary>Provides access to values stored in an INI file.</summary>
	public class viIniFile : Hashtable
	{
		/// <summary>Create a new instance of the IniFile class.</summary>
		public viIniFile()
		{
		}


		/// <summary>Create a new instance of the IniFile class.</summary>
		/// <param name="strFileName">The name of the INI file to read.</param>
		public viIniFile(string strFileName)
		{
			Read(strFileName);
		}


		/// <summary>Reads the specified file.</summary>
		public void Read(string strFileName)
		{
			// OpenOrCreate makes an empty file when none exists, so reading never fails on a
			// missing file.
			StreamReader sr = new StreamReader(new FileStream(strFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read ));

			try
			{
				// Always begin reading from the beginning of the file.
				sr.BaseStream.Seek(0, SeekOrigin.Begin);
				String s;

				while(true)
				{
					if((s = sr.ReadLine()) == null)
						break;

					// Split at the first '=', so the value may hold '=' signs; lines without '=' are
					// skipped.
					int nEqu = s.IndexOf('=');
					if( nEqu > -1)
					{
						string sKey = s.Substring(0, nEqu);
						string sVal = s.Substring(nEqu + 1);

						// add to Hashtable; a key read again keeps its last value
						this[sKey] = sVal;
					}
				}
			}
			finally
			{
				sr.Close();
			}
		} // ReadFile


		// write complete INI file
		public void Write(string strFileName)
		{
			// Rewrites the whole file; order of lines follows the hash table, not the original
			// file.
			FileStream fs = new FileStream( strFileName, FileMode.Create, FileAccess.Write, FileShare.None );
			// ASCII writing replaces any non-ASCII character in keys or values.
			StreamWriter sw = new StreamWriter( fs, Encoding.ASCII );

			foreach(DictionaryEntry de in this)
			{
				sw.WriteLine(de.Key + "=" + de.Value);
			}

			sw.Close();
		}

	} // class IniFile
}
