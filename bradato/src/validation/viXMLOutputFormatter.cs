/*
 * Turns validation results into XML text that the validator joins in order: Header opens the root
 * element, FormatItem adds one element per info item, and Trailer closes the root. The only state
 * is the file name fixed at construction. Header and Trailer ignore their arguments, so they
 * return the same text for any message.
 */
using System;
using System.Text;

namespace bradato.validation
{
    /// <summary>
    /// Writes each item as one Output element under an outer xml element, one per line; values are
    /// escaped.
    /// </summary>
    public class viXMLOutputFormatter : viOutputFormatter
    {
        private string m_fileName;

        public viXMLOutputFormatter(string fileName)
        {
            m_fileName = fileName;
        }

        public override string Header(bradato.parser.viMessage msg, viInfoList infoList)
        {
            return "<xml>\r\n";
        }

        public override string FormatItem(bradato.parser.viMessage msg, viInfoItem infoItem)
        {
            // The file name given at construction is repeated in every item.
            StringBuilder builder = new StringBuilder("<Output>");
            builder.Append("<Type>");
            // Type and Position are appended in their text form without passing through Escape.
            builder.Append(infoItem.Type);
            builder.Append("</Type>");
            builder.Append("<FileName>");
            builder.Append(Escape(m_fileName));
            builder.Append("</FileName>");
            builder.Append("<SegmentName>");
            builder.Append(Escape(infoItem.SegmentName));
            builder.Append("</SegmentName>");
            builder.Append("<Data>");
            builder.Append(Escape(infoItem.Data));
            builder.Append("</Data>");
            builder.Append("<Position>");
            builder.Append(infoItem.Position);
            builder.Append("</Position>");
            builder.Append("<Message>");
            builder.Append(Escape(infoItem.Message));
            builder.Append("</Message>");
            builder.Append("</Output>");
            return builder.ToString() + "\r\n";
        }

        /// <summary>
        /// Includes the exception message and stack trace in the same Output wrapper.
        /// </summary>
        public override string FormatException(bradato.parser.viMessage msg, Exception exp)
        {
            // Unlike FormatItem, no file name or item fields appear here; an exception that was
            // never thrown has a null stack trace, which leaves StackTrace empty.
            StringBuilder builder = new StringBuilder("<Output>");
            builder.Append("<Error>");
            builder.Append(Escape(exp.Message));
            builder.Append("</Error>");
            builder.Append("<StackTrace>");
            builder.Append(Escape(exp.StackTrace));
            builder.Append("</StackTrace>");
            builder.Append("</Output>");
            return builder.ToString() + "\r\n";
        }

        public override string Trailer(bradato.parser.viMessage msg, viInfoList infoList)
        {
            return "</xml>\r\n";
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, double quote and apostrophe with
        /// entity references, so "a&lt;b" becomes "a&amp;lt;b". A null value returns null, which
        /// StringBuilder.Append adds as nothing, leaving an empty element.
        /// </summary>
        private static string Escape(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }
    }
}
