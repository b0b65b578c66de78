/*
 * Describes one segment in a definition tree: the tag it matches, how often it may repeat, whether
 * it is mandatory and which script runs after it is parsed. Each setter marks the object as
 * changed, and the copy constructor carries every field across. Serialization reads the post
 * script name only from newer definition files.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace bradato.validation
{

	/// <summary>
	/// Segment definition
	/// </summary>
	[Serializable]	
	public class viSegmentDef : viObjectDef
		{
		#region Public methods

		#region Properties
		/// <summary>
		/// Tag
		/// </summary>		
		[Category("Processing"),Description("Tag")]
		public string Tag
		{
		
			get {return m_tag;}
			// Every setter also sets the inherited m_changed flag, so edits made through the
			// property grid mark the definition as modified.
			set {m_tag = value; m_changed = true;}
		}

		/// <summary>
		/// Max repeat
		/// </summary>
		[Category("Requirement"),Description("Maximum number of times it can repeat")] 
		public int MaxRepeat
		{
			get {return m_maxRepeat;}
			set {m_maxRepeat = value; m_changed = true;}
		}

		/// <summary>
		/// Min repeat
		/// </summary>
		[Category("Requirement"),Description("Minimum number of times it can repeat")]
		public int MinRepeat
		{
			get {return m_minRepeat;}
			set {m_minRepeat = value; m_changed = true;}
		}


		/// <summary>
		/// Mandatory
		/// </summary>
		[Category("Requirement"),Description("Mandatory")]
		public bool Mandatory
		{
			get {return m_mandatory;}
			set {m_mandatory = value; m_changed = true;}
		}

		/// <summary>
		/// Post Script
		/// </summary>
		[Category("Processing"),Description("Post script will execute after segment has been parsed."), TypeConverter(typeof(viScriptConverter))]
		public string PostScriptName
		{
			// viScriptConverter offers the registered script names in a drop-down but still
			// accepts any name that is typed.
			get {return m_postScriptName;}
			set {m_postScriptName = value; m_changed = true;}
		}
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public viSegmentDef()
		{
			m_type = viObjectDefType.Segment;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public viSegmentDef(string name, string tag, int id) : base(name, id)
		{
			m_type = viObjectDefType.Segment;
			m_tag = tag;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public viSegmentDef(int id) : base(id)
		{
			m_type = viObjectDefType.Segment;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public viSegmentDef(viDefinitions defs, viSegmentDef clone, int nextId) : base(defs, clone, nextId)
		{
			m_type = viObjectDefType.Segment;
			m_tag = clone.m_tag;
			m_maxRepeat = clone.m_maxRepeat;
			m_minRepeat = clone.m_minRepeat;
			m_mandatory = clone.m_mandatory;
			m_postScriptName = clone.m_postScriptName;
		}
		#endregion	

		#region Private variables
		private string m_tag = "";
		/// <summary>
		/// With these defaults a segment may occur from zero to 100000 times; viRepeatBucket checks
		/// its running count against these two limits.
		/// </summary>
		private int m_maxRepeat = 100000;
		private int m_minRepeat = 0;
		private bool m_mandatory = false;
		private string m_postScriptName = "";
		#endregion

		#region ISerializable
		/// <summary>
		/// Deserialization constructor
		/// </summary>
		protected viSegmentDef(SerializationInfo info, StreamingContext context): base(info,context)
		{
			m_tag = info.GetString("tag");
			m_maxRepeat = info.GetInt32("maxRepeat");
			m_minRepeat = info.GetInt32("minRepeat");
			m_mandatory = info.GetBoolean("mandatory");
			// Files of version 104 or lower have no postScript key, so the name stays empty, while
			// GetObjectData always writes it. The version comes from the static
			// viDefinitions.FileVersionLoading, not from this object.
			if (viDefinitions.FileVersionLoading > 104)
				m_postScriptName = info.GetString("postScript");
			
		}

		/// <summary>
		/// Serialization
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("tag", m_tag);
			info.AddValue("maxRepeat", m_maxRepeat);
			info.AddValue("minRepeat", m_minRepeat);
			info.AddValue("mandatory", m_mandatory);
			info.AddValue("postScript", m_postScriptName);
		}
		#endregion	
		
		#region Public methods

		public override bool isAddable(Type child)
		{
			// A segment accepts elements and nested segments as children; all other types are
			// refused.
			if (child == typeof(viElementDef) || child == typeof(viSegmentDef)) return true;
			return false;
		}
		#endregion		
	}
}
