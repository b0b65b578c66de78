using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;

namespace bradato.foundation.config
{
  public class viConfigHandler
  {
    public viConfigHandler()
    {
    }

    /// <summary>
    /// Resolved once against the working directory of the first use, so a later change of the
    /// working directory (a file dialog) does not move it.
    /// </summary>
    private static string _configurationPath = Path.GetFullPath("App.Config");

    /// <summary>
    /// Allows the user to set the path to the .config file.
    /// By default it is set to ./App.Config.
    /// </summary>
    public static string ConfigurationPath
    {
      get
      {
        return _configurationPath;
      }

      set
      {
        _configurationPath = value;	
      }
    }

    /// <summary>
    /// Takes in a String key value jkey and a String value val and writes it to the configuration file.
    /// </summary>
    public static void WriteString(String key, String val)
    {
      XmlDocument xml = new XmlDocument();
      xml.XmlResolver = null;
      String configPath = _configurationPath;

      try
      {
        //See if the file by the name of configPath exists, if it doesn't create it from scratch.
        if (! File.Exists(configPath))
        {
          using (StreamWriter writer = new StreamWriter(configPath))
          {
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            writer.WriteLine("<configuration>");
            writer.WriteLine("  <appSettings>");
            writer.WriteLine("  </appSettings>");
            writer.WriteLine("</configuration>");

            writer.Close();
          }
        }
        //Load the configuration file
        xml.Load(configPath);
        //Update the value of the key with the new one.
        XmlNode e = xml.SelectSingleNode("/configuration/appSettings/add[@key = '" + key + "']");

        // An existing entry lacking a value attribute throws here and shows the error box.
        if (e != null)
          e.Attributes["value"].Value = val;
        else
        {
          //if the Node (i.e. the Key in the section) does not already exist add it into the appSettings.
          XmlNode appSettings = xml.SelectSingleNode("/configuration/appSettings");
          XmlNode newNODE = xml.CreateElement("add");
          XmlAttribute keyValue = xml.CreateAttribute("key");
          keyValue.Value = key;
          XmlAttribute valVal = xml.CreateAttribute("value");
          valVal.Value = val;

          newNODE.Attributes.Append(keyValue);
          newNODE.Attributes.Append(valVal);
          appSettings.AppendChild(newNODE);
        }

        // this removes the 8 leading patharackters of a file URL that are erroneously included.
        if (configPath.StartsWith("file:///"))
          configPath = configPath.Remove(0, 8);

        //Save the file.
        xml.Save(configPath);

        xml = null;
      }
      catch (System.Exception)
      {
        // Failures are reported by a message box only; the caller gets no error back.
        MessageBox.Show("Unable to save changes");

        xml = null;
      }
    }

    /// <summary>
    /// Takes in a String key value jkey and an Integer value val and writes it to the configuration file.
    /// </summary>
    public static void WriteInt(String key, Int32 val)
    {
      WriteString(key, val.ToString());
    }

    /// <summary>
    /// Takes in a String key value jkey and a Boolean value val and writes it to the configuration file.
    /// </summary>
    public static void WriteBool(String key, bool val)
    {
      WriteString(key, val.ToString());
    }

    /// <summary>
    /// Takes in a String key value and returns the value associated with that key in the appSettings section
    /// of the configuration file as a String.
    /// </summary>
    public static String ReadString(String key, String defaultValue)
    {
      XmlDocument xml = new XmlDocument();
      xml.XmlResolver = null;
      String configPath = _configurationPath;

      // A missing file gives the default without showing any message.
      if (! File.Exists(_configurationPath))
      {
        return defaultValue;
      }

      try
      {
        xml.Load(configPath);

        XmlNode node = xml.SelectSingleNode("/configuration/appSettings/add[@key = '" + key + "']");

        if (node != null)
          return node.Attributes["value"].Value;

        xml = null;
      }
      catch (System.Exception)
      {
        MessageBox.Show("Unable to load changes");

        xml = null;
      }
      return defaultValue;
    }

    /// <summary>
    /// Takes in a String key value and returns the value associated with that key in the appSettings section
    /// of the configuration file as an Integer.
    /// </summary>
    public static Int32 ReadInt(String key, Int32 defaultValue)
    {
      // A stored value that is not a number throws here, since ReadString returns it unchanged.
      return Int32.Parse(ReadString(key, defaultValue.ToString()));
    }

    /// <summary>
    /// Takes in a String key value and returns the value associated with that key in the appSettings section
    /// of the configuration file as an Booleanc.
    /// </summary>
    public static bool ReadBool(String key, bool defaultValue)
    {
      // Expects "True" or "False" as written by WriteBool; other text throws.
      return bool.Parse(ReadString(key, defaultValue.ToString()));
    }
  }
}
