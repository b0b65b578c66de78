using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using axTrans.Map;
using axTrans.Exceptions;

namespace axTrans.Core
{
	/// <summary>
	/// One translation: RunInput reads the input into a table, RunOutput writes it through the map,
	/// and the records it could not write stay in the exception lists.
	/// </summary>
	public class axTranslatorJob
	{
		private List<axExpList> _exceptions = new List<axExpList>();

		public axTranslatorJob()
		{
		}

		public int ExceptionCount
		{
			get
			{
				return _exceptions.Count;
			}
		}

		public axExpList GetExceptionList(int index)
		{
			return _exceptions[index];
		}

		/// <summary>
		/// Reads INPUT: an ODBC connection string (it holds "DSN=" and no backslash) gives the rows of
		/// the map's query, with the map properties of its params bound to the ? marks; any other
		/// value is a delimited text file whose lines give the map's input fields in order.
		/// </summary>
		public axIDFTable RunInput(axInputParams parms, axMap map)
		{
			string input = parms["INPUT"];
			axIDFTable table = new axIDFTable();
			if (input.IndexOf("DSN=") > -1 && input.IndexOf('\\') == -1)
			{
				using (OdbcConnection connection = new OdbcConnection(input))
				{
					connection.Open();
					OdbcCommand command = new OdbcCommand(map.Query, connection);
					foreach (string name in map.QueryParams)
						command.Parameters.AddWithValue(name, map.Properties[name]);
					using (OdbcDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							Dictionary<string, string> record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
							for (int i = 0; i < reader.FieldCount; i++)
							{
								if (!reader.IsDBNull(i))
									record[reader.GetName(i)] = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
							}
							table.Add(record);
						}
					}
				}
				parms.ReportItem.SetInputReport(map.FileName, "ODBC", new OdbcConnectionStringBuilder(input).Dsn);
			}
			else
			{
				foreach (string line in File.ReadAllLines(input))
				{
					string[] values = line.Split(new string[] { map.InputDelimiter }, StringSplitOptions.None);
					Dictionary<string, string> record = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					for (int i = 0; i < values.Length && i < map.InputFields.Count; i++)
						record[map.InputFields[i]] = values[i];
					table.Add(record);
				}
				parms.ReportItem.SetInputReport(map.FileName, "File", input);
			}
			return table;
		}

		/// <summary>
		/// Writes a line of the map's output fields per record to OUTPUT (into a folder under the
		/// input's file name), creating it when OutputUsageCount is 0 and appending after. A record
		/// that lacks a mapped field is not written but listed.
		/// </summary>
		public void RunOutput(axInputParams parms, axMap map, axIDFTable table)
		{
			string output = parms["OUTPUT"];
			if (output == null || output.Length == 0) throw new Exception("Output property is invalid.");
			if (Directory.Exists(output)) output = Path.Combine(output, Path.GetFileName(parms["INPUT"]));

			using (StreamWriter writer = new StreamWriter(output, parms.OutputUsageCount > 0))
			{
				for (int n = 0; n < table.Count; n++)
				{
					axExpList errors = new axExpList(n + 1);
					string[] values = new string[map.OutputFields.Count];
					for (int i = 0; i < values.Length; i++)
					{
						axMapField field = map.OutputFields[i];
						if (field.Property.Length > 0)
							values[i] = map.Properties[field.Property];
						else if (!table[n].TryGetValue(field.Name, out values[i]))
							errors.Add("field '" + field.Name + "' is missing");
					}
					if (errors.Count > 0)
						_exceptions.Add(errors);
					else
						writer.WriteLine(string.Join(map.OutputDelimiter, values));
				}
			}
			parms.OutputUsageCount++;
			parms.ReportItem.SetOutputReport(map.FileName, "File", output);
		}
	}
}
