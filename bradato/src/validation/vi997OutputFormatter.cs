using System;
using System.Collections;
using System.Text;
using bradato.parser;
using bradato.xproc;

namespace bradato.validation
{
	/// <summary>
	/// 997 Formatter: one functional acknowledgement group per group of the validated interchange
	/// </summary>
	public class vi997OutputFormatter : viOutputFormatter
	{
		#region Variables
		private vi997Def m_def;
		private string m_997ControlFile = "997controls.txt";
		private string m_segmSep;
		private string m_elemSep;
		private int m_segmentCount;
		// Items of the info list that the acknowledgements of earlier messages took
		private int m_itemsTaken;
		#endregion

		#region Public methods
		public vi997OutputFormatter(vi997Def def, string controlFile)
		{
			m_def = def;
			// A null or empty name keeps the default control file.
			if (controlFile != null && controlFile.Length > 0)
				m_997ControlFile = controlFile;
		}

		/// <summary>
		/// Create the whole acknowledgement: ISA, then per group GS, ST, AK1, AK2, AK3 and AK5 per
		/// transaction, AK9, SE and GE, then IEA
		/// </summary>
		public override string Header(viMessage msg, viInfoList infoList)
		{
			// With the Use flags on, the input's separators are used.
			m_segmSep = m_def.UseSegmSep ? msg.SegmentSep.ToString() : m_def.SegmSep;
			m_elemSep = m_def.UseElemSep ? msg.ElementSep.ToString() : m_def.ElemSep;
			if (m_def.UseCRLF)
				m_segmSep += "\r\n";

			StringBuilder sb = new StringBuilder();
			StringBuilder body = null;
			string ics = null;
			int groups = 0;
			viSegment gs = null;
			viSegment st = null;
			int[] counts = new int[2];
			// Only the items added since the previous message belong to this one.
			ArrayList items = new ArrayList();
			int index = 0;
			foreach (viInfoItem item in infoList)
				if (index++ >= m_itemsTaken)
					items.Add(item);
			m_itemsTaken = index;

			foreach (viSegment segm in msg)
			{
				if (segm.Name == "ISA")
					ics = AppendISA(sb, segm, msg);
				if (st != null && (segm.Name == "ST" || segm.Name == "GS" || segm.Name == "GE" || segm.Name == "IEA"))
				{
					// A transaction without SE ends before the next envelope segment.
					AppendTransaction(body, st, segm.Position - 1, items, counts);
					st = null;
				}
				if (gs != null && (segm.Name == "GS" || segm.Name == "GE" || segm.Name == "IEA"))
				{
					// GE tells how many transactions the group holds.
					AppendGroup(sb, gs, body, segm.Name == "GE" ? Element(segm, 0) : null, counts);
					gs = null;
					groups++;
				}
				if (segm.Name == "GS")
				{
					gs = segm;
					body = new StringBuilder();
					m_segmentCount = 0;
					counts = new int[2];
				}
				if (segm.Name == "ST" && gs != null)
					st = segm;
				if (segm.Name == "SE" && st != null)
				{
					AppendTransaction(body, st, segm.Position, items, counts);
					st = null;
				}
			}
			if (st != null)
				AppendTransaction(body, st, int.MaxValue, items, counts);
			if (gs != null)
			{
				AppendGroup(sb, gs, body, null, counts);
				groups++;
			}
			if (ics != null)
				Append(sb, "IEA", groups.ToString(), ics);
			return sb.ToString();
		}

		/// <summary>
		/// Format infoItems
		/// </summary>
		public override string FormatItem(viMessage msg, viInfoItem infoItem)
		{
			return null;
		}

		/// <summary>
		/// Format exception
		/// </summary>
		public override string FormatException(viMessage msg, System.Exception exp)
		{
			return null;
		}

		/// <summary>
		/// Create end of output
		/// </summary>
		public override string Trailer(viMessage msg, viInfoList infoList)
		{
			return null;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// ISA of the acknowledgement: each element takes the 997 definition's value, or where
		/// that is marked default, the value made from the received ISA with sender and receiver
		/// swapped. Gives the interchange control number.
		/// </summary>
		private string AppendISA(StringBuilder sb, viSegment isa, viMessage msg)
		{
			string ics = m_def.GetISADefault(12) ? GetNextValue("ISA", 9) : m_def.GetISAValue(12);
			string[] values = new string[17];
			values[0] = "ISA";
			for (int i = 0; i < 16; i++)
			{
				string value;
				if (i == 12) value = ics;
				else if (!m_def.GetISADefault(i)) value = m_def.GetISAValue(i);
				else if (i == 8) value = viDateTimeHelper.CurrentShortDate();
				else if (i == 9) value = viDateTimeHelper.CurrentTime();
				else if (i == 15) value = msg.SubElementSep.ToString();
				else if (i == 4) value = Element(isa, 6);
				else if (i == 5) value = Element(isa, 7);
				else if (i == 6) value = Element(isa, 4);
				else if (i == 7) value = Element(isa, 5);
				else value = Element(isa, i);
				values[i + 1] = value == null ? "" : value;
			}
			// All ISA elements stand, even empty ones.
			sb.Append(String.Join(m_elemSep, values) + m_segmSep);
			return values[13];
		}

		/// <summary>
		/// AK2, AK3 and AK5 of one transaction: the errors of its segments (positions from ST
		/// to end) reject it. counts holds the transactions received and accepted.
		/// </summary>
		private void AppendTransaction(StringBuilder body, viSegment st, int end, ArrayList items, int[] counts)
		{
			// The segments in error in segment order, each with its first item that has a code.
			SortedList segments = new SortedList();
			foreach (viInfoItem item in items)
				if (item.Type == viInfoItemType.Error && item.Position >= st.Position && item.Position <= end
					&& (!segments.Contains(item.Position) || ((viInfoItem)segments[item.Position]).ErrorCode == viInfoItem.NoErrorCode))
					segments[item.Position] = item;
			counts[0]++;
			if (segments.Count == 0)
				counts[1]++;
			if (m_def.GroupOnly)
				return;

			Append(body, "AK2", Element(st, 0), Element(st, 1));
			if (m_def.UseAK3)
				foreach (viInfoItem item in segments.Values)
				{
					// A segment error's own code, or 8: the segment has data element errors.
					int code = item.ErrorCode == viInfoItem.NoErrorCode ? viInfoItem.SegmentHasElemErrors : item.ErrorCode;
					Append(body, "AK3", item.SegmentName, (item.Position - st.Position + 1).ToString(), "", code.ToString());
				}
			// Rejected with 5: one or more segments in error.
			if (segments.Count == 0)
				Append(body, "AK5", "A");
			else
				Append(body, "AK5", "R", "5");
		}

		/// <summary>
		/// GS, ST, AK1, the transactions' lines, AK9, SE and GE of one acknowledged group. AK9 is
		/// A when all received transactions are accepted, R when none is, else P.
		/// </summary>
		private void AppendGroup(StringBuilder sb, viSegment gs, StringBuilder body, string included, int[] counts)
		{
			string gcn = m_def.GetGSDefault(5) ? GetNextValue("GS", 0) : m_def.GetGSValue(5);
			string[] values = new string[9];
			values[0] = "GS";
			for (int i = 0; i < 8; i++)
			{
				string value;
				if (i == 5) value = gcn;
				else if (!m_def.GetGSDefault(i)) value = m_def.GetGSValue(i);
				else if (i == 0) value = "FA";
				else if (i == 1) value = Element(gs, 2);
				else if (i == 2) value = Element(gs, 1);
				else if (i == 3) value = viDateTimeHelper.CurrentLongDate();
				else if (i == 4) value = viDateTimeHelper.CurrentTime();
				else value = Element(gs, i);
				values[i + 1] = value == null ? "" : value;
			}
			sb.Append(String.Join(m_elemSep, values) + m_segmSep);

			string tcn = GetNextValue("ST", 4);
			Append(sb, "ST", "997", tcn);
			Append(sb, "AK1", Element(gs, 0), Element(gs, 5));
			sb.Append(body.ToString());
			string ack = counts[1] == counts[0] ? "A" : (counts[1] == 0 ? "R" : "P");
			if (included == null || included.Length == 0)
				included = counts[0].ToString();
			Append(sb, "AK9", ack, included, counts[0].ToString(), counts[1].ToString());
			Append(sb, "SE", (m_segmentCount + 1).ToString(), tcn);
			Append(sb, "GE", "1", gcn);
		}

		/// <summary>
		/// One segment; empty elements at its end are left out. m_segmentCount counts the
		/// segments of the group being made, for its SE.
		/// </summary>
		private void Append(StringBuilder sb, params string[] elements)
		{
			int count = elements.Length;
			while (count > 1 && (elements[count - 1] == null || elements[count - 1].Length == 0))
				count--;
			sb.Append(String.Join(m_elemSep, elements, 0, count) + m_segmSep);
			m_segmentCount++;
		}

		private string Element(viSegment segm, int index)
		{
			return index < segm.Count ? segm[index] : "";
		}

		/// <summary>
		/// Get sequence numbers for 997
		/// </summary>
		private string GetNextValue(string strSeq, int width)
		{
			viSequence seq = new viSequence();
			seq.SequenceFile = m_997ControlFile;
			return seq.GetNextValue(strSeq, width);
		}
		#endregion
	}
}
