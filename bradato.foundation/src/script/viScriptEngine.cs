/*
 * Compiles script source in memory and calls one static method of it through reflection.
 * viScriptEngine finds source by full method name in a list of viScriptDef and compiles on first
 * Call. It caches the compiled viScriptMethod under that name, so later calls skip compilation.
 * viScriptMethod splits a name of the form namespace.class.method, compiles the source, creates
 * the class and looks up the method, keeping the result for Call.
 */
using System;
using System.Text;
using System.Collections;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;

namespace bradato.foundation.script
{
	/// <summary>
	/// Compiles scripts on demand and caches them by full method name.
	/// </summary>
	public class viScriptEngine
	{
		/// <summary>
		/// Maps a full method name to its compiled viScriptMethod.
		/// </summary>
		Hashtable m_tabEngine= new Hashtable();
		ArrayList m_arrScripts=null;
		public viScriptEngine(ArrayList arrScripts)
		{
			m_arrScripts = arrScripts;
		}

		public viScriptDef FindScript(string fullMethodName)
		{
			foreach(viScriptDef script in m_arrScripts)
			{
				if(script.Name==fullMethodName)
					return script;
			}
			return null;
		}

		public bool Load(string fullMethodName, string source)
		{
			// An already cached name returns true without compiling, so different source passed
			// later is not used.
			if(m_tabEngine.ContainsKey(fullMethodName)) return true;
			viScriptMethod method = new viScriptMethod();
			// Compile is reached only if the name splits into namespace, class and method.
			if(method.ParseMethod(fullMethodName)&&method.Compile(source))
			{
				m_tabEngine.Add(fullMethodName, method);
				return true;
			}
			return false;
		}

		public object Call(string fullMethodName, int id, string inputData, bool suppressErrors)
		{
			// First call for a name: the script is looked up, and its full Code is compiled and
			// cached.
			if(!m_tabEngine.ContainsKey(fullMethodName))
			{
				viScriptDef script = FindScript(fullMethodName);
				if(!(script != null && Load(fullMethodName, script.Code)))
					throw new Exception(String.Format("Unable to load script \"{0}\" for item with Id={1}",fullMethodName, id.ToString())); 
			}
			// will throw an exeception if something failed
			if(!m_tabEngine.ContainsKey(fullMethodName))
				throw new Exception(String.Format("Unable to load script \"{0}\" for item with Id={1}",fullMethodName, id.ToString())); 

			viScriptMethod method = (viScriptMethod)m_tabEngine[fullMethodName];
			try 
			{
				// With suppressErrors set, a failing script returns null instead of throwing.
				return method.Call(id, inputData, suppressErrors);
			}
			catch(Exception)
			{
				// Any failure is replaced by this message, which names the script and Id; the
				// inner exception is not kept.
				throw new Exception(String.Format("Unable to run script \"{0}\" for item with Id={1}",fullMethodName, id.ToString())); 
			}
		}


	}

	public class viScriptMethod
	{
		string m_nameSpace;
		string m_clazz;
		string m_method;
		string m_output;
		MethodInfo m_methodInfo;
		object m_objectInstance;

		public viScriptMethod()
		{

		}
		public viScriptMethod(string nameSpace, string clazz, string method)
		{
			m_nameSpace = nameSpace;
			m_clazz = clazz;
			m_method = method;
		}

		/// <summary>
		/// Throws when the name cannot be split, so a name needs at least two dots.
		/// </summary>
		public viScriptMethod(string fullMethodName)
		{
			if(!ParseMethod(fullMethodName))
				throw new Exception("Unable to find namespace or class name");
		}

		public bool IsEqualTo(string fullMethodName)
		{
			if(fullMethodName == m_nameSpace+"."+m_clazz+"."+m_method)
				return true;
			return false;
		}

		public bool ParseMethod(string fullMethodName)
		{
			// parse last token delimited by "."
			try 
			{
				// Example "a.b.C.Run": iPos is 5, so the method is "Run"; iPrev is 3, so the class
				// is "C" and the namespace is "a.b". For "C.Run", iPrev is -1 and Substring(0,-1)
				// throws, so the result is false.
				int iPos = fullMethodName.LastIndexOf(".");
				if(iPos == -1) return false;
				m_method = fullMethodName.Substring(iPos+1);
				int iPrev = fullMethodName.LastIndexOf(".",iPos-1);
				m_clazz = fullMethodName.Substring(iPrev+1, iPos-iPrev-1);
				m_nameSpace = fullMethodName.Substring(0,iPrev);
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		public string Namespace
		{
			get { return m_nameSpace;}
		}
		public string Clazz
		{
			get { return m_clazz;}
		}
		public string Method
		{
			get { return m_method;}
		}
		public string Output
		{
			get { return m_output;}
		}	

		/// <summary>
		/// Compiles the source as an in-memory library that can reference only System, System.Data,
		/// System.Xml and mscorlib.
		/// </summary>
		public bool Compile(string source)
		{
			CSharpCodeProvider csc = new CSharpCodeProvider();
			CompilerParameters cp = new CompilerParameters();
			cp.CompilerOptions = "/t:library";
			cp.GenerateInMemory = true;
			cp.GenerateExecutable=false;

			cp.ReferencedAssemblies.Add("System.dll");
			cp.ReferencedAssemblies.Add("System.Data.dll");
			cp.ReferencedAssemblies.Add("System.Xml.dll");
			cp.ReferencedAssemblies.Add("mscorlib.dll");

			CompilerResults results;
			results = csc.CompileAssemblyFromSource(cp, source);

			if(results.Errors.HasErrors)
			{
				StringBuilder error = new StringBuilder("Compiler Errors :\r\n");
				foreach (CompilerError err in results.Errors)
				{
					error.AppendFormat("Line {0},{1}\t: {2}\n",
						err.Line, err.Column, err.ErrorText);
				}
				m_output = error.ToString();
				return false;
			}

			// On success the output is cleared, so it holds text only after a failure.
			m_output = "";
			// load method
			Assembly assembly=results.CompiledAssembly;

			// create instance and look up method
			m_objectInstance = assembly.CreateInstance(m_nameSpace+"."+m_clazz);
			// CreateInstance returns null when no type with that namespace and class name exists
			// in the compiled assembly.
			if(m_objectInstance==null)
			{
				m_output = "Unable to create instance.";
				return false;
			}
			Type t = m_objectInstance.GetType();
			// Finds the method by name alone, without checking its parameters.
			m_methodInfo = t.GetMethod(m_method);
			if(m_methodInfo==null)
			{
				m_output = "Unable to find method.";
				return false;
			}

			return true;
		}
		
		public object Call(int id, string inputData, bool suppressErrors)
		{
			try 
			{
				object[] method_args= new object[2];
				method_args[0] = id;
				method_args[1] = inputData;
				// Arguments are passed in the order (int Id, string strData) used by the generated
				// header. For a static method the instance is ignored.
				return m_methodInfo.Invoke(m_objectInstance, method_args);
			}
			catch(Exception err)
			{
				// Invoke wraps exceptions thrown by the script in TargetInvocationException, so
				// that wrapper is what gets rethrown.
				if(!suppressErrors) throw err;
				return null; // some error occurred running the script
			}
		}
	}
}
