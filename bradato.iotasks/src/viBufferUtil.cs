using System;
using System.Collections;
using System.Text;

namespace bradato.iotasks
{
	/// <summary>
	/// Text searches and EDI envelope splitting on one buffer. Bytes map one to one onto chars
	/// (ISO-8859-1), so each split piece keeps the exact bytes of its source.
	/// </summary>
	internal class viBufferUtil
	{
		private static readonly Encoding _latin1 = Encoding.GetEncoding(28591);
		private string _text;

		public viBufferUtil(viBuffer buffer)
		{
			_text = _latin1.GetString(buffer.ToBytes());
		}

		/// <summary>
		/// One buffer named name per envelope, from the segment tagged start through the end of
		/// the next segment tagged end, e.g. ("ISA", "IEA") for X12 interchanges. The segment
		/// terminator of X12 tags is read from ISA (its 106th char), else it is ~; that of EDIFACT
		/// tags (UN..) from UNA (its 9th char), else it is '.
		/// </summary>
		public ArrayList Split(string start, string end, string name)
		{
			ArrayList result = new ArrayList();
			bool edifact = start.StartsWith("UN");
			char terminator = edifact ? '\'' : '~';
			int header = _text.IndexOf(edifact ? "UNA" : "ISA");
			int offset = edifact ? 8 : 105;
			if (header > -1 && _text.Length > header + offset)
				terminator = _text[header + offset];

			int pieceStart = -1;
			int pos = 0;
			while (pos < _text.Length)
			{
				int segmentEnd = _text.IndexOf(terminator, pos);
				segmentEnd = segmentEnd == -1 ? _text.Length : segmentEnd + 1;
				// skip line breaks or blanks between segments
				while (pos < segmentEnd && char.IsWhiteSpace(_text[pos]))
					pos++;
				string tag = SegmentTag(pos);
				if (tag == start && pieceStart == -1)
					pieceStart = pos;
				else if (tag == end && pieceStart > -1)
				{
					byte[] piece = _latin1.GetBytes(_text.Substring(pieceStart, segmentEnd - pieceStart));
					result.Add(new viByteBuffer(piece, name));
					pieceStart = -1;
				}
				pos = segmentEnd;
			}
			return result;
		}

		private string SegmentTag(int pos)
		{
			int tagEnd = pos;
			while (tagEnd < _text.Length && char.IsLetterOrDigit(_text[tagEnd]))
				tagEnd++;
			return _text.Substring(pos, tagEnd - pos);
		}

		public bool StartsWith(string text)
		{
			return !string.IsNullOrEmpty(text) && _text.StartsWith(text, StringComparison.Ordinal);
		}

		public bool EndsWith(string text)
		{
			return !string.IsNullOrEmpty(text) && _text.EndsWith(text, StringComparison.Ordinal);
		}

		/// <summary>
		/// True if text stands between the first from and the next to after it; an unset from or
		/// to means the start or the end of the buffer, one that is not found gives false.
		/// </summary>
		public bool Contains(string text, string from, string to)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			int begin = string.IsNullOrEmpty(from) ? 0 : _text.IndexOf(from, StringComparison.Ordinal);
			if (begin == -1)
				return false;
			begin += from == null ? 0 : from.Length;
			int finish = string.IsNullOrEmpty(to) ? _text.Length : _text.IndexOf(to, begin, StringComparison.Ordinal);
			if (finish == -1)
				return false;
			return _text.IndexOf(text, begin, finish - begin, StringComparison.Ordinal) > -1;
		}
	}
}
