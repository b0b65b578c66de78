using System;
using System.Collections;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;

public class viScriptMethod
{
	#region Public methods
	/// <summary>
	/// Constructor
	/// </summary>
	public viScriptMethod()
	{
	}
	/// <summary>
	/// Constructor
	/// </summary>
	public viScriptMethod(string nameSpace, string clazz, string method)
	{
		m_nameSpace = nameSpace;
		m_clazz = clazz;
		m_method = method;
	}
	/// <summary>
	/// Constructor
	/// </summary>
	public viScriptMethod(string fullMethodName)
	{
		// The name must contain at least two dots; otherwise this throws.
		if (!ParseMethod(fullMethodName))throw new Exception("Unable to find namespace or class name");
	}

	/// <summary>
	/// Is string equal to full method name?
	/// </summary>
	public bool IsEqualTo(string fullMethodName)
	{
		if (fullMethodName==m_nameSpace+"."+m_clazz+"."+m_method) return true;
		return false;
	}

	/// <summary>
	/// Parse fullname
	/// </summary>
	public bool ParseMethod(string fullMethodName)
	{
		try 
		{
			// The name is split at its last two dots. For example, "A.B.C.Run" gives namespace
			// "A.B", class "C" and method "Run".
			int pos1 = fullMethodName.LastIndexOf(".");
			if (pos1==-1) return false;
			m_method = fullMethodName.Substring(pos1+1);
			
			// With only one dot, pos0 is -1, so Substring(0,-1) throws and the catch returns
			// false.
			int pos0 = fullMethodName.LastIndexOf(".",pos1-1);
			m_clazz = fullMethodName.Substring(pos0+1,pos1-pos0-1);		
			m_nameSpace = fullMethodName.Substring(0,pos0);
		}
			// ignore parse errors
		catch(Exception ){return false;}
		return true;
	}

	/// <summary>
	/// Namespace
	/// </summary>
	public string Namespace
	{
		get {return m_nameSpace;}
	}
	/// <summary>
	/// Class
	/// </summary>
	public string Clazz
	{
		get {return m_clazz;}
	}
	/// <summary>
	/// Method
	/// </summary>
	public string Method
	{
		get {return m_method;}
	}
	/// <summary>
	/// Compiler output
	/// </summary>
	public string Output
	{
		get {return m_output;}
	}
	/// <summary>
	/// Compile code
	/// </summary>
	public bool Compile(string source)
	{
		Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider();
        CompilerParameters cp = new CompilerParameters();
		  
        // The library is compiled in memory against only these assemblies, so script code can use
        // types from them and from nothing else.
        cp.CompilerOptions = "/t:library";
        cp.GenerateInMemory = true;
        cp.GenerateExecutable = false;
        cp.ReferencedAssemblies.Add("System.dll");
        cp.ReferencedAssemblies.Add("System.Data.dll");
        cp.ReferencedAssemblies.Add("System.Xml.dll");
        cp.ReferencedAssemblies.Add("mscorlib.dll");
		
		CompilerResults cr = provider.CompileAssemblyFromSource(cp, new string[] {source});
        if (cr.Errors.HasErrors)
		{
			// build compiler error report
			System.Text.StringBuilder errors = new System.Text.StringBuilder("Compiler Errors :\r\n");
            foreach (CompilerError err in cr.Errors)
			{
				// Each error is reported as "Line l,c\t: text", and the report is kept in Output.
				errors.AppendFormat("Line {0},{1}\t: {2}\n", err.Line, err.Column, err.ErrorText);
			}
			m_output = errors.ToString();
			return false;
		}
		m_output = "";
		

		// get a reference to the assembly
        Assembly methodassembly = cr.CompiledAssembly;
        

		// The class needs a public parameterless constructor. A name that does not match gives
		// null.
		m_objectInstance = methodassembly.CreateInstance(m_nameSpace+"."+m_clazz);


		if (m_objectInstance == null)
		{
			m_output = "Unable to create instance.";
			return false;
		}

		// get a type reference
		Type type = m_objectInstance.GetType();

		// get the method name
		m_methodInfo = type.GetMethod(m_method);
		if (m_methodInfo == null)
		{
			m_output = "Unable to find method.";
			return false;
		}
		return true;
	}
	/// <summary>
	/// Invoke the method on the created object instance
	/// </summary>
	public object Call(string inputData, Hashtable tabGlobals, bool suppressErrors)
	{
		// set the parameters
		try
		{
			// The invoked method must take (string, Hashtable) in that order.
			object[] method_params = new Object[2];
			method_params[0] = inputData;
			method_params[1] = tabGlobals;
			// invoke the method
			return m_methodInfo.Invoke(m_objectInstance, method_params);
		}
		catch(Exception err)
		{
			// When errors are suppressed, any failure, including an exception thrown inside the
			// script, gives null.
			if (suppressErrors == false) throw err;
		}
		return null;
		
	}

	#endregion

	#region Private variables
	private string m_nameSpace;
	private string m_clazz;
	private string m_method;
	private string m_output;
	private MethodInfo m_methodInfo;
	private Object m_objectInstance;
	#endregion
}
