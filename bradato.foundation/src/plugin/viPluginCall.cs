/*
 * Names one plug-in method by assembly, type and method and runs it through a shared
 * viPluginEngine, which loads and caches the assembly, the type and a single instance of that
 * type. Execute checks each step, calls the method with an id, data and parameter string, and
 * wraps failures in viPluginRunException.
 */
using System;
using System.Reflection;

namespace bradato.foundation.plugin
{
  public class viPluginCall
  {
    private viPluginEngine m_plEngine;

    private string m_strAssembly;
    private string m_strType;
    private string m_strMethod;

    public viPluginCall(viPluginEngine plEngine, string strAssembly,
      string strType, string strMethod)
    {
      m_plEngine = plEngine;

      m_strAssembly = strAssembly;
      m_strType = strType;
      m_strMethod = strMethod;
    }

    /// <summary>
    /// Parses 'assembly:type:method', the form viPluginInfo lists; for "Tools:Ns.Conv:Run" the
    /// colons sit at 5 and 13, giving "Tools", "Ns.Conv" and "Run". With no colon every part stays
    /// null; with one, only the assembly is set.
    /// </summary>
    public viPluginCall(viPluginEngine plEngine, string strPluginName)
    {
      m_plEngine = plEngine;

      int nLen = strPluginName.Length;
      int nIndex1 = strPluginName.IndexOf(":", 0, nLen);
      int nIndex2 = strPluginName.IndexOf(":", nIndex1 + 1, nLen - (nIndex1+1));

      if(nIndex1 > -1)
        m_strAssembly = strPluginName.Substring(0, nIndex1);

      if(nIndex2 > -1)
      {
        m_strType = strPluginName.Substring(nIndex1+1, nIndex2 - nIndex1 - 1);
        m_strMethod = strPluginName.Substring(nIndex2 + 1);
      }
    }

    public string Execute(int nId, string strData, string strParams)
    {
      if(m_strAssembly == null || m_strAssembly.Length == 0)
        throw new viPluginRunException("Assembly name is not valid for item with Id="+nId.ToString());

      Assembly assy = m_plEngine.LoadAssembly(m_strAssembly);
      if(assy == null)
        throw new viPluginRunException("Assembly is null");

      System.Type tp = m_plEngine.LoadType(assy, m_strType);
      if(tp == null)
        throw new viPluginRunException("Type is null");

  		object obj = m_plEngine.CreateInstance(assy, tp.FullName);
      if(obj == null)
        throw new viPluginRunException("Instance is null");

      object[] args = new object[3];
			args[0] = nId;
			args[1] = strData;
			args[2] = strParams;
			
      // Only an overload taking (int, string, string) matches.
      MethodInfo mi = tp.GetMethod(m_strMethod, new Type[] { typeof(int), typeof(string), typeof(string) });
      if(mi == null)
        throw new viPluginRunException("Plug-in method "+m_strMethod+" not found");

			object obRet = null; 
      try
      {
        obRet = mi.Invoke(obj, args);
      }
      catch(Exception ex)
      {
        throw new viPluginRunException("Plug-in method call ["+m_strMethod+"] map object Id: ["+nId+"]", ex);
      }

      // A null return passes through as null; any non-string result is rejected.
      if(obRet == null || (obRet is string))
        return (string) obRet;

  		throw new viPluginRunException("Plug-in method return type must be a string");
    }
  }
}
