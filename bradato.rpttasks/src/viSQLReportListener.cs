using System;
using bradato.epreport;
using System.Data.Odbc;
using bradato.xproc;

namespace bradato.rpttasks
{
	/// <summary>
	/// Odbc report listener.
	/// </summary>
	public class viSQLReportListener : viReportListener
	{
		private string _connection;
		private string _table;

		/// <summary>
		/// Creates object.
		/// </summary>
		/// <param name="connection">Connection string.</param>
		/// <param name="table">Table name.</param>
		public viSQLReportListener( string connection, string table ) 
		{
			_connection = connection;
			_table = table;
		}

		/// <summary>
		/// Called when some new report item is present and should be sent.
		/// </summary>
		/// <param name="reportItem">Report item.</param>
		public override void Send( viReportItem reportItem )
		{
			try
			{
				// The table must have these six columns. The ? marks are filled in this order by
				// ExecuteSQL.
				string sql = "INSERT INTO " + _table + "(MAPFILE, SOURCENAME, DESTNAME, INPUT, OUTPUT, PROCESSDATETIME)";
				string sqlVals = "VALUES(?, ?, ?, ?, ?, ?)";

				sql += sqlVals;
				viOdbcUtil.ExecuteSQL( _connection, sql,
					Text( reportItem.MapFile ),
					Text( reportItem.SourceName ),
					Text( reportItem.DestName ),
					Text( reportItem.Input ),
					Text( reportItem.Output ),
					Text( reportItem.ProcessDateTime ) );
			}
			catch( Exception ex )
			{
				// Also catches the plain Exception that viOdbcUtil raises for ODBC errors, so
				// every failure reaches the job as viJobException.
				throw new viJobException( "sqlreport execution failed.", ex );
			}
		}

		/// <summary>
		/// Every value, including the date, is sent as text in its default format. A null becomes
		/// an empty string, so no column receives SQL NULL from here.
		/// </summary>
		private static string Text( object value )
		{
			return string.Format( "{0}", value );
		}
	}
}
