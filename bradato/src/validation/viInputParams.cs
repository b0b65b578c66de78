using System.Collections;
using bradato.epreport;

namespace bradato.validation
{
	/// <summary>
	/// Named parameters of a validation run ("Input", "Output", "OutputFormat", "License", ...); a
	/// key that was never set reads as an empty string. ReportItem collects what the run read and
	/// wrote.
	/// </summary>
	public class viInputParams
	{
		private Hashtable m_params = new Hashtable();
		private viReportItem m_reportItem = new viReportItem();

		public viInputParams()
		{
		}

		public string this[string key]
		{
			get
			{
				string value = (string)m_params[key];
				return value == null ? "" : value;
			}
			set { m_params[key] = value; }
		}

		public viReportItem ReportItem
		{
			get { return m_reportItem; }
		}
	}
}
