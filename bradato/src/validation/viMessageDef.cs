/*
 * Holds the top-level definition of an EDI message: its type, separator and escape characters,
 * input filter, encoding, reporting flags and an attached 997 acknowledgement definition. Choosing
 * X12 or EDIFACT as the message type loads that standard's default separators, which can then be
 * overridden one by one through the property grid. The separator and filter properties pass
 * through viTextBinaryConverter when they are set and read. The Intern properties give the parser
 * the first character of the stored field directly. The object is copied field by field for deep
 * copies, and it is written and read through ISerializable with a file version that decides which
 * 997 fields an older stream holds.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace bradato.validation
{

	/// <summary>
	/// Message definition top object
	/// </summary>
	[Serializable]	
	public class viMessageDef : viObjectDef
		{
		#region Properties
		/// <summary>
		/// Message type
		/// </summary>		
		[Category("Processing"),Description("Message type")]
		public viMessageType MessageType
			{
			get {return m_msgType;}
			set 
			{
				m_msgType = value;
				// Only X12 and EDIFACT have defaults; any other type keeps whatever separators are
				// already set. Both standards use ':' for the two subelement separators and '?' as
				// the escape character.
				if (m_msgType == viMessageType.EDIX12)
					{
					m_segmentSep = "~";			
					m_elementSep = "*";			
					m_subelementSep = ":";			
					m_subelementSep2 = ":";
					m_escapeChar = "?";
				}
				else
					if (m_msgType == viMessageType.EDIFACT)
				{
					m_segmentSep = "'";			
					m_elementSep = "+";			
					m_subelementSep = ":";	
					m_subelementSep2 = ":";		
					m_escapeChar = "?";
				}
			}
		}

		/// <summary>
		/// 997 acknowledgement definition
		/// </summary>
		[Browsable(false)]
		public vi997Def X12997Def
		{
			get {return m_997Def;}
			set { m_997Def = value;}
		}

		/// <summary>
		/// Segment separator
		/// </summary>		
		[Category("Separators"),Description("Segment separator")]
		public string SegmentSep
		{
			// The getter runs the stored field through ToChar, and the setter stores what ToCodes
			// returns, so the field holds the converted form rather than the text that was typed.
			get {return viTextBinaryConverter.ToChar(m_segmentSep);}
			set 
			{
				m_segmentSep = viTextBinaryConverter.ToCodes(value);
			}
		}

		/// <summary>
		/// Segment separator
		/// </summary>		
		[Browsable(false)]
		public char InternSegmentSep
		{
			get 
			{
				// Returns the first character of the stored field; an empty separator gives a
				// space instead of an index error.
				if (m_segmentSep.Length>0) return m_segmentSep[0];
				else return ' ';
			}
		}


		/// <summary>
		/// Element separator
		/// </summary>		
		[Category("Separators"),Description("Element separator")]
		public string ElementSep
		{
			get {return viTextBinaryConverter.ToChar(m_elementSep);}
			set {m_elementSep = viTextBinaryConverter.ToCodes(value);}
		}
		[Browsable(false)]
		public char InternElementSep
		{
			get 
			{
				if (m_elementSep.Length>0) return m_elementSep[0];
				else return ' ';
			}
		}

		/// <summary>
		/// SubElement separator
		/// </summary>
		[Category("Separators"),Description("Subelement separator")]
		public string SubElementSep
		{
			get {return viTextBinaryConverter.ToChar(m_subelementSep);}
			set {m_subelementSep = viTextBinaryConverter.ToCodes(value);}
		}
		[Browsable(false)]
		public char InternSubElementSep
		{
			get 
			{
				if (m_subelementSep.Length>0) return m_subelementSep[0];
				else return ' ';
			}
		}


		/// <summary>
		/// SubElement separator
		/// </summary>
		[Category("Separators"),Description("Subelement separator")]
		public string SubElementSep2
		{
			get {return viTextBinaryConverter.ToChar(m_subelementSep2);}
			set {m_subelementSep2 = viTextBinaryConverter.ToCodes(value);}
		}
		[Browsable(false)]
		public char InternSubElementSep2
		{
			get 
			{
				if (m_subelementSep2.Length>0) return m_subelementSep2[0];
				else return ' ';
			}
		}

		/// <summary>
		/// Escape character
		/// </summary>
		[Category("Separators"),Description("Escape character")]
		public string EscapeChar
		{
			get {return viTextBinaryConverter.ToChar(m_escapeChar);}
			set 
			{
				m_escapeChar = viTextBinaryConverter.ToCodes(value);
			}
		}
		[Browsable(false)]
		public char InternEscapeChar
		{
			get 
			{
				if (m_escapeChar.Length>0) return m_escapeChar[0];
				else return ' ';
			}
		}

		/// <summary>
		/// Auto detect separators
		/// </summary>
		[Category("Separators"),Description("Auto detect separators.")]
		public bool AutoDetect
		{
			get {return m_autoDetect;}
			set {m_autoDetect = value;}
		}

		/// <summary>
		/// Encoding
		/// </summary>	
		[Category("Processing"),Description("ASCII or European character input.")]
		public bradato.parser.viEncoding Encoding
			{
			get {return m_encoding;}
			set 
			{
				m_encoding = value;
			}
		}

		/// <summary>
		/// Validation
		/// </summary>	
		[Category("Processing"),Description("Perform basic validation based on document type. Specific validation for X12 and EDIFACT.")]
		public bool DefaultValidation
			{
			get {return m_defaultValidation;}
			set 
			{
				m_defaultValidation = value;
			}
		}

		/// <summary>
		/// Filter specific characters from the input
		/// #13#10 would filter carriage return and line feed.
		/// </summary>
		[Category("Tools"),Description("Filter specific characters from the input. #13#10 would filter carriage return and line feed.")]
		public string Filter
		{
			get { return viTextBinaryConverter.ToChar(m_filter);}
			set {m_filter = viTextBinaryConverter.ToCodes(value);}
		}
		[Browsable(false)]
		public string InternFilter
		{
			// Returns the whole stored string rather than its first character, because a filter
			// can list several characters.
			get { return m_filter;}
		}		
		/// <summary>
		/// Suppress script errors
		/// </summary>
		[Category("Reporting"),Description("Suppress script execution errors.")]
		public bool SuppressScriptErrors
			{
			get { return m_suppressScriptErrors;}
			set { m_suppressScriptErrors = value;}
		}
		/// <summary>
		/// Suppress multiple notifications
		/// </summary>
		[Category("Reporting"),Description("Suppress multiple errors, warnings and information messages related to the same segment.")]
		public bool SuppressMultipleNotifications
			{
			get { return m_suppressMultipleNotifications;}
			set { m_suppressMultipleNotifications = value;}
		}


		#endregion

		#region Variables for serialization		
		/// <summary>
		/// The default type is X12, but the separator fields below start empty, so the constructors
		/// either call the MessageType setter or fill the separators themselves.
		/// </summary>
		private bradato.validation.viMessageType m_msgType = viMessageType.EDIX12;
		/// <summary>
		/// The deserialization constructor overwrites this with the stream's fileVersion.
		/// </summary>
		private int m_msgVersionLoading = 103;
		/// <summary>
		/// Written as fileVersion by GetObjectData; the deserialization constructor compares the
		/// loaded version with 100, 101 and 104 to decide which 997 keys exist.
		/// </summary>
		private readonly int m_msgVersionCurrent = 105;
		private string m_segmentSep = "";
		private string m_elementSep = "";
		private string m_subelementSep = "";
		private string m_subelementSep2 = "";
		private string m_escapeChar = "";
		private bool m_autoDetect = true;
		/// <summary>
		/// m_dataPath and m_produce997Ack have no property in this class but are still copied and
		/// serialized.
		/// </summary>
		private string m_dataPath = "";
		private string m_filter = "";
		private bradato.parser.viEncoding m_encoding = bradato.parser.viEncoding.ASCII;
		private bool m_produce997Ack = false;
		private bool m_suppressScriptErrors = false;
		private bool m_suppressMultipleNotifications = false;
		private bool m_defaultValidation = true;
		#endregion
		/// <summary>
		/// Each message definition owns its own vi997Def; the copy constructor builds a new one
		/// from the clone's instead of sharing it.
		/// </summary>
		private bradato.validation.vi997Def m_997Def = new vi997Def();
		#region Constructors

		/// <summary>
		/// Name is set only here; going through the MessageType setter fills the X12 default
		/// separators.
		/// </summary>
		public viMessageDef() : base(1)
		{
			m_type = viObjectDefType.Message;
			Name="Message";
			MessageType = viMessageType.EDIX12;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public viMessageDef(int id) : base(id)
		{
			m_type = viObjectDefType.Message;
			MessageType = viMessageType.EDIX12;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public viMessageDef(viDefinitions defs, viMessageDef clone, int nextId) : base(defs, clone, nextId)
		{
			m_type = viObjectDefType.Message;
			m_msgType = clone.m_msgType;
			m_segmentSep = clone.m_segmentSep;
			m_elementSep = clone.m_elementSep;
			m_subelementSep = clone.m_subelementSep;
			m_subelementSep2 = clone.m_subelementSep2;
			m_escapeChar = clone.m_escapeChar;
			m_autoDetect = clone.m_autoDetect;
			m_dataPath = clone.m_dataPath;
			m_encoding = clone.m_encoding;
			m_produce997Ack = clone.m_produce997Ack;
			m_suppressScriptErrors = clone.m_suppressScriptErrors;
			m_suppressMultipleNotifications = clone.m_suppressMultipleNotifications;
			m_defaultValidation = clone.m_defaultValidation;
			m_filter = clone.m_filter;
			m_997Def = new vi997Def(clone.m_997Def);
		}

		/// <summary>
		/// Parameterized constructor
		/// </summary>
		public viMessageDef(int id, viMessageType msgType) : base(id)
		{
			m_type = viObjectDefType.Message;
			// Sets the field directly, bypassing the property, so this constructor repeats the
			// setter's separator defaults; a type other than X12 or EDIFACT leaves every separator
			// empty.
			m_msgType = msgType;
			m_autoDetect = true;
			if (m_msgType == viMessageType.EDIX12)
			{
				m_segmentSep = "~";			
				m_elementSep = "*";			
				m_subelementSep = ":";	
				m_subelementSep2 = ":";			
				m_escapeChar = "?";

			}
			else 
				if (m_msgType == viMessageType.EDIFACT)
			{
				m_segmentSep = "'";			
				m_elementSep = "+";			
				m_subelementSep = ":";		
				m_subelementSep2 = ":";		
				m_escapeChar = "?";
			}
		}

		#endregion

		#region ISerializable
		protected viMessageDef(SerializationInfo info, StreamingContext context) : base(info,context)
		{
			// Read first, because the 997 keys read below depend on it.
			m_msgVersionLoading = info.GetInt32("fileVersion");

			m_msgType=(viMessageType) info.GetValue("msgType", typeof(viMessageType));
			m_segmentSep = info.GetString("segmentSep");
			m_elementSep = info.GetString("elementSep");
			m_subelementSep = info.GetString("subelementSep");
			m_subelementSep2 = info.GetString("subelementSep2");
			m_escapeChar = info.GetString("escapeChar");
			m_autoDetect = info.GetBoolean("autoDetect");
			m_dataPath = info.GetString("dataPath");
			m_encoding=(bradato.parser.viEncoding) info.GetValue("encoding", typeof(bradato.parser.viEncoding));
			m_produce997Ack = info.GetBoolean("produce997Ack");
			m_suppressScriptErrors = info.GetBoolean("suppressScriptErrors");
			m_suppressMultipleNotifications = info.GetBoolean("suppressMultipleNotifications");
			m_defaultValidation = info.GetBoolean("defaultValidation");
			m_filter = info.GetString("filter");

			// Streams of version 100 or lower have no 997 data and get a fresh definition. For
			// example, version 102 restores the 997 object and its five separator and group
			// fields, but not useAK3, which needs a version above 104.
			if (m_msgVersionLoading > 100)
			{
				m_997Def = (vi997Def) info.GetValue("997Def", typeof(vi997Def));
				if (m_msgVersionLoading > 101)
					{
					m_997Def.UseSegmSep = info.GetBoolean("997UseSegmSep");
					m_997Def.UseElemSep = info.GetBoolean("997UseElemSep");
					m_997Def.SegmSep = info.GetString("997SegmSep");
					m_997Def.ElemSep = info.GetString("997ElemSep");
					m_997Def.GroupOnly = info.GetBoolean("997GroupOnly");
				}
				if (m_msgVersionLoading > 104)
				{
					m_997Def.UseAK3 = info.GetBoolean("useAK3");
				}
			}
			else m_997Def = new vi997Def();
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Always writes the current version and every key, so a stream written here satisfies
			// every branch of the deserialization constructor.
			info.AddValue("fileVersion", m_msgVersionCurrent);
			info.AddValue("msgType", m_msgType);
			info.AddValue("segmentSep", m_segmentSep);
			info.AddValue("elementSep", m_elementSep);
			info.AddValue("subelementSep", m_subelementSep);
			info.AddValue("subelementSep2", m_subelementSep2);
			info.AddValue("escapeChar", m_escapeChar);
			info.AddValue("autoDetect", m_autoDetect);
			info.AddValue("dataPath", m_dataPath);
			info.AddValue("encoding",  m_encoding);
			info.AddValue("produce997Ack", m_produce997Ack);
			info.AddValue("suppressScriptErrors", m_suppressScriptErrors);
			info.AddValue("suppressMultipleNotifications", m_suppressMultipleNotifications);
			info.AddValue("defaultValidation", m_defaultValidation);
			info.AddValue("filter", m_filter);
			
			info.AddValue("997Def", m_997Def);

			// The 997 properties are also written as separate keys next to the object itself, and
			// the reader sets them back onto the restored object.
			info.AddValue("997UseSegmSep", m_997Def.UseSegmSep);
			info.AddValue("997UseElemSep", m_997Def.UseElemSep);
			info.AddValue("997SegmSep", m_997Def.SegmSep);
			info.AddValue("997ElemSep", m_997Def.ElemSep);
			info.AddValue("997GroupOnly", m_997Def.GroupOnly);
			info.AddValue("useAK3", m_997Def.UseAK3);

			
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Only segment definitions may sit directly under a message; every other child type is
		/// refused.
		/// </summary>
		public override bool isAddable(Type child)
		{
			if (child == typeof(viSegmentDef)) return true;
			return false;
		}

		#endregion
	}
}
