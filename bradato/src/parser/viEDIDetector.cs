using System;

namespace bradato.parser
{
	/// <summary>
	/// Reads the separators from the start of the input: an X12 ISA (fixed element count, the
	/// sub-element separator in ISA16 and the segment terminator after it) or an EDIFACT UNA
	/// (component, element, decimal, release, repetition, terminator); a bare UNB has the EDIFACT
	/// defaults. A repetition separator that is a letter, digit or space (ISA11 "U" before 5010,
	/// the UNA's reserved space) is none, and SubElementSep2 is the sub-element separator then.
	/// </summary>
	public class viEDIDetector
	{
		public viEDIDetector()
		{
		}

		public bool Detect(viReader reader, viEDIMessage message)
		{
			string buffer = reader.Buffer;
			int start = 0;
			while (start < buffer.Length && Char.IsWhiteSpace(buffer[start]))
				start++;

			if (String.CompareOrdinal(buffer, start, "ISA", 0, 3) == 0 && start + 3 < buffer.Length)
			{
				char elementSep = buffer[start + 3];
				string repetition = "";
				int found = 0;
				for (int i = start + 3; i < buffer.Length; i++)
				{
					if (buffer[i] != elementSep)
						continue;
					found++;
					if (found == 11)
					{
						int next = buffer.IndexOf(elementSep, i + 1);
						if (next > i)
							repetition = buffer.Substring(i + 1, next - i - 1);
					}
					if (found == 16)
					{
						if (i + 2 >= buffer.Length)
							return false;
						message.ElementSep = elementSep;
						message.SubElementSep = buffer[i + 1];
						message.SegmentSep = buffer[i + 2];
						message.SubElementSep2 = Repetition(repetition, message.SubElementSep);
						message.EscapeCharacter = '\0';
						return true;
					}
				}
				return false;
			}
			if (String.CompareOrdinal(buffer, start, "UNA", 0, 3) == 0)
			{
				if (start + 9 > buffer.Length)
					return false;
				message.SubElementSep = buffer[start + 3];
				message.ElementSep = buffer[start + 4];
				message.EscapeCharacter = buffer[start + 6] == ' ' ? '\0' : buffer[start + 6];
				message.SubElementSep2 = Repetition(buffer.Substring(start + 7, 1), message.SubElementSep);
				message.SegmentSep = buffer[start + 8];
				return true;
			}
			if (String.CompareOrdinal(buffer, start, "UNB", 0, 3) == 0)
			{
				message.SubElementSep = ':';
				message.ElementSep = '+';
				message.EscapeCharacter = '?';
				message.SubElementSep2 = ':';
				message.SegmentSep = '\'';
				return true;
			}
			return false;
		}

		private char Repetition(string value, char subElementSep)
		{
			if (value.Length == 1 && !Char.IsLetterOrDigit(value[0]) && value[0] != ' ')
				return value[0];
			return subElementSep;
		}
	}
}
