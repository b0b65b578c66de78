using System.Collections;

namespace bradato.parser
{
	public class viEDISegment : viSegment
	{
		/// <summary>
		/// An empty segment, for items that belong to no segment.
		/// </summary>
		public viEDISegment()
		{
		}

		public viEDISegment(string name, string data, ArrayList elements, int position, int offset)
		{
			m_name = name;
			m_data = data;
			m_elements = elements;
			m_position = position;
			m_offset = offset;
		}
	}
}
