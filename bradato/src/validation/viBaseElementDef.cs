/*
 * Holds the checks shared by element and sub-element definitions: whether a value is required, its
 * length, whether it may be blank, its format, and lists of allowed and disallowed values. Every
 * setter also sets the inherited m_changed flag. The copy constructor, the serialization
 * constructor and GetObjectData each handle the same eight fields, so a new field must be added to
 * all three, and to the defaults below.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace bradato.validation
{

	/// <summary>
	/// What element and sub-element definitions check in the data.
	/// </summary>
	[Serializable]	
	public abstract class viBaseElementDef : viObjectDef
	{
		#region Properties
		[Category("Requirement"),Description("Mandatory")]
		public bool Mandatory
		{
			get {return m_mandatory;}
			// m_changed is set even when the new value equals the old one, so any assignment,
			// including one from a property grid, marks the definition as changed.
			set {m_mandatory = value; m_changed = true;}
		}

		[Category("Requirement"),Description("Data must be exactly Length characters long")]
		public bool FixedLength
		{
			get {return m_fixedLength;}
			set {m_fixedLength = value; m_changed = true;}
		}

		[Category("Requirement"),Description("Length used with fixed length")]
		public int Length
		{
			get {return m_length;}
			set {m_length = value; m_changed = true;}
		}

		[Category("Requirement"),Description("Data may be blank")]
		public bool AllowBlank
		{
			get {return m_allowBlank;}
			set {m_allowBlank = value; m_changed = true;}
		}

		[Category("Format"),Description("Kind of format check")]
		public viFormatType FormatType
		{
			get {return m_formatType;}
			set {m_formatType = value; m_changed = true;}
		}

		[Category("Format"),Description("Regular expression or date and time format")]
		public string Format
		{
			get {return m_format;}
			set {m_format = value; m_changed = true;}
		}

		[Category("Values"),Description("Comma separated list of allowed values")]
		public string AllowedValues
		{
			get {return m_allowedValues;}
			set {m_allowedValues = value; m_changed = true;}
		}

		[Category("Values"),Description("Comma separated list of disallowed values")]
		public string DisallowedValues
		{
			get {return m_disallowedValues;}
			set {m_disallowedValues = value; m_changed = true;}
		}
		#endregion

		#region Constructors
		public viBaseElementDef() : base()
		{
		}

		public viBaseElementDef(int id) : base(id)
		{
		}

		/// <summary>
		/// The base constructor copies the inherited state using defs and nextId. Only the eight
		/// fields below are copied here. The strings are shared with the clone, which is harmless
		/// because strings can't be modified.
		/// </summary>
		public viBaseElementDef(viDefinitions defs, viBaseElementDef clone, int nextId) : base(defs, clone, nextId)
		{
			m_mandatory = clone.m_mandatory;
			m_fixedLength = clone.m_fixedLength;
			m_length = clone.m_length;
			m_allowBlank = clone.m_allowBlank;
			m_formatType = clone.m_formatType;
			m_format = clone.m_format;
			m_allowedValues = clone.m_allowedValues;
			m_disallowedValues = clone.m_disallowedValues;
		}
		#endregion

		#region ISerializable
		/// <summary>
		/// The key names must match those written in GetObjectData. SerializationInfo throws a
		/// SerializationException for a missing key, so data stored without one of these keys can't
		/// be read by this constructor.
		/// </summary>
		protected viBaseElementDef(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			m_mandatory = info.GetBoolean("mandatory");
			m_fixedLength = info.GetBoolean("fixedLength");
			m_length = info.GetInt32("length");
			m_allowBlank = info.GetBoolean("allowBlank");
			// GetValue returns an object, so the enum needs a cast, unlike the typed getters
			// above.
			m_formatType = (viFormatType) info.GetValue("formatType", typeof(viFormatType));
			m_format = info.GetString("format");
			m_allowedValues = info.GetString("allowedValues");
			m_disallowedValues = info.GetString("disallowedValues");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is added first, and the keys must be unique within one SerializationInfo,
			// so a subclass that overrides this must call it and use different key names, as
			// viElementDef does with "qualifiers".
			base.GetObjectData(info, context);
			info.AddValue("mandatory", m_mandatory);
			info.AddValue("fixedLength", m_fixedLength);
			info.AddValue("length", m_length);
			info.AddValue("allowBlank", m_allowBlank);
			info.AddValue("formatType", m_formatType);
			info.AddValue("format", m_format);
			info.AddValue("allowedValues", m_allowedValues);
			info.AddValue("disallowedValues", m_disallowedValues);
		}
		#endregion

		#region Private variables
		/// <summary>
		/// Defaults for a new definition: not mandatory, variable length, blank allowed, no format
		/// check and empty value lists. The strings start empty rather than null.
		/// </summary>
		private bool m_mandatory = false;
		private bool m_fixedLength = false;
		private int m_length = 0;
		private bool m_allowBlank = true;
		private viFormatType m_formatType = viFormatType.None;
		private string m_format = "";
		private string m_allowedValues = "";
		private string m_disallowedValues = "";
		#endregion
	}
}
