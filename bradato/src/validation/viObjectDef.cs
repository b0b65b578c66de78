using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace bradato.validation
{

	/// <summary>
	/// Base of every definition: id, name, script and the child definitions.
	/// </summary>
	[Serializable]	
	public abstract class viObjectDef : ISerializable
	{
		#region Properties
		/// <summary>
		/// Id
		/// </summary>
		[Browsable(false)]
		public int Id
		{
			get {return m_id;}
		}

		/// <summary>
		/// Name
		/// </summary>
		[Category("Processing"),Description("Name")]
		public string Name
		{
			get {return m_name;}
			set {m_name = value; m_changed = true;}
		}

		/// <summary>
		/// Script
		/// </summary>
		[Category("Processing"),Description("Script validating the input data."), TypeConverter(typeof(viScriptConverter))]
		public string ScriptName
		{
			get {return m_scriptName;}
			set {m_scriptName = value; m_changed = true;}
		}

		/// <summary>
		/// Changed since loaded or saved
		/// </summary>
		[Browsable(false)]
		public bool Changed
		{
			get {return m_changed;}
			set {m_changed = value;}
		}

		/// <summary>
		/// Number of child definitions
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get {return m_children.Count;}
		}

		/// <summary>
		/// Child definition
		/// </summary>
		public viObjectDef this[int index]
		{
			get {return (viObjectDef)m_children[index];}
		}
		#endregion

		#region Constructors
		public viObjectDef()
		{
		}

		public viObjectDef(int id)
		{
			m_id = id;
		}

		public viObjectDef(string name, int id)
		{
			m_name = name;
			m_id = id;
		}

		/// <summary>
		/// Copy constructor: the copy gets the next id and the own data of clone; the children are
		/// copied by the caller.
		/// </summary>
		public viObjectDef(viDefinitions defs, viObjectDef clone, int nextId)
		{
			m_id = nextId;
			m_name = clone.m_name;
			m_scriptName = clone.m_scriptName;
		}
		#endregion

		#region ISerializable
		protected viObjectDef(SerializationInfo info, StreamingContext context)
		{
			m_type = (viObjectDefType) info.GetValue("type", typeof(viObjectDefType));
			m_id = info.GetInt32("id");
			m_name = info.GetString("name");
			m_scriptName = info.GetString("scriptName");
			m_children = (ArrayList) info.GetValue("children", typeof(ArrayList));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("type", m_type);
			info.AddValue("id", m_id);
			info.AddValue("name", m_name);
			info.AddValue("scriptName", m_scriptName);
			info.AddValue("children", m_children);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Can a definition of this type be a child?
		/// </summary>
		public abstract bool isAddable(Type child);

		/// <summary>
		/// Append a child definition; throws when isAddable refuses its type.
		/// </summary>
		public void Add(viObjectDef child)
		{
			if (!isAddable(child.GetType()))
				throw new ArgumentException(child.GetType().Name + " can not be added to " + GetType().Name);
			m_children.Add(child);
			m_changed = true;
		}

		public override string ToString()
		{
			return m_name;
		}
		#endregion

		#region Protected, private variables
		protected viObjectDefType m_type;
		protected bool m_changed = false;
		private int m_id = 0;
		private string m_name = "";
		private string m_scriptName = "";
		private ArrayList m_children = new ArrayList();
		#endregion
	}
}
