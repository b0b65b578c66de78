using System.Collections;

namespace bradato.parser
{
	/// <summary>
	/// One element: its data with escapes resolved, and its sub-elements. An element holding no
	/// sub-element separator has no sub-elements.
	/// </summary>
	public class viEDIElement : IEnumerable
	{
		private string m_data;
		private ArrayList m_subElements;

		public viEDIElement(string data, ArrayList subElements)
		{
			m_data = data;
			m_subElements = subElements;
		}

		public string Data
		{
			get { return m_data; }
		}

		/// <summary>
		/// Enumerates the sub-elements as strings.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_subElements.GetEnumerator();
		}
	}
}
