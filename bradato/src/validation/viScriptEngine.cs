using System;
using System.Collections;

namespace bradato.validation
{
	/// <summary>
	/// Basic script engine
	/// </summary>
	public class viScriptEngine
	{
		#region Public methods
		/// <summary>
		/// Constructor
		/// </summary>
		public viScriptEngine()
		{
		}

		/// <summary>
		/// Compile and register a script method, once per full method name
		/// </summary>
		public bool Load(string fullMethodName, string source)
		{
			// The first successful load wins. Loading the same name again with new source returns
			// true and keeps the old compiled code.
			if (m_tabEngine.ContainsKey(fullMethodName)) return true;
			viScriptMethod script = new viScriptMethod();
			// A failed parse or compile is not cached, so a later Load tries again.
			if (script.ParseMethod(fullMethodName) && script.Compile(source))
			{
				m_tabEngine.Add(fullMethodName, script);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Call a loaded script method
		/// </summary>
		public object Call(string fullMethodName, string inputData, bool suppressErrors, Hashtable tabGlobal)
		{
			// Load must have succeeded for this name first.
			if (m_tabEngine.ContainsKey(fullMethodName))
			{
				viScriptMethod script = (viScriptMethod)m_tabEngine[fullMethodName];
				return script.Call(inputData, tabGlobal, suppressErrors);
			}
			else
				throw new Exception("Script is not loaded");
		}
		#endregion

		#region Private variables
		private Hashtable m_tabEngine = new Hashtable();
		#endregion
	}
}
