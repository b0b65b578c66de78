using System;
using System.Collections;
using System.Text;

namespace bradato.parser
{
	/// <summary>
	/// Splits the reader's buffer into segments, elements and sub-elements with the message's
	/// separators. Each Read fills one message with one interchange (up to and including IEA or UNZ)
	/// and the next Read goes on after it, so an exhausted buffer gives an empty message.
	/// </summary>
	public class viEDIParser
	{
		private int m_position = 0;

		public viEDIParser()
		{
		}

		public viParserErrorList Read(viReader reader, viMessage message)
		{
			viParserErrorList errors = new viParserErrorList();
			string buffer = reader.Buffer;
			char escape = '\0';
			char subSep2 = message.SubElementSep;
			viEDIMessage ediMessage = message as viEDIMessage;
			if (ediMessage != null)
			{
				escape = ediMessage.EscapeCharacter;
				subSep2 = ediMessage.SubElementSep2;
			}

			int count = 0;
			while (m_position < buffer.Length)
			{
				// Line breaks between segments are not part of them.
				while (m_position < buffer.Length && (buffer[m_position] == '\r' || buffer[m_position] == '\n'))
					m_position++;
				if (m_position >= buffer.Length)
					break;

				int start = m_position;
				count++;
				ArrayList fields = new ArrayList();
				int end;
				if (String.CompareOrdinal(buffer, start, "UNA", 0, 3) == 0 && start + 9 <= buffer.Length)
				{
					// UNA holds the service characters as they stand; the sixth of them ends it.
					fields.Add(new viEDIElement("UNA", new ArrayList()));
					fields.Add(new viEDIElement(buffer.Substring(start + 3, 5), new ArrayList()));
					end = start + 8;
				}
				else
					end = ReadFields(buffer, start, message, subSep2, escape, fields);
				m_position = end + 1;

				string name = ((viEDIElement)fields[0]).Data;
				fields.RemoveAt(0);
				if (!IsTag(name))
				{
					errors.Add(new viParserError("Invalid segment tag [" + name + "]", count, start));
					continue;
				}
				message.Add(new viEDISegment(name, buffer.Substring(start, end - start), fields, count, start));
				if (name == "IEA" || name == "UNZ")
					break;
			}
			return errors;
		}

		/// <summary>
		/// Reads the fields of one segment, its tag first, and gives the index of its terminator
		/// (or the end of the buffer).
		/// </summary>
		private int ReadFields(string buffer, int start, viMessage message, char subSep2, char escape, ArrayList fields)
		{
			StringBuilder elem = new StringBuilder();
			StringBuilder sub = new StringBuilder();
			ArrayList subs = new ArrayList();
			int i;
			for (i = start; i < buffer.Length; i++)
			{
				char c = buffer[i];
				if (escape != '\0' && c == escape && i + 1 < buffer.Length)
				{
					i++;
					elem.Append(buffer[i]);
					sub.Append(buffer[i]);
					continue;
				}
				if (c == message.SegmentSep)
					break;
				if (c == message.ElementSep)
				{
					AddField(fields, elem, sub, ref subs);
					continue;
				}
				if (c == message.SubElementSep || c == subSep2)
				{
					subs.Add(sub.ToString());
					sub.Length = 0;
				}
				else
					sub.Append(c);
				elem.Append(c);
			}
			AddField(fields, elem, sub, ref subs);
			return i;
		}

		private void AddField(ArrayList fields, StringBuilder elem, StringBuilder sub, ref ArrayList subs)
		{
			if (subs.Count > 0)
				subs.Add(sub.ToString());
			fields.Add(new viEDIElement(elem.ToString(), subs));
			elem.Length = 0;
			sub.Length = 0;
			subs = new ArrayList();
		}

		/// <summary>
		/// Tags are two or three letters or digits.
		/// </summary>
		private bool IsTag(string name)
		{
			if (name.Length < 2 || name.Length > 3)
				return false;
			foreach (char c in name)
				if (!Char.IsLetterOrDigit(c))
					return false;
			return true;
		}
	}
}
