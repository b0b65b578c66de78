using System;
using System.IO;
using System.Reflection;
using bradato.foundation.config;

namespace bradato.validation
{
	/// <summary>
	/// Retrieve sequence values from a file, by default in the assembly's directory
	/// </summary>
	public class viSequence
	{
		#region Public methods
		/// <summary>
		/// Constructor
		/// </summary>
		public viSequence()
		{
		}

		public bool UseAssemblyPath
		{
			get { return m_bUseAssemblyPath;}
			set { m_bUseAssemblyPath = value; }
		} 

		public string SequenceFile
		{
			get { return m_strIniFile; }
			set { m_strIniFile = value; }
		}

		/// <summary>
		/// Get next value
		/// </summary>
		public string GetNextValue(string strSeq)
		{
			viIniFile ini = new viIniFile();
			string strFile = "";
			try
			{
				// With UseAssemblyPath false, the file name is used as given, so a relative name
				// resolves against the current directory.
				if (m_bUseAssemblyPath) strFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + Path.DirectorySeparatorChar;
				// A missing file is made empty, so each sequence then starts at "1"; a file that
				// can't be read is not overwritten.
				ini.Read(strFile + m_strIniFile);
			}
			catch (FileNotFoundException)
			{
			}
			string value = "1";
			if (ini.ContainsKey(strSeq))
			{
				value = (string)ini[strSeq];
				// This throws if the stored value is not an integer.
				int iValue = Int32.Parse(value);
				iValue++;
				value = iValue.ToString();
				ini[strSeq] = value;
			}
			else
				ini.Add(strSeq, value);
			// The file is written on every call, and a write failure is not caught.
			ini.Write(strFile + m_strIniFile);
			return value;
		}

		/// <summary>
		/// Get next value, left padded with zeros to the given width
		/// </summary>
		public string GetNextValue(string strSeq, int width)
		{
			string value = GetNextValue(strSeq);
			// Padding only lengthens the value and never truncates. With width 9, 42 becomes
			// "000000042", while a 10-digit value stays as it is.
			for (int i = value.Length; i < width; i++)
			{
				value = "0" + value;
			}
			return value;
		}
		#endregion
	



		#region Variables
		private bool m_bUseAssemblyPath = true;
		private string m_strIniFile = "sequences.txt";
		#endregion
	}
}
