/*
 * Holds one parse error and formats it as, for example, "Segment 3 at offset 12: bad tag";
 * viParserErrorList is an untyped ArrayList that collects them.
 */
using System.Collections;

namespace bradato.parser
{
	public class viParserError
	{
		private string m_message;
		private int m_position;
		private int m_offset;

		public viParserError(string message, int position, int offset)
		{
			m_message = message;
			m_position = position;
			m_offset = offset;
		}

		public override string ToString()
		{
			return "Segment " + m_position + " at offset " + m_offset + ": " + m_message;
		}
	}

	public class viParserErrorList : ArrayList
	{
	}
}
