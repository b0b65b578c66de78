using System.Collections;

namespace bradato.parser
{
	/// <summary>
	/// A parsed message: its separators and its segments in input order.
	/// </summary>
	public abstract class viMessage : IEnumerable
	{
		private char m_segmentSep = '~';
		private char m_elementSep = '*';
		private char m_subElementSep = ':';
		private ArrayList m_segments = new ArrayList();

		public char SegmentSep
		{
			get { return m_segmentSep; }
			set { m_segmentSep = value; }
		}

		public char ElementSep
		{
			get { return m_elementSep; }
			set { m_elementSep = value; }
		}

		public char SubElementSep
		{
			get { return m_subElementSep; }
			set { m_subElementSep = value; }
		}

		/// <summary>
		/// Number of segments.
		/// </summary>
		public int Count
		{
			get { return m_segments.Count; }
		}

		public void Add(viSegment segm)
		{
			m_segments.Add(segm);
		}

		public IEnumerator GetEnumerator()
		{
			return m_segments.GetEnumerator();
		}
	}
}
