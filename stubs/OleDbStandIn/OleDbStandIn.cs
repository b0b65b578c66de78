// Stand-in for the Jet/Excel OLE DB provider ("System.Data.OleDb"), which can't be had here.
// The program that uses it calls OleDbStandInFactory.Register() once; it runs the statement shapes bradato.foundation.viExcel sends
// (INSERT INTO [Sheet$](cols) VALUES(...), UPDATE [Sheet$] SET c=v WHERE c=v,
// SELECT cols FROM [Sheet$]) on the workbook named by "Data Source", kept as plain text:
// a line "[Sheet]" opens a sheet, its next line holds the column names, then one row per line,
// cells separated by tabs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace OleDbStandIn
{
	public sealed class OleDbStandInFactory : DbProviderFactory
	{
		public static readonly OleDbStandInFactory Instance = new OleDbStandInFactory();

		/// <summary>
		/// Puts the stand-in into the provider table under "System.Data.OleDb". A config entry
		/// can't: DbProviderFactories lists its own OleDb provider (not implemented on Mono) before
		/// it reads the config, and skips a config entry of the same invariant name.
		/// </summary>
		public static void Register()
		{
			DbProviderFactories.GetFactoryClasses();
			FieldInfo field = typeof(DbProviderFactories).GetField("_providerTable", BindingFlags.NonPublic | BindingFlags.Static);
			DataTable table = (DataTable)field.GetValue(null);
			DataRow row = table.Rows.Find("System.Data.OleDb");
			object[] items = row.ItemArray;
			items[table.Columns["AssemblyQualifiedName"].Ordinal] = typeof(OleDbStandInFactory).AssemblyQualifiedName;
			table.Rows.Remove(row);
			table.Rows.Add(items);
		}

		public override DbConnection CreateConnection()
		{
			return new WorkbookConnection();
		}
	}

	public sealed class WorkbookConnection : DbConnection
	{
		string _connectionString = "";
		ConnectionState _state = ConnectionState.Closed;

		public override string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value ?? ""; }
		}

		public override string DataSource
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = _connectionString;
				object file;
				return builder.TryGetValue("Data Source", out file) ? (string)file : "";
			}
		}

		public override string Database { get { return DataSource; } }
		public override string ServerVersion { get { return "stand-in"; } }
		public override ConnectionState State { get { return _state; } }

		public override void Open()
		{
			if (!File.Exists(DataSource))
				throw new FileNotFoundException("Workbook not found", DataSource);
			_state = ConnectionState.Open;
		}

		public override void Close() { _state = ConnectionState.Closed; }

		protected override DbCommand CreateDbCommand()
		{
			return new WorkbookCommand(this);
		}

		/// <summary>
		/// The stub throws NotSupportedException for transactions, unlike OleDbConnection, whose
		/// BeginTransaction starts a transaction on the data source.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }
		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
	}

	public sealed class WorkbookCommand : DbCommand
	{
		static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+\[(?<sheet>[^\]$]+)\$?\]\s*\((?<cols>[^)]*)\)\s*VALUES\s*\((?<vals>.*)\)\s*$", RegexOptions.IgnoreCase);
		static readonly Regex Update = new Regex(@"^\s*UPDATE\s+\[(?<sheet>[^\]$]+)\$?\]\s+SET\s+(?<sets>.+?)\s+WHERE\s+(?<col>\w+)\s*=\s*(?<val>.+?)\s*$", RegexOptions.IgnoreCase);
		static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?<cols>.+?)\s+FROM\s+\[(?<sheet>[^\]$]+)\$?\]\s*$", RegexOptions.IgnoreCase);

		WorkbookConnection _connection;

		public WorkbookCommand(WorkbookConnection connection)
		{
			_connection = connection;
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		protected override DbConnection DbConnection
		{
			get { return _connection; }
			set { _connection = (WorkbookConnection)value; }
		}

		public override int ExecuteNonQuery()
		{
			Workbook book = Workbook.Read(OpenFile());
			Match m = Insert.Match(CommandText);
			int count = 0;
			if (m.Success)
			{
				DataTable sheet = book.Sheet(m.Groups["sheet"].Value);
				string[] cols = SplitList(m.Groups["cols"].Value), vals = SplitList(m.Groups["vals"].Value);
				if (cols.Length != vals.Length)
					throw new InvalidOperationException("Number of query values and destination fields are not the same.");
				DataRow row = sheet.NewRow();
				for (int i = 0; i < cols.Length; i++)
					row[Column(sheet, cols[i])] = Literal(vals[i]);
				sheet.Rows.Add(row);
				count = 1;
			}
			else if ((m = Update.Match(CommandText)).Success)
			{
				DataTable sheet = book.Sheet(m.Groups["sheet"].Value);
				DataColumn where = Column(sheet, m.Groups["col"].Value);
				string whereValue = Literal(m.Groups["val"].Value);
				foreach (DataRow row in sheet.Rows)
				{
					if ((string)row[where] != whereValue)
						continue;
					foreach (string set in SplitList(m.Groups["sets"].Value))
					{
						int eq = set.IndexOf('=');
						if (eq < 0)
							throw new InvalidOperationException("Syntax error in UPDATE statement.");
						row[Column(sheet, set.Substring(0, eq))] = Literal(set.Substring(eq + 1));
					}
					count++;
				}
			}
			else
				throw new InvalidOperationException("Statement not understood by the workbook stand-in: " + CommandText);
			book.Write(OpenFile());
			return count;
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			Match m = Select.Match(CommandText);
			if (!m.Success)
				throw new InvalidOperationException("Statement not understood by the workbook stand-in: " + CommandText);
			DataTable sheet = Workbook.Read(OpenFile()).Sheet(m.Groups["sheet"].Value);
			DataTable result = new DataTable(sheet.TableName);
			List<DataColumn> source = new List<DataColumn>();
			foreach (string col in SplitList(m.Groups["cols"].Value))
			{
				source.Add(Column(sheet, col));
				result.Columns.Add(col);
			}
			foreach (DataRow row in sheet.Rows)
			{
				DataRow copy = result.NewRow();
				for (int i = 0; i < source.Count; i++)
					copy[i] = row[source[i]];
				result.Rows.Add(copy);
			}
			return new DataTableReader(result);
		}

		/// <summary>
		/// The stub throws for ExecuteScalar, unlike OleDbCommand, which runs the query and returns
		/// the first column of the first row. The stub also can't run anything through
		/// ExecuteReader other than the SELECT form it parses.
		/// </summary>
		public override object ExecuteScalar() { throw new NotSupportedException(); }
		public override void Cancel() { throw new NotSupportedException(); }
		public override void Prepare() { throw new NotSupportedException(); }
		/// <summary>
		/// The stub has no parameters: creating one or reading Parameters throws, unlike
		/// OleDbCommand, which supports positional "?" parameters.
		/// </summary>
		protected override DbParameter CreateDbParameter() { throw new NotSupportedException(); }
		protected override DbParameterCollection DbParameterCollection { get { throw new NotSupportedException(); } }
		protected override DbTransaction DbTransaction { get; set; }

		string OpenFile()
		{
			if (_connection == null || _connection.State != ConnectionState.Open)
				throw new InvalidOperationException("The connection is not open.");
			return _connection.DataSource;
		}

		static DataColumn Column(DataTable sheet, string name)
		{
			DataColumn col = sheet.Columns[name.Trim().Trim('[', ']')];
			if (col == null)
				throw new InvalidOperationException("No column " + name.Trim() + " in sheet " + sheet.TableName);
			return col;
		}

		/// <summary>Splits at commas outside quotes.</summary>
		static string[] SplitList(string text)
		{
			List<string> items = new List<string>();
			char quote = '\0';
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '"' || c == '\'')
					quote = c;
				else if (c == ',')
				{
					items.Add(text.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			items.Add(text.Substring(start).Trim());
			return items.ToArray();
		}

		static string Literal(string text)
		{
			text = text.Trim();
			if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
				return text.Substring(1, text.Length - 2);
			return text;
		}
	}

	/// <summary>The sheets of one workbook file, every cell as text.</summary>
	sealed class Workbook
	{
		readonly List<DataTable> _sheets = new List<DataTable>();

		public static Workbook Read(string file)
		{
			Workbook book = new Workbook();
			DataTable sheet = null;
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					sheet = new DataTable(line.Substring(1, line.Length - 2));
					book._sheets.Add(sheet);
				}
				else if (sheet != null && sheet.Columns.Count == 0)
				{
					foreach (string name in line.Split('\t'))
						sheet.Columns.Add(name, typeof(string));
				}
				else if (sheet != null && line.Length > 0)
					sheet.Rows.Add(line.Split('\t'));
			}
			return book;
		}

		public DataTable Sheet(string name)
		{
			foreach (DataTable sheet in _sheets)
				if (string.Equals(sheet.TableName, name, StringComparison.OrdinalIgnoreCase))
					return sheet;
			throw new InvalidOperationException("The workbook has no sheet " + name);
		}

		public void Write(string file)
		{
			List<string> lines = new List<string>();
			foreach (DataTable sheet in _sheets)
			{
				lines.Add("[" + sheet.TableName + "]");
				List<string> cells = new List<string>();
				foreach (DataColumn col in sheet.Columns)
					cells.Add(col.ColumnName);
				lines.Add(string.Join("\t", cells));
				foreach (DataRow row in sheet.Rows)
					lines.Add(string.Join("\t", Array.ConvertAll(row.ItemArray, Convert.ToString)));
			}
			File.WriteAllLines(file, lines);
		}
	}
}
