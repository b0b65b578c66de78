/*
 * Checks X12 envelope structure segment by segment: the order ISA, GS, ST, SE, GE, IEA, matching
 * control numbers between each header and its trailer, the counts carried by SE, GE and IEA, and
 * the formats of date, time and flag elements in ISA and GS. Validate updates running counters and
 * calls ChangeState, which tests the transition against a table and records control numbers.
 * PostCheck runs after the last segment to confirm the data ends on IEA. State persists between
 * calls, so one instance must see the segments in file order.
 */
using System;

namespace bradato.validation
{
    public class viX12BasicValidator : viBasicValidator
    {
        /// <summary>
        /// Segments since the latest ST, counting ST itself and, by the time SE is checked, SE too.
        /// </summary>
        private int m_SESegmentCount;
        /// <summary>
        /// Transactions in the current group: reset by GS, raised by ST, compared with GE.
        /// </summary>
        private int m_GECount;
        /// <summary>
        /// Groups in the current interchange: reset by ISA, raised by GS, compared with IEA.
        /// </summary>
        private int m_IEACount;
        /// <summary>
        /// One flag per state; once an ordering error is reported for a state, this instance
        /// reports no further ordering errors for it.
        /// </summary>
        private bool[] m_reportedMissing = new bool[7];
        /// <summary>
        /// Row is the previous state, column the next; the states are 0 start, 1 ISA, 2 GS, 3 ST, 4
        /// SE, 5 GE, 6 IEA. After SE either ST or GE may follow, after GE either GS or IEA, and
        /// only ISA may open the data or follow IEA.
        /// </summary>
        private bool[,] m_allowedStates = new bool[,]
        {
            { false, true, false, false, false, false, false },
            { false, false, true, false, false, false, false },
            { false, false, false, true, false, false, false },
            { false, false, false, false, true, false, false },
            { false, false, false, true, false, true, false },
            { false, false, true, false, false, false, true },
            { false, true, false, false, false, false, false }
        };
        /// <summary>
        /// Zero-based element index of each state's control number, -1 for the start state; SE's
        /// count is read at index 0, so its control number sits at 1.
        /// </summary>
        private int[] m_ctrlNumPosition = new int[] { -1, 12, 5, 1, 1, 1, 1 };
        /// <summary>
        /// Last control number seen per state; each trailer is compared with its header's entry.
        /// </summary>
        private string[] m_lastCtrlNum = new string[] { "-", "-", "-", "-", "-", "-", "-" };
        private int m_prevState = 0;

        public viX12BasicValidator()
        {
        }

        public override void Validate(bradato.parser.viSegment segm, viInfoList infoList)
        {
            // Every segment is counted, then ST resets the count to 1: for ST, one other segment,
            // then SE, the count reaches 3 and SE must carry 3.
            m_SESegmentCount++;
            if (segm.Name == "ST")
            {
                m_SESegmentCount = 1;
                ChangeState(3, segm, infoList);
                m_GECount++;
            }
            if (segm.Name == "SE")
            {
                ChangeState(4, segm, infoList);
                // SE needs at least two elements before its count at index 0 is compared; a count
                // that is not an integer is reported as invalid.
                if (segm.Count > 1)
                {
                    try
                    {
                        int segmentCount = int.Parse(segm[0]);
                        if (m_SESegmentCount != segmentCount)
                            infoList.AddError("Segment count is wrong", segm, viInfoItem.SegmentHasElemErrors);
                    }
                    catch (Exception)
                    {
                        infoList.AddError("Segment count is invalid", segm, viInfoItem.SegmentHasElemErrors);
                    }
                }
                else
                {
                    infoList.AddError("Missing segment count", segm, viInfoItem.SegmentHasElemErrors);
                }
            }
            if (segm.Name == "GE")
            {
                ChangeState(5, segm, infoList);
                // With no elements only the missing error is added, because the parse below is
                // skipped.
                if (segm.Count == 0)
                    infoList.AddError("Transaction count is missing", segm, viInfoItem.SegmentHasElemErrors);
                try
                {
                    if (segm.Count > 0 && m_GECount != int.Parse(segm[0]))
                        infoList.AddError("Transaction count is wrong", segm, viInfoItem.SegmentHasElemErrors);
                }
                catch (Exception)
                {
                    infoList.AddError("Transaction count is invalid", segm, viInfoItem.SegmentHasElemErrors);
                }
            }
            if (segm.Name == "GS")
            {
                ChangeState(2, segm, infoList);
                m_GECount = 0;
                m_IEACount++;
                // Fewer than five elements skips the format checks; a missing control number at
                // index 5 is reported by ChangeState.
                if (segm.Count < 5)
                {
                    infoList.AddError("Missing mandatory elements", segm, viInfoItem.SegmentHasElemErrors);
                }
                else
                {
                    // The date is checked only at length 6 or 8 and the time only at 4, 6 or 8;
                    // other lengths pass here.
                    if (segm[3].Length == 6 && !viFormatUtil.CheckDateTime(segm[3], "yyMMdd"))
                        infoList.AddError("Date and time for current segment element 4 in the wrong format [" + segm[3] + "] expected yyMMdd", segm, viInfoItem.SegmentHasElemErrors);
                    if (segm[3].Length == 8 && !viFormatUtil.CheckDateTime(segm[3], "yyyyMMdd"))
                        infoList.AddError("Date and time for current segment element 4 in the wrong format [" + segm[3] + "] expected yyyyMMdd", segm, viInfoItem.SegmentHasElemErrors);
                    if (segm[4].Length == 8 && !viFormatUtil.CheckDateTime(segm[4], "HHmmssff"))
                        infoList.AddError("Time for current segment element 5 in the wrong format [" + segm[4] + "] expected HHmmssff", segm, viInfoItem.SegmentHasElemErrors);
                    if (segm[4].Length == 6 && !viFormatUtil.CheckDateTime(segm[4], "HHmmss"))
                        infoList.AddError("Time for current segment element 5 in the wrong format [" + segm[4] + "] expected HHmmss", segm, viInfoItem.SegmentHasElemErrors);
                    if (segm[4].Length == 4 && !viFormatUtil.CheckDateTime(segm[4], "HHmm"))
                        infoList.AddError("Time for current segment element 5 in the wrong format [" + segm[4] + "] expected HHmm", segm, viInfoItem.SegmentHasElemErrors);
                }
            }
            if (segm.Name == "IEA")
            {
                ChangeState(6, segm, infoList);
                if (segm.Count == 0)
                {
                    infoList.AddError("Group count is missing", segm, viInfoItem.SegmentHasElemErrors);
                }
                else
                {
                    try
                    {
                        if (m_IEACount != int.Parse(segm[0]))
                            infoList.AddError("Group count is wrong", segm, viInfoItem.SegmentHasElemErrors);
                    }
                    catch (Exception)
                    {
                        infoList.AddError("Group count is invalid", segm, viInfoItem.SegmentHasElemErrors);
                    }
                }
            }
            if (segm.Name == "ISA")
            {
                ChangeState(1, segm, infoList);
                m_IEACount = 0;
                // The format checks run only when ISA has at least 16 elements; with fewer, only
                // the missing-elements error is added.
                if (segm.Count < 16)
                {
                    infoList.AddError("Missing mandatory elements", segm, viInfoItem.SegmentHasElemErrors);
                }
                else
                {
                    if (!viFormatUtil.CheckDateTime(segm[8], "yyMMdd"))
                        infoList.AddError("Date and time for current segment element 9 in the wrong format [" + segm[8] + "] expected yyMMdd", segm, viInfoItem.SegmentHasElemErrors);
                    if (segm.Count < 9)
                        infoList.AddError("Missing time for current segment element 10", segm, viInfoItem.SegmentHasElemErrors);
                    if (!viFormatUtil.CheckDateTime(segm[9], "HHmm"))
                        infoList.AddError("Time for current segment element 10 in the wrong format [" + segm[9] + "] expected HHmm", segm, viInfoItem.SegmentHasElemErrors);
                    // Compared as exact strings, so surrounding spaces fail.
                    if (segm[13] != "1" && segm[13] != "0")
                        infoList.AddError("Illegal boolean value in element 13. Expected [1] or [0] received [" + segm[13] + "]", segm, viInfoItem.SegmentHasElemErrors);
                    if (segm[14] != "P" && segm[14] != "T" && segm[14] != "I")
                        infoList.AddError("Unknown interchange usage indicator element 14. Expected [P], [T] or [I] received [" + segm[14] + "]", segm, viInfoItem.SegmentHasElemErrors);
                }
            }
        }

        protected override void ChangeState(int state, bradato.parser.viSegment segm, viInfoList infoList)
        {
            // A disallowed transition returns early: m_prevState stays put and no control number
            // is stored, so the next segment is judged against the last accepted state.
            if (!m_allowedStates[m_prevState, state])
            {
                if (!m_reportedMissing[state])
                {
                    infoList.AddError("Missing segment before this current segment", segm);
                    m_reportedMissing[state] = true;
                }
                return;
            }

            int position = m_ctrlNumPosition[state];
            if (position != -1)
            {
                // A missing or empty control number is stored as "", so its trailer later fails to
                // match: ST without element 1, then SE carrying 0001, reports expected [].
                if (position >= segm.Count)
                {
                    infoList.AddError("Missing control number for current segment", segm, viInfoItem.SegmentHasElemErrors);
                    m_lastCtrlNum[state] = "";
                }
                else if (segm[position] == "")
                {
                    infoList.AddError("Control number is empty for current segment", segm, viInfoItem.SegmentHasElemErrors);
                    m_lastCtrlNum[state] = "";
                }
                else
                {
                    m_lastCtrlNum[state] = segm[position];

                    bool matches;
                    // SE is matched to ST, GE to GS and IEA to ISA; headers have nothing to match.
                    if (state == 4)
                        matches = m_lastCtrlNum[3] == segm[position];
                    else if (state == 5)
                        matches = m_lastCtrlNum[2] == segm[position];
                    else if (state == 6)
                        matches = m_lastCtrlNum[1] == segm[position];
                    else
                        matches = true;

                    if (!matches)
                    {
                        string expected;
                        // State 5 takes the last branch and is compared with GS.
                        if (state == 4)
                            expected = m_lastCtrlNum[3];
                        else if (state == 6)
                            expected = m_lastCtrlNum[1];
                        else
                            expected = m_lastCtrlNum[2];

                        infoList.AddError("Control numbers do not match. Expected value [" + expected + "], actual value [" + segm[position] + "]", segm, viInfoItem.SegmentHasElemErrors);
                    }
                }
            }
            // Reached for every allowed transition, even when a control number error was added.
            m_prevState = state;
        }

        public override void PostCheck(bradato.parser.viSegment segm, viInfoList infoList)
        {
            // Data that stops anywhere but IEA, including data with no envelope segments at all,
            // is reported against the last segment.
            if (m_prevState != 6)
                infoList.AddError("Missing IEA segment as last segment", segm);
        }
    }
}
