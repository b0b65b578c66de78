using System;
using System.IO;
using System.Reflection;

namespace bradato.foundation.config
{
  public class viSequence
  {
    /// <summary>
    /// Initializes a new instance of the viSequence class.
    /// </summary>
    public viSequence()
    {
    }

    public bool UseAssemblyPath
    {
      get
      {
        return m_bUseAssemblyPath;
      }
      set
      {
        m_bUseAssemblyPath = value;
      }
    }
    private bool m_bUseAssemblyPath = true;

    public string SequenceFile
    {
      get
      {
        return m_strIniFile;
      }
      set
      {
        m_strIniFile = value;
      }
    }
    private string m_strIniFile = "sequences.txt";

    public string GetNextValue(string strSeq)
    {
      viIniFile ini = new viIniFile();

      string strPath = "";

      try
      {
        // get path
        if(m_bUseAssemblyPath)
          strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) +
                            Path.DirectorySeparatorChar;

        // load file with sequence
        ini.Read(strPath + m_strIniFile);
      }
      catch(FileNotFoundException)
      {
        // if no such file then create new sequence; a file that can't be read is not overwritten
      }

      // first sequence
      string strVal = "1";

      // process sequence
      if(ini.ContainsKey(strSeq))
      {
        // object already exist - increment value
        strVal = ini[strSeq] as string;

        // value increment
        int nVal = int.Parse(strVal);
        ++nVal;
        strVal = nVal.ToString();

        // save
        ini[strSeq] = strVal;
      }
      else
        // simple add to sequence
        ini.Add(strSeq, strVal);

      // save into ini file
      ini.Write(strPath + m_strIniFile);

      return strVal;
    }

    public string GetNextValue(string strSeq, int width)
    {
      string strVal = GetNextValue(strSeq);

      // Left-pads with zeros; width 4 turns "7" into "0007", longer values are kept whole.
      for(int i = strVal.Length; i < width; ++i)
        strVal = "0" + strVal;

      return strVal;
    }
  }
}
