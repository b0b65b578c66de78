using System;
using System.Collections.Generic;
using bradato.epreport;

namespace axTrans.Map
{
	/// <summary>
	/// The named values of one translator run (Input, Output, License and the task's parameters),
	/// with case-blind names, and the report item that the run fills.
	/// </summary>
	public class axInputParams
	{
		private Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private axRuntimeMode _runtimeMode = axRuntimeMode.Launch;
		private int _outputUsageCount = 0;
		private viReportItem _reportItem = new viReportItem();

		public axInputParams()
		{
		}

		/// <summary>
		/// A name given again takes the later value.
		/// </summary>
		public void Add(string name, string value)
		{
			_values[name] = value;
		}

		public bool ContainsKey(string name)
		{
			return _values.ContainsKey(name);
		}

		/// <summary>
		/// A name that was never added gives null.
		/// </summary>
		public string this[string name]
		{
			get
			{
				string value;
				return _values.TryGetValue(name, out value) ? value : null;
			}
			set
			{
				_values[name] = value;
			}
		}

		public axRuntimeMode RuntimeMode
		{
			get
			{
				return _runtimeMode;
			}
			set
			{
				_runtimeMode = value;
			}
		}

		/// <summary>
		/// How often the output was written in this run: 0 creates the output anew, more appends.
		/// </summary>
		public int OutputUsageCount
		{
			get
			{
				return _outputUsageCount;
			}
			set
			{
				_outputUsageCount = value;
			}
		}

		public viReportItem ReportItem
		{
			get
			{
				return _reportItem;
			}
		}
	}
}
