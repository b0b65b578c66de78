namespace bradato.parser
{
	/// <summary>
	/// An X12 or EDIFACT interchange. SubElementSep2 (the repetition separator) splits sub-elements
	/// like SubElementSep; EscapeCharacter takes the next character literally, '\0' means none.
	/// </summary>
	public class viEDIMessage : viMessage
	{
		private char m_subElementSep2 = ':';
		private char m_escapeCharacter = '\0';

		public viEDIMessage()
		{
		}

		public char SubElementSep2
		{
			get { return m_subElementSep2; }
			set { m_subElementSep2 = value; }
		}

		public char EscapeCharacter
		{
			get { return m_escapeCharacter; }
			set { m_escapeCharacter = value; }
		}
	}
}
