using System;

namespace bradato.validation
{
	/// <summary>
	/// Checks EDIFACT envelope order, counts and control references, as viX12BasicValidator does
	/// for X12. States: 1 UNB, 2 UNG, 3 UNH, 4 UNT, 5 UNE, 6 UNZ. Groups (UNG/UNE) are optional.
	/// </summary>
	public class viEdifactBasicValidator : viBasicValidator
	{
		private int m_UNTSegmentCount;
		private int m_UNECount;
		private int m_UNZCount;
		/// <summary>
		/// Messages in the interchange: UNZ counts them when the interchange has no groups.
		/// </summary>
		private int m_UNZMessageCount;
		private bool[] m_reportedMissing = new bool[7];
		/// <summary>
		/// Row is the previous state, column the next. UNB leads to UNG or UNH, UNT to UNH, UNE or
		/// UNZ, UNE to UNG or UNZ, and UNZ to UNB.
		/// </summary>
		private bool[,] m_allowedStates = new bool[,]
		{
			{ false, true, false, false, false, false, false },
			{ false, false, true, true, false, false, false },
			{ false, false, false, true, false, false, false },
			{ false, false, false, false, true, false, false },
			{ false, false, false, true, false, true, true },
			{ false, false, true, false, false, false, true },
			{ false, true, false, false, false, false, false }
		};
		/// <summary>
		/// Element index holding each state's control reference.
		/// </summary>
		private int[] m_ctrlNumPosition = new int[] { -1, 4, 4, 0, 1, 1, 1 };
		private string[] m_lastCtrlNum = new string[] { "-", "-", "-", "-", "-", "-", "-" };
		private int m_prevState = 0;
		private bool m_groupOpen = false;

		public viEdifactBasicValidator()
		{
		}

		public override void Validate(bradato.parser.viSegment segm, viInfoList infoList)
		{
			// UNH resets the count to 1 so the UNT count includes both UNH and UNT.
			m_UNTSegmentCount++;
			if (segm.Name == "UNB")
			{
				ChangeState(1, segm, infoList);
				m_UNZCount = 0;
				m_UNZMessageCount = 0;
			}
			if (segm.Name == "UNG")
			{
				ChangeState(2, segm, infoList);
				m_UNECount = 0;
				m_UNZCount++;
			}
			if (segm.Name == "UNH")
			{
				m_UNTSegmentCount = 1;
				ChangeState(3, segm, infoList);
				m_UNECount++;
				m_UNZMessageCount++;
			}
			if (segm.Name == "UNT")
			{
				ChangeState(4, segm, infoList);
				CheckCount(m_UNTSegmentCount, "Segment count", segm, infoList);
			}
			if (segm.Name == "UNE")
			{
				ChangeState(5, segm, infoList);
				CheckCount(m_UNECount, "Message count", segm, infoList);
			}
			if (segm.Name == "UNZ")
			{
				ChangeState(6, segm, infoList);
				// UNZ counts the groups, or the messages when there are no groups.
				CheckCount(m_UNZCount > 0 ? m_UNZCount : m_UNZMessageCount, "Control count", segm, infoList);
			}
		}

		/// <summary>
		/// The trailer's first element must hold the count.
		/// </summary>
		private void CheckCount(int count, string what, bradato.parser.viSegment segm, viInfoList infoList)
		{
			if (segm.Count == 0 || segm[0] == "")
				infoList.AddError("Missing " + what.ToLower(), segm, viInfoItem.SegmentHasElemErrors);
			else
			{
				try
				{
					if (count != int.Parse(segm[0]))
						infoList.AddError(what + " is wrong", segm, viInfoItem.SegmentHasElemErrors);
				}
				catch (Exception)
				{
					infoList.AddError(what + " is invalid", segm, viInfoItem.SegmentHasElemErrors);
				}
			}
		}

		protected override void ChangeState(int state, bradato.parser.viSegment segm, viInfoList infoList)
		{
			// A disallowed transition is reported once per state and leaves the previous state.
			// After UNT, an open group must close with UNE before UNZ.
			bool allowed = m_allowedStates[m_prevState, state];
			if (m_prevState == 4 && (state == 5 || state == 6))
				allowed = (state == 5) == m_groupOpen;
			if (!allowed)
			{
				if (!m_reportedMissing[state])
				{
					infoList.AddError("Missing segment before this current segment", segm);
					m_reportedMissing[state] = true;
				}
				return;
			}

			int position = m_ctrlNumPosition[state];
			if (position >= segm.Count)
			{
				infoList.AddError("Missing control reference for current segment", segm, viInfoItem.SegmentHasElemErrors);
				m_lastCtrlNum[state] = "";
			}
			else if (segm[position] == "")
			{
				infoList.AddError("Control reference is empty for current segment", segm, viInfoItem.SegmentHasElemErrors);
				m_lastCtrlNum[state] = "";
			}
			else
			{
				m_lastCtrlNum[state] = segm[position];
				// Trailers repeat their header's reference: UNT matches UNH, UNE matches UNG, UNZ
				// matches UNB.
				if (state >= 4)
				{
					string expected = m_lastCtrlNum[7 - state];
					if (expected != segm[position])
						infoList.AddError("Control references do not match. Expected value [" + expected + "], actual value [" + segm[position] + "]", segm, viInfoItem.SegmentHasElemErrors);
				}
			}
			if (state == 2 || state == 5)
				m_groupOpen = state == 2;
			m_prevState = state;
		}

		/// <summary>
		/// The last accepted segment must be UNZ, otherwise the interchange is reported as
		/// unterminated.
		/// </summary>
		public override void PostCheck(bradato.parser.viSegment segm, viInfoList infoList)
		{
			if (m_prevState != 6)
				infoList.AddError("Missing UNZ segment as last segment", segm);
		}
	}
}
