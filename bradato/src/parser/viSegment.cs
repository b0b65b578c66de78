using System.Collections;

namespace bradato.parser
{
	/// <summary>
	/// One segment: its tag (Name), its raw text (Data) and the elements after the tag. Position
	/// counts the segments of the message from 1; Offset is where the segment starts in the input.
	/// </summary>
	public abstract class viSegment : IEnumerable
	{
		protected string m_name = "";
		protected string m_data = "";
		protected ArrayList m_elements = new ArrayList();
		protected int m_position = 0;
		protected int m_offset = 0;

		public string Name
		{
			get { return m_name; }
		}

		public string Data
		{
			get { return m_data; }
		}

		public int Position
		{
			get { return m_position; }
		}

		public int Offset
		{
			get { return m_offset; }
		}

		/// <summary>
		/// Number of elements after the tag.
		/// </summary>
		public int Count
		{
			get { return m_elements.Count; }
		}

		/// <summary>
		/// Data of the element at index, counted from 0 after the tag: for "ST*850*0001", [1] is "0001".
		/// </summary>
		public string this[int index]
		{
			get { return ((viEDIElement)m_elements[index]).Data; }
		}

		/// <summary>
		/// Enumerates the viEDIElement objects.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_elements.GetEnumerator();
		}

		/// <summary>
		/// The element data as strings.
		/// </summary>
		public ArrayList ToArrayList()
		{
			ArrayList arr = new ArrayList();
			foreach (viEDIElement elem in m_elements)
				arr.Add(elem.Data);
			return arr;
		}
	}
}
