using System;
using System.Collections;
using System.IO;

namespace bradato.foundation.plugin
{
  /// <summary>
  /// Lists add-in entry points as "assembly:type:method" strings, the same form the string
  /// constructor of viPluginCall splits apart.
  /// </summary>
  public class viPluginInfo
  {
    private ArrayList m_arrPlugin = new ArrayList();

    public viPluginInfo()
    {
    }

    public ArrayList SearchDir(string strPluginDir)
    {
      // The same list is cleared and returned on every call, so a caller holding an earlier result
      // sees it change.
      m_arrPlugin.Clear();

      // сканируем plugin parts на dll
      string[] asslist = Directory.GetFiles(strPluginDir, "*.dll");

      // для всех dll
      foreach(string strAsmb in asslist)
      {
        // получаем имя файла
        int j = strAsmb.LastIndexOf(Path.DirectorySeparatorChar);
        // Drops the folder and the 4-character ".dll" suffix, e.g. "C:\p\Tools.dll" gives "Tools".
        string strAssyName = strAsmb.Substring(j+1, strAsmb.Length - j - 5);

        // подгружаем возможные сборки
        System.Reflection.Assembly assy;
        try
        {
          assy = System.Reflection.Assembly.LoadFrom(strAsmb);
        }
        catch(BadImageFormatException)
        {
          // not a .NET assembly (a native dll): nothing to list
          continue;
        }

        // сканируем сборки в порисках типов плугинов
        foreach(System.Reflection.Module modl in assy.GetLoadedModules())
        {
          Type[] atp;
          try
          {
            atp = modl.GetTypes();
          }
          catch(Exception)
          {
            // a type that can't load (a missing reference) leaves out this module, not the scan
            continue;
          }

          // для всех типов
          foreach(System.Type tp in atp)
          {
            System.Reflection.MemberInfo[] memberInfos = tp.GetMembers();
            foreach(System.Reflection.MemberInfo memberInfo in memberInfos)
            {
              if(memberInfo.MemberType == System.Reflection.MemberTypes.Method)
              {
                System.Reflection.MethodInfo methodInfo = (System.Reflection.MethodInfo) memberInfo;

                // Any method with exactly three parameters counts, whatever their types, including
                // static and inherited public ones.
                if(methodInfo.GetParameters().Length == 3)
                  m_arrPlugin.Add(strAssyName + ":" + tp.FullName + ":" + methodInfo.Name);
              }
            }
          }
        }
      }

      return m_arrPlugin;
    }
  }
}
