/*
 * Describes a data element: it adds the Qualifiers setting to the shared checks in
 * viBaseElementDef and allows only sub-element definitions as children. Each public constructor
 * sets m_type to Element. Qualifiers are copied, serialized and restored in the same way as the
 * base fields.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace bradato.validation
{

	/// <summary>
	/// Element definition
	/// </summary>
	[Serializable]	
	public class viElementDef : viBaseElementDef
	{
		#region Properties
		/// <summary>
		/// Qualifiers
		/// </summary>
		[Category("Processing"),Description("Comma separated values of this element that choose its segment among segments of the same tag.")]
		public string Qualifiers
		{
			get {return m_qualifiers;}
			// Like the base setters, this marks the definition as changed on every assignment.
			set {m_qualifiers = value; m_changed = true;}
		}
		#endregion

		#region Constructors
		public viElementDef() : base()
		{
			// m_type is set after the base constructor has run, so whatever the base assigns is
			// replaced with Element.
			m_type = viObjectDefType.Element;
		}

		public viElementDef(int id) : base(id)
		{
			m_type = viObjectDefType.Element;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public viElementDef(viDefinitions defs, viElementDef clone, int nextId) : base(defs, clone, nextId)
		{
			m_type = viObjectDefType.Element;
			// The base copy constructor has already copied the shared checks; only the field this
			// class adds is copied here.
			m_qualifiers = clone.m_qualifiers;
		}
		#endregion

		#region ISerializable
		protected viElementDef(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The "qualifiers" key must match the one written in GetObjectData below, and it must
			// not clash with the base class's keys.
			m_qualifiers = info.GetString("qualifiers");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("qualifiers", m_qualifiers);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Elements contain sub-elements only.
		/// </summary>
		public override bool isAddable(Type child)
		{
			// This compares exact types, so a class derived from viSubElementDef would still be
			// refused. Every other child type, including another viElementDef, returns false.
			if (child == typeof(viSubElementDef)) return true;
			return false;
		}
		#endregion

		#region Private variables
		private string m_qualifiers = "";
		#endregion
	}
}
