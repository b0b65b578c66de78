using System;
using System.Collections.Generic;

namespace axTrans.Map
{
	/// <summary>
	/// A loaded map (see axMapFile): its properties, the input side that reads each line of a
	/// delimited text file, or each row of the query, into named fields, and the output side that
	/// writes chosen fields as delimited text.
	/// </summary>
	public class axMap
	{
		private string _fileName;
		private Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private string _inputDelimiter = ",";
		private List<string> _inputFields = new List<string>();
		private string _query = "";
		private List<string> _queryParams = new List<string>();
		private string _outputDelimiter = ",";
		private List<axMapField> _outputFields = new List<axMapField>();

		public axMap(string fileName)
		{
			_fileName = fileName;
		}

		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		/// <summary>
		/// Named values, case-blind, that output fields and query parameters read.
		/// </summary>
		public Dictionary<string, string> Properties
		{
			get
			{
				return _properties;
			}
		}

		public string InputDelimiter
		{
			get
			{
				return _inputDelimiter;
			}
			set
			{
				_inputDelimiter = value;
			}
		}

		/// <summary>
		/// Names of a delimited line's values, in their order.
		/// </summary>
		public List<string> InputFields
		{
			get
			{
				return _inputFields;
			}
		}

		/// <summary>
		/// SQL run on an ODBC input; its columns become the fields.
		/// </summary>
		public string Query
		{
			get
			{
				return _query;
			}
			set
			{
				_query = value;
			}
		}

		/// <summary>
		/// The properties bound, in order, to the query's ? parameters.
		/// </summary>
		public List<string> QueryParams
		{
			get
			{
				return _queryParams;
			}
		}

		public string OutputDelimiter
		{
			get
			{
				return _outputDelimiter;
			}
			set
			{
				_outputDelimiter = value;
			}
		}

		public List<axMapField> OutputFields
		{
			get
			{
				return _outputFields;
			}
		}
	}
}
