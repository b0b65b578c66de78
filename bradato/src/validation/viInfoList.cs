using System;
using System.Collections;

namespace bradato.validation
{
	/// <summary>
	/// The items a validation produces, handed to each registered handler as they come. With
	/// suppressMultipleNotifications only the first item about a segment is kept; items about no
	/// segment (an unreadable input, a parser error) are all kept.
	/// </summary>
	public class viInfoList : IEnumerable
	{
		private bool m_suppressMultipleNotifications;
		private ArrayList m_items = new ArrayList();
		private ArrayList m_handlers = new ArrayList();
		private bool m_interchangeError = false;
		private string m_interchangeControlNumber = "";
		private string m_groupControlNumber = "";
		private string m_transactionControlNumber = "";

		public viInfoList(bool suppressMultipleNotifications)
		{
			m_suppressMultipleNotifications = suppressMultipleNotifications;
		}

		public void AddHandler(viValidationHandler handler)
		{
			m_handlers.Add(handler);
		}

		public void AddError(string message, bradato.parser.viSegment segm)
		{
			AddError(message, segm, viInfoItem.NoErrorCode);
		}

		/// <summary>
		/// An error on the ISA or IEA segment is an interchange error.
		/// </summary>
		public void AddError(string message, bradato.parser.viSegment segm, int errorCode)
		{
			if (segm.Name == "ISA" || segm.Name == "IEA")
				m_interchangeError = true;
			Add(new viInfoItem(viInfoItemType.Error, message, segm, m_transactionControlNumber, errorCode));
		}

		public void AddWarning(string message, bradato.parser.viSegment segm)
		{
			Add(new viInfoItem(viInfoItemType.Warning, message, segm, m_transactionControlNumber, viInfoItem.NoErrorCode));
		}

		private void Add(viInfoItem item)
		{
			if (m_suppressMultipleNotifications && item.SegmentName.Length > 0)
				foreach (viInfoItem other in m_items)
					if (other.SegmentOffset == item.SegmentOffset && other.SegmentName == item.SegmentName)
						return;
			m_items.Add(item);
			foreach (viValidationHandler handler in m_handlers)
				handler.OnEvent(item);
		}

		/// <summary>
		/// Drops the items, the interchange error and the control numbers; the handlers stay.
		/// </summary>
		public void Clear()
		{
			m_items.Clear();
			m_interchangeError = false;
			m_interchangeControlNumber = "";
			m_groupControlNumber = "";
			m_transactionControlNumber = "";
		}

		public bool HasErrors
		{
			get { return Has(viInfoItemType.Error); }
		}

		public bool HasWarnings
		{
			get { return Has(viInfoItemType.Warning); }
		}

		private bool Has(viInfoItemType type)
		{
			foreach (viInfoItem item in m_items)
				if (item.Type == type)
					return true;
			return false;
		}

		public bool InterchangeError
		{
			get { return m_interchangeError; }
		}

		/// <summary>
		/// Set on each ISA; a new interchange starts without the interchange error of the one before.
		/// </summary>
		public string InterchangeControlNumber
		{
			get { return m_interchangeControlNumber; }
			set { m_interchangeControlNumber = value; m_interchangeError = false; }
		}

		public string GroupControlNumber
		{
			get { return m_groupControlNumber; }
			set { m_groupControlNumber = value; }
		}

		/// <summary>
		/// Given to each item added from now on.
		/// </summary>
		public string TransactionControlNumber
		{
			get { return m_transactionControlNumber; }
			set { m_transactionControlNumber = value; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}
	}
}
