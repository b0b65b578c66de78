using System;
using System.Text;
using bradato.parser;

namespace bradato.validation
{

	/// <summary>
	/// Plain text formatter
	/// </summary>
	public class viPlainOutputFormatter:viOutputFormatter
	{
		#region Public methods

		public viPlainOutputFormatter(string fileName)
		{
			m_fileName = fileName;
		}

		/// <summary>
		/// Create begining of output
		/// </summary>
		public override string Header(viMessage msg, viInfoList infoList)
		{
			// No header or trailer, so the output is just the item lines.
			return null;
		}
		/// <summary>
		/// Format infoItems
		/// </summary>
		public override string FormatItem(viMessage msg, viInfoItem infoItem)
		{
			// Each line carries the file name, so reports from several files can be merged.
			return m_fileName+", "+infoItem.ToString() + "\r\n";
		}

		/// <summary>
		/// Format exception
		/// </summary>
		public override string FormatException(viMessage msg, System.Exception exp)
		{
			// The message and stack trace each end with CRLF, so consecutive exceptions stay
			// separated.
			StringBuilder sb = new StringBuilder(exp.Message);
			sb.Append("\r\n");
			sb.Append("Stack Trace:\r\n");
			sb.Append(exp.StackTrace);

			return sb.ToString() + "\r\n";
		}

		/// <summary>
		/// Create end of output
		/// </summary>
		public override string Trailer(viMessage msg, viInfoList infoList)
		{
			return null;
		}
		#endregion

		private string m_fileName;
	}
}
