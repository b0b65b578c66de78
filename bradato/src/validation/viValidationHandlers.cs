/*
 * Validation handlers that receive each reported info item through OnEvent and route it to an
 * output: the console, a log text box, or an error or warning list view. The list handlers keep
 * only items of their own severity, add one row per item numbered from their own counter, and
 * refresh the caption of the tab page holding the control with the current count.
 */
using System;
using System.Windows.Forms;

namespace bradato.validation
{
    /// <summary>
    /// Subclasses decide per item whether and where to show it; the base holds no state.
    /// </summary>
    public abstract class viValidationHandler
    {
        public abstract void OnEvent(viInfoItem infoItem);

        public viValidationHandler()
        {
        }
    }

    public class viValidationConsoleHandler : viValidationHandler
    {
        public viValidationConsoleHandler()
        {
        }

        public override void OnEvent(viInfoItem infoItem)
        {
            Console.WriteLine(infoItem.ToString());
        }
    }

    public class viValidationErrorListHandler : viValidationHandler
    {
        /// <summary>
        /// Numbers the rows and keeps rising even if the list is cleared elsewhere, while the tab
        /// caption uses the list's current row count.
        /// </summary>
        private int m_count = 0;
        private ListView m_listErrors = null;
        private TabPage m_container = null;

        public viValidationErrorListHandler(ListView listErrors, TabPage container)
        {
            m_listErrors = listErrors;
            m_container = container;
        }

        public override void OnEvent(viInfoItem infoItem)
        {
            if (infoItem.Type != viInfoItemType.Error)
                return;
            m_count++;
            ListViewItem item = new ListViewItem(m_count.ToString(), 0);
            item.SubItems.Add(infoItem.SegmentName);
            item.SubItems.Add(infoItem.Message);
            item.SubItems.Add(infoItem.Position.ToString());
            item.SubItems.Add(infoItem.SegmentOffset.ToString());
            // Tag keeps the segment offset as an unformatted value next to its text column.
            item.Tag = infoItem.SegmentOffset;
            item.SubItems.Add(infoItem.TransactionControlNumber);
            item.SubItems.Add(infoItem.Data);
            m_listErrors.Items.Add(item);
            m_container.Text = "Errors [" + m_listErrors.Items.Count + "]";
        }
    }

    public class viValidationEvent
    {
        public viValidationEvent()
        {
        }
    }

    public class viValidationTextBoxHandler : viValidationHandler
    {
        /// <summary>
        /// Counts every item because this handler does not filter by type; the caption shows this
        /// count.
        /// </summary>
        private int m_count = 0;
        private TextBox m_edtLog = null;
        private TabPage m_container = null;

        public viValidationTextBoxHandler(TextBox edtLog, TabPage container)
        {
            m_edtLog = edtLog;
            m_container = container;
        }

        public override void OnEvent(viInfoItem infoItem)
        {
            m_count++;
            m_edtLog.AppendText(infoItem.ToString());
            // Each item ends with a CRLF so entries stay one per line.
            m_edtLog.AppendText("\r\n");
            m_container.Text = "Output [" + m_count + "]";
        }
    }

    public class viValidationWarningListHandler : viValidationHandler
    {
        private int m_count = 0;
        private ListView m_listWarnings = null;
        private TabPage m_container = null;

        public viValidationWarningListHandler(ListView listWarnings, TabPage container)
        {
            m_listWarnings = listWarnings;
            m_container = container;
        }

        public override void OnEvent(viInfoItem infoItem)
        {
            // Builds the same columns in the same order as the error list handler.
            if (infoItem.Type != viInfoItemType.Warning)
                return;
            m_count++;
            ListViewItem item = new ListViewItem(m_count.ToString(), 0);
            item.SubItems.Add(infoItem.SegmentName);
            item.SubItems.Add(infoItem.Message);
            item.SubItems.Add(infoItem.Position.ToString());
            item.SubItems.Add(infoItem.SegmentOffset.ToString());
            item.Tag = infoItem.SegmentOffset;
            item.SubItems.Add(infoItem.TransactionControlNumber);
            item.SubItems.Add(infoItem.Data);
            m_listWarnings.Items.Add(item);
            m_container.Text = "Warnings [" + m_listWarnings.Items.Count + "]";
        }
    }
}
