/*
 * Holds a script as a name and three source parts: a generated header, a user-edited body and a
 * generated closing. Code joins the three parts, ISerializable stores them under fixed keys, and
 * ToString returns the name so list controls display it.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace bradato.foundation.script
{
	/// <summary>
	/// Name and code parts of a script.
	/// </summary>
	[Serializable()] public class viScriptDef : ISerializable
	{
		private string m_name=null;
		private string m_code1=null;
		private string m_code2=null;
		private string m_code3=null;

		public viScriptDef()
		{
		}

		public viScriptDef(string name, string code1, string code2, string code3)
		{
			m_name = name;
			m_code1 = code1;
			m_code2 = code2;
			m_code3 = code3;
		}

		/// <summary>
		/// Strings are immutable, so the copy is independent of the source object even though the
		/// string references are shared.
		/// </summary>
		public viScriptDef(viScriptDef right)
		{
			m_name = right.m_name;
			m_code1 = right.m_code1;
			m_code2 = right.m_code2;
			m_code3 = right.m_code3;

		}

		/// <summary>
		/// Deserialization constructor; these keys must match those written in GetObjectData.
		/// </summary>
		public viScriptDef(SerializationInfo info, StreamingContext context)
		{
			m_name = info.GetString("scriptName");
			m_code1 = info.GetString("scriptCode1");
			m_code2 = info.GetString("scriptCode2");
			m_code3 = info.GetString("scriptCode3");

		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("scriptName", m_name);
			info.AddValue("scriptCode1", m_code1);
			info.AddValue("scriptCode2", m_code2);
			info.AddValue("scriptCode3", m_code3);
		}

		public string Name 
		{
			get { return m_name;}
			set { m_name = value;}
		}
		public string Code1 
		{
			get { return m_code1;}
			set { m_code1 = value;}
		}
		public string Code2 
		{
			get { return m_code2;}
			set { m_code2 = value;}
		}
		public string Code3 
		{
			get { return m_code3;}
			set { m_code3 = value;}
		}

		/// <summary>
		/// Null parts concatenate as empty strings, so a definition with only code2 set returns
		/// just code2.
		/// </summary>
		public string Code
		{
			get {return m_code1+m_code2+m_code3;}
		}

		public override string ToString()
		{
			return m_name;
		}
	}

}
