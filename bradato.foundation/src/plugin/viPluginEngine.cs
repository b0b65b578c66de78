/*
 * Loads plug-in assemblies from PluginDir and memoizes assemblies, types and created instances in
 * three tables, so repeated calls reuse the first result, including one shared object per type.
 */
using System;
using System.Collections;
using System.Reflection;

namespace bradato.foundation.plugin
{
	public class viPluginEngine
	{
    private string m_strPluginDir;

    private Hashtable m_assyTable = new Hashtable();
    private Hashtable m_typeTable = new Hashtable();
    private Hashtable m_objTable = new Hashtable();

    public viPluginEngine()
		{
		}
    
    public viPluginEngine(string strPluginDir)
    {
      m_strPluginDir = strPluginDir;
    }

    public string PluginDir
    {
      get
      {
        return m_strPluginDir;
      }

      set
      {
        m_strPluginDir = value;
      }
    }

    public Assembly LoadAssembly(string strAssembly)
    {
      if(m_assyTable.ContainsKey(strAssembly))
        return (Assembly) m_assyTable[strAssembly];

      // The file is PluginDir, a backslash, the given name and ".dll"; for name "Tools" and dir
      // "C:\p" that is C:\p\Tools.dll. A load that throws leaves nothing cached.
      Assembly assy = System.Reflection.Assembly.LoadFrom(m_strPluginDir + "\\" + strAssembly + ".dll");
      m_assyTable.Add(strAssembly, assy);

      return assy;
    }

    public System.Type LoadType(Assembly assy, string strType)
    {
      // Keyed by assembly and type name, so two assemblies with the same type name keep their own.
      string strKey = assy.FullName + ":" + strType;
      if(m_typeTable.ContainsKey(strKey))
        return (System.Type) m_typeTable[strKey];

      // A type that is not found comes back null, and that null is cached as well.
      System.Type tp = assy.GetType(strType);
      m_typeTable.Add(strKey, tp);

      return tp;
    }

    public object CreateInstance(Assembly assy, string fullName)
    {
      string strKey = assy.FullName + ":" + fullName;
      if(m_objTable.ContainsKey(strKey))
        return m_objTable[strKey];

      object obj = assy.CreateInstance(fullName);
      m_objTable.Add(strKey, obj);

      return obj;
    }
  }
}
