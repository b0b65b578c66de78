using System;
using System.Collections;
using System.Windows.Forms;
using bradato.foundation.script;

namespace bradato.examples
{
	/// <summary>
	/// Opens the script dialog of bradato.foundation on two scripts and, after OK, runs each of
	/// them through viScriptEngine on the text given as argument.
	/// </summary>
	public class Scripts
	{
		[STAThread]
		public static int Main(string[] args)
		{
			string data = args.Length > 0 ? args[0] : "Hello, scripts";
			ArrayList scripts = new ArrayList();
			scripts.Add(Script("demo", "Text", "Upper", " return strData.ToUpper();\r\n"));
			scripts.Add(Script("demo", "Text", "Reverse", " char[] c = strData.ToCharArray();\r\n Array.Reverse(c);\r\n return new string(c);\r\n"));

			Application.EnableVisualStyles();
			if (new frmScripts(scripts).ShowDialog() != DialogResult.OK)
				return 1;

			viScriptEngine engine = new viScriptEngine(scripts);
			foreach (viScriptDef script in scripts)
				Console.WriteLine(script.Name + ": " + engine.Call(script.Name, 0, data, false));
			return 0;
		}

		/// <summary>A script in the shape the dialog gives new ones.</summary>
		static viScriptDef Script(string nameSpace, string clazz, string method, string body)
		{
			string preamble = "using System; using System.Collections; using System.IO; \r\n"
				+ "namespace " + nameSpace + "\r\n{\r\n  class " + clazz + "\r\n  {\r\n"
				+ "    public static object " + method + "(int Id, string strData)\r\n    {\r\n";
			return new viScriptDef(nameSpace + "." + clazz + "." + method, preamble, body, "    }\r\n  }\r\n}\r\n");
		}
	}
}
