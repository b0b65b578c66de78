using System;
using System.Runtime.Serialization;

namespace bradato.validation
{

	/// <summary>
	/// Code object
	/// </summary>
	[Serializable]	
	public class viScriptDef : ISerializable
	{
		#region Public methods

		/// <summary>
		/// Constructor
		/// </summary>
		public viScriptDef()
		{}
		/// <summary>
		/// Constructor
		/// </summary>
		public viScriptDef(string name, string code1, string code2, string code3)
		{
			m_name = name;
			m_code1 = code1;
			m_code2 = code2;
			m_code3 = code3;
			// This upgrades old script signatures as soon as the code is set.
			CheckUpdateCode1();
		}
		/// <summary>
		/// Copy constructor
		/// </summary>
		public viScriptDef(viScriptDef right)
		{
			m_name = right.m_name;
			m_code1 = right.m_code1;
			m_code2 = right.m_code2;
			m_code3 = right.m_code3;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get {return m_name;}
			set 
			{
				m_name = value;
			}
		}

		/// <summary>
		/// Code1
		/// </summary>
		public string Code1
		{
			get {return m_code1;}
			set { m_code1 = value;}
		}

		/// <summary>
		/// Code2
		/// </summary>
		public string Code2
		{
			get {return m_code2;}
			set { m_code2 = value;}
		}

		/// <summary>
		/// Code3
		/// </summary>
		public string Code3
		{
			get {return m_code3;}
			set { m_code3 = value;}
		}

		/// <summary>
		/// All
		/// </summary>
		public string Code
		{
			// The three parts are joined with no separator, so any line breaks must already be in
			// the parts.
			get {return m_code1 + m_code2 + m_code3;}
		}
		#endregion

		#region Variables
		private string m_name = null;
		private string m_code1 = null;
		private string m_code2 = null;
		private string m_code3 = null;
		#endregion

		#region ToString
		/// <summary>
		/// To string
		/// </summary>
		override public string ToString()
		{
			// The name is what lists and combo boxes show.
			return m_name;
		}
		#endregion

		#region ISerializable

		/// <summary>
		/// Constructor
		/// </summary>
		protected viScriptDef(SerializationInfo info, StreamingContext context)
		{
			m_name = info.GetString("scriptName");
			m_code1 = info.GetString("scriptCode1");
			m_code2 = info.GetString("scriptCode2");
			m_code3 = info.GetString("scriptCode3");
			// Scripts loaded from older files get the two-parameter signature here.
			CheckUpdateCode1();
		}

		/// <summary>
		/// Get object data
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The upgrade also runs before saving, so code set through Code1 is written in the
			// current form.
			CheckUpdateCode1();
			info.AddValue("scriptName", m_name);
			info.AddValue("scriptCode1", m_code1);
			info.AddValue("scriptCode2", m_code2);
			info.AddValue("scriptCode3", m_code3);
		}
		#endregion

		/// <summary>
		/// viScriptMethod.Call always passes two arguments (input and globals), so old
		/// one-parameter methods are rewritten to take the Hashtable. A null m_code1 is left as it
		/// is.
		/// </summary>
		private void CheckUpdateCode1()
		{
			if (m_code1 != null && m_code1.IndexOf("(string strParam)") > -1)
				m_code1 = m_code1.Replace("(string strParam)","(string strParam, Hashtable tabGlobal)");
		}
	}
}
