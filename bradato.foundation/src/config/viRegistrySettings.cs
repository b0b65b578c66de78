/*
 * Keeps named values under one key in the current user's registry, whose path is built once in the
 * constructor from a root and an application name. Each method opens that key anew and closes it
 * before returning. Only SetValue creates the key when it is missing; the read and delete methods
 * give false, null or nothing instead.
 */
using System;
using Microsoft.Win32;

namespace bradato.foundation.config
{
  public class viRegistrySettings
  {
    /// <summary>
    /// Values live under HKEY_CURRENT_USER\SOFTWARE\root\app.
    /// </summary>
    public viRegistrySettings(string strRegistryRoot,
                string strAppName)
    {
      m_strRegistryRoot = strRegistryRoot;
      m_strAppName = strAppName;
      m_strKeyName = String.Format("SOFTWARE\\{0}\\{1}",
          m_strRegistryRoot,
          m_strAppName);
    }
    
    public string RegistryRoot
    {
      get
      {
        return m_strRegistryRoot;
      }
    }

    public string RegistryAppName
    {
      get
      {
        return m_strAppName;
      }
    }

    public void SetValue(string strValueName, object val)
    {
      // The key path is created first and then reopened writable, because SetValue needs write
      // access.
      RegistryKey rk = Registry.CurrentUser;

      // if key not exist - create them
      rk.CreateSubKey(m_strKeyName).Close();

      // open sub key
      RegistryKey rkSub = rk.OpenSubKey(m_strKeyName, true);

      // set/create value
      rkSub.SetValue(strValueName, val);

      // close key
      rkSub.Close();
    }

    public bool ValueExists(string strValueName)
    {
      RegistryKey rk = Registry.CurrentUser;

      RegistryKey rkSub = rk.OpenSubKey(m_strKeyName, false);

      if(rkSub == null)
        return false;

      // A missing value reads as null, so a non-null result means the value exists.
      bool bres = rkSub.GetValue(strValueName) != null;
      rkSub.Close();

      return bres;
    }

    public void DeleteValue(string strValueName)
    {
      RegistryKey rk = Registry.CurrentUser;
      RegistryKey rkSub = rk.OpenSubKey(m_strKeyName, true);

      // A missing key means there is nothing to delete.
      if(rkSub == null)
        return;

      // Passing false means a missing value is ignored rather than throwing.
      rkSub.DeleteValue(strValueName, false);
      rkSub.Close();
    }

    /// <summary>
    /// A missing key and a missing value both return null, so callers cannot tell them apart.
    /// </summary>
    public object GetValue(string strValueName)
    {
      RegistryKey rk = Registry.CurrentUser;
      RegistryKey rkSub = rk.OpenSubKey(m_strKeyName, false);

      if(rkSub == null)
        return null;

      object obj = rkSub.GetValue(strValueName);
      
      rkSub.Close();
      return obj;
    }

    private string m_strRegistryRoot;
    private string m_strAppName;
    /// <summary>
    /// Protected, so derived classes can reach the composed key path.
    /// </summary>
    protected string m_strKeyName;
  }    
}
