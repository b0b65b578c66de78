namespace bradato.validation
{
	/// <summary>
	/// A segment definition on the iterator path. FullTag is the tag, followed by "|" and the
	/// qualifiers of each qualified element, so that segments of one tag get distinct paths.
	/// </summary>
	public class viPathItem
	{
		private viSegmentDef m_segmentDef;
		private bool m_mandatory;

		public viPathItem(viSegmentDef segmentDef, bool mandatory)
		{
			m_segmentDef = segmentDef;
			m_mandatory = mandatory;
		}

		public int Id
		{
			get { return m_segmentDef.Id; }
		}

		public viSegmentDef ObjectDef
		{
			get { return m_segmentDef; }
		}

		public string FullTag
		{
			get
			{
				string tag = m_segmentDef.Tag;
				for (int i = 0; i < m_segmentDef.Count; i++)
				{
					viElementDef element = m_segmentDef[i] as viElementDef;
					if (element != null && element.Qualifiers != null && element.Qualifiers.Length > 0)
						tag += "|" + element.Qualifiers;
				}
				return tag;
			}
		}
	}
}
