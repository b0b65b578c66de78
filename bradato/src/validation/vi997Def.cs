/*
 * Holds the settings for building a 997 acknowledgment: sixteen ISA and eight GS envelope values,
 * each with its own use-default flag, plus separator, line-ending, release and AK3 options. Value
 * setters check lengths against fixed limit tables, and a limit of zero skips that check. A copy
 * constructor duplicates every field, but serialization stores only the ISA/GS arrays, UseCRLF and
 * the release. Deserialized objects therefore come back with the separator, group-only and AK3
 * options at their constructor defaults.
 */
using System;
using System.Runtime.Serialization;

using bradato;

namespace bradato.validation
{
	[Serializable]
	public class vi997Def : ISerializable
	{
		private const int ISALimit = 16;
		private const int GSLimit = 8;

		/// <summary>
		/// Required exact length per ISA element, indexed from 0, so entry 5 requires ISA6 to be 15
		/// characters; 0 means no length check.
		/// </summary>
		private readonly int[] m_limitISA = new int[] {2, 10, 2, 10, 2, 15, 2, 15, 0, 0, 1, 5, 0 ,0 ,1 ,1};
		/// <summary>
		/// Minimum and maximum GS lengths share an index with the GS arrays; a 0 in either table
		/// skips that bound, so GS4 to GS6 are unchecked.
		/// </summary>
		private readonly int[] m_limitGSMin = new int[] {2, 2, 2, 0, 0, 0, 1, 1};
		private readonly int[] m_limitGSMax = new int[] {2, 15, 15, 0, 0, 0, 2, 12};
		
		private string[] m_arrISAValues = new string[ISALimit];
		private bool[] m_arrISADefaults = new bool[ISALimit];
		private string[] m_arrGSValues = new string[GSLimit];
		private bool[] m_arrGSDefaults = new bool[GSLimit];
		private bool m_useCRLF = true;

		private vi997Release m_997Release = vi997Release.X12_40X0;
		private bool m_useSegmSep = true;
		private bool m_useElemSep = true;
		private string m_strSegmSep = "~";
		private string m_strElemSep = "*";
		private bool m_groupOnly = false;
		private bool m_useAK3 = false;

		/// <summary>
		/// Every ISA and GS element starts flagged as default, and all values are null except
		/// ISA16, which is set to ":".
		/// </summary>
		public vi997Def()
		{
			int i = 0;
			for (i = 0; i < m_arrISADefaults.Length; ++i)
				m_arrISADefaults[i] = true;
			m_arrISAValues[15] = @":";
			m_arrISADefaults[15] = true;

			for (i = 0; i < m_arrGSDefaults.Length; ++i)
				m_arrGSDefaults[i] = true;
		}

		public int ISACount
		{
			get { return m_arrISAValues.Length; }
		}

		public int GSCount
		{
			get { return m_arrGSValues.Length; }
		}

		public bool UseCRLF
		{
			get {return m_useCRLF;}
			set {m_useCRLF = value;}
		}

		public bool GroupOnly
		{
			get { return m_groupOnly; }
			set { m_groupOnly = value; }
		}

		public bool UseAK3
		{
			get { return m_useAK3; }
			set { m_useAK3 = value; }
		}

		public bool UseSegmSep
		{
			get { return m_useSegmSep; }
			set { m_useSegmSep = value; }
		}

		public string SegmSep
		{
			get { return m_strSegmSep; }
			set { m_strSegmSep = value; }
		}

		public bool UseElemSep
		{
			get { return m_useElemSep; }
			set { m_useElemSep = value; }
		}

		public string ElemSep
		{
			get { return m_strElemSep; }
			set { m_strElemSep = value; }
		}

		/// <summary>
		/// Allocates new arrays before copying element by element, so later SetISAValue or
		/// SetGSValue calls on either object do not change the other's arrays.
		/// </summary>
		public vi997Def(vi997Def clone)
		{
			m_arrISAValues = new string[vi997Def.ISALimit];
			m_arrISADefaults = new bool[vi997Def.ISALimit];


			m_arrGSValues = new string[vi997Def.GSLimit];
			m_arrGSDefaults = new bool[vi997Def.GSLimit];

			int i = 0;
			for (i = 0; i < m_arrISAValues.Length; ++i)
				m_arrISAValues[i] = clone.m_arrISAValues[i];

			for (i = 0; i < m_arrISADefaults.Length; ++i)
				m_arrISADefaults[i] = clone.m_arrISADefaults[i];

			for (i = 0; i < m_arrGSValues.Length; ++i)
				m_arrGSValues[i] = clone.m_arrGSValues[i];

			for (i = 0; i < m_arrGSDefaults.Length; ++i)
				m_arrGSDefaults[i] = clone.m_arrGSDefaults[i];

			m_useCRLF = clone.m_useCRLF;
			m_997Release = clone.m_997Release;
			m_useSegmSep = clone.m_useSegmSep;
			m_useElemSep = clone.m_useElemSep;
			m_strSegmSep = clone.m_strSegmSep;
			m_strElemSep = clone.m_strElemSep;
			m_groupOnly = clone.m_groupOnly;
			m_useAK3 = clone.m_useAK3;
		}


		//Used in the deserialization constructor. 
		#region Deserialization
		protected vi997Def(SerializationInfo info, StreamingContext context)
		{
			m_arrISAValues = new string[vi997Def.ISALimit];
			m_arrISADefaults = new bool[vi997Def.ISALimit];


			m_arrGSValues = new string[vi997Def.GSLimit];
			m_arrGSDefaults = new bool[vi997Def.GSLimit];

			int i = 0;
			for (i = 0; i < m_arrISAValues.Length; ++i)
				m_arrISAValues[i] = info.GetString(@"ISAValue" + i.ToString());

			for (i = 0; i < m_arrISADefaults.Length; ++i)
				m_arrISADefaults[i] = info.GetBoolean(@"ISADefault" + i.ToString());

			for (i = 0; i < m_arrGSValues.Length; ++i)
				m_arrGSValues[i] = info.GetString(@"GSValue" + i.ToString());

			for (i = 0; i < m_arrGSDefaults.Length; ++i)
				m_arrGSDefaults[i] = info.GetBoolean(@"GSDefault" + i.ToString());

			m_useCRLF = info.GetBoolean("UseCRLF");
			m_997Release = (vi997Release) info.GetValue("997Release", typeof (vi997Release));

			// These options are not in the serialized data, so they are reset to the same values
			// the field initializers give.
			m_useSegmSep = true;
			m_useElemSep = true;
			m_strSegmSep = "~";
			m_strElemSep = "*";
			m_groupOnly = false;
			m_useAK3 = false;
		}
		#endregion

		#region ISerializable
		//Interface implementation demanded by the Serializable in 2.0.
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			int i = 0;
			for (i = 0; i < m_arrISAValues.Length; ++i)
				info.AddValue(@"ISAValue" + i.ToString(), m_arrISAValues[i]);

			for (i = 0; i < m_arrISADefaults.Length; ++i)
				info.AddValue(@"ISADefault" + i.ToString(), m_arrISADefaults[i]);

			for (i = 0; i < m_arrGSValues.Length; ++i)
				info.AddValue(@"GSValue" + i.ToString(), m_arrGSValues[i]);

			for (i = 0; i < m_arrGSDefaults.Length; ++i)
				info.AddValue(@"GSDefault" + i.ToString(), m_arrGSDefaults[i]);

			info.AddValue("UseCRLF", m_useCRLF);
			info.AddValue("997Release", m_997Release);
		}
		#endregion

		/// <summary>
		/// An index outside 0 to ISACount - 1 throws IndexOutOfRangeException; the GS accessors
		/// behave the same with GSCount.
		/// </summary>
		public string GetISAValue(int i)
		{
			return m_arrISAValues[i];
		}

		public bool GetISADefault(int i)
		{
			return m_arrISADefaults[i];
		}

		public string GetGSValue(int i)
		{
			return m_arrGSValues[i];
		}

		public bool GetGSDefault(int i)
		{
			return m_arrGSDefaults[i];
		}

		public void SetISAValue(int i, string str)
		{
			// The message numbers elements from 1, so a 3-character value at index 1 reports "ISA2
			// has required length of 10"; a null string throws NullReferenceException here unless
			// that element's limit is 0.
			if (m_limitISA[i] != 0 && str.Length != m_limitISA[i])
                throw new Exception(string.Format("ISA{0} has required length of {1}", (i+1).ToString(), m_limitISA[i]));

			m_arrISAValues[i] = str;
		}

		public void SetISADefault(int i, bool val)
		{
			m_arrISADefaults[i] = val;
		}

		public void SetGSValue(int i, string str)
		{
			// Index 1 accepts 2 to 15 characters, so a 1-character value fails the minimum and a
			// 16-character one fails the maximum.
			if (m_limitGSMin[i] != 0 && str.Length < m_limitGSMin[i])
				throw new Exception(string.Format("GS{0} is too short, minimum length at least {1}", (i+1).ToString(), m_limitGSMin[i]));
			if (m_limitGSMax[i] != 0 && str.Length > m_limitGSMax[i])
				throw new Exception(string.Format("GS{0} is too long, maximum length of {1}", (i+1).ToString(), m_limitGSMax[i]));

			m_arrGSValues[i] = str;
		}

		public void CheckOptions()
		{
			// Throws only when a separator is switched off and its string is null or empty; an
			// enabled separator is not checked.
			if (!m_useSegmSep && (m_strSegmSep == null || m_strSegmSep.Length == 0))
				throw new Exception(string.Format("Segment separator must have a value"));
			if (!m_useElemSep && (m_strElemSep == null || m_strElemSep.Length == 0))
				throw new Exception(string.Format("Element separator must have a value"));


		}

		public void SetGSDefault(int i, bool val)
		{
			m_arrGSDefaults[i] = val;
		}
	}
}
