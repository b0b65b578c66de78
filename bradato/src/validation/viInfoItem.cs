using System;

namespace bradato.validation
{
	/// <summary>
	/// One error, warning or information about a segment. The error codes are the X12 segment
	/// syntax error codes.
	/// </summary>
	public class viInfoItem
	{
		public const int NoErrorCode = 0;
		public const int MandatorySegmentMissing = 3;
		public const int SegmentExceedsMaxUse = 5;
		public const int SegmentHasElemErrors = 8;

		private viInfoItemType m_type;
		private string m_message;
		private string m_segmentName;
		private string m_data;
		private int m_position;
		private int m_segmentOffset;
		private string m_transactionControlNumber;
		private int m_errorCode;

		public viInfoItem(viInfoItemType type, string message, bradato.parser.viSegment segm, string transactionControlNumber, int errorCode)
		{
			m_type = type;
			m_message = message;
			m_segmentName = segm.Name;
			m_data = segm.Data;
			m_position = segm.Position;
			m_segmentOffset = segm.Offset;
			m_transactionControlNumber = transactionControlNumber;
			m_errorCode = errorCode;
		}

		public viInfoItemType Type
		{
			get { return m_type; }
		}

		public string Message
		{
			get { return m_message; }
		}

		public string SegmentName
		{
			get { return m_segmentName; }
		}

		/// <summary>
		/// Text of the segment
		/// </summary>
		public string Data
		{
			get { return m_data; }
		}

		/// <summary>
		/// Number of the segment in its message, from 1
		/// </summary>
		public int Position
		{
			get { return m_position; }
		}

		/// <summary>
		/// Character offset of the segment in the input
		/// </summary>
		public int SegmentOffset
		{
			get { return m_segmentOffset; }
		}

		public string TransactionControlNumber
		{
			get { return m_transactionControlNumber; }
		}

		public int ErrorCode
		{
			get { return m_errorCode; }
		}

		/// <summary>
		/// For example "Error, N1, 5, Segment is in data but not defined in validation schema".
		/// </summary>
		public override string ToString()
		{
			return m_type + ", " + m_segmentName + ", " + m_position + ", " + m_message;
		}
	}
}
