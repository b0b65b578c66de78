using System;
using System.Data.Odbc;

namespace bradato.rpttasks
{
	/// <summary>
	/// Odbc utils.
	/// </summary>
	public class viOdbcUtil
	{
		/// <summary>
		/// Connects to data source.
		/// </summary>
		/// <param name="strConnectionString">Connection string.</param>
		public static OdbcConnection Connect(string strConnectionString)
		{
			// Returns an already open connection that the caller owns and must dispose; one that
			// fails to open is disposed here.
			OdbcConnection OdbcConn = new OdbcConnection(strConnectionString);
			try
			{
				OdbcConn.Open();
			}
			catch
			{
				OdbcConn.Dispose();
				throw;
			}
			return OdbcConn;
		}

		/// <summary>
		/// Executes SQL.
		/// </summary>
		/// <param name="strConnectionString">Connection string.</param>
		/// <param name="sql">SQL statement.</param>
		public static void ExecuteSQL( string strConnectionString, string sql )
		{
			OdbcConnection OdbcConn = null;
			try
			{
				// The using block disposes the connection even when the command throws. The
				// explicit Close only runs on the normal path.
				using ( OdbcConn = Connect(strConnectionString) )
				{		
					OdbcCommand		OdbcQryCmd = new OdbcCommand(sql, OdbcConn);
					OdbcQryCmd.ExecuteNonQuery();				
					OdbcConn.Close();
				}
			}
			catch(OdbcException oe)
			{
				ShowException(oe);
			}	
		}

		/// <summary>
		/// Executes SQL with positional (?) parameters.
		/// </summary>
		/// <param name="strConnectionString">Connection string.</param>
		/// <param name="sql">SQL statement.</param>
		/// <param name="values">Parameter values in order of appearance.</param>
		public static void ExecuteSQL( string strConnectionString, string sql, params object[] values )
		{
			OdbcConnection OdbcConn = null;
			try
			{
				using ( OdbcConn = Connect(strConnectionString) )
				{		
					OdbcCommand		OdbcQryCmd = new OdbcCommand(sql, OdbcConn);
					if ( values != null )
					{
						// ODBC binds parameters by position, so the "@p" names are only labels.
						// Values must follow the order of the ? marks. A null is sent as
						// DBNull.Value so the column receives SQL NULL.
						for ( int i = 0; i < values.Length; i++ )
							OdbcQryCmd.Parameters.AddWithValue( "@p" + i, values[i] ?? DBNull.Value );
					}
					OdbcQryCmd.ExecuteNonQuery();				
					OdbcConn.Close();
				}
			}
			catch(OdbcException oe)
			{
				ShowException(oe);
			}	
		}

		/// <summary>
		/// Executes SQL.
		/// </summary>
		/// <param name="strConnectionString">Connection string.</param>
		/// <param name="sql">SQL statement.</param>
		public static bool IfSQLHasRows( string strConnectionString, string sql )
		{
			OdbcConnection OdbcConn = null;
			bool result = false;
			try
			{
				// ShowException always throws, so result is returned only when the query itself
				// succeeded.
				using ( OdbcConn = Connect(strConnectionString) )
				{		
					OdbcCommand		OdbcQryCmd = new OdbcCommand(sql, OdbcConn);
					OdbcDataReader	dr;

					using ( dr = OdbcQryCmd.ExecuteReader() )
					{
						result = dr.HasRows;
						dr.Close();
					}
					OdbcConn.Close();
				}
			}
			catch(OdbcException oe)
			{
				ShowException(oe);
			}	
			return result;
		}

		/// <summary>
		/// Shows SQL exception.
		/// </summary>
		/// <param name="exp">SQL exception.</param>
		public static void ShowException( OdbcException exp )
		{
			string strError = "";
			// Each ODBC error record adds a block of five lines. With zero records the message is
			// empty.
			for (int i = 0; i < exp.Errors.Count; i++) 
			{
				strError = strError + "Index #" + i + "\n" +
					"Message: " + exp.Errors[i].Message + "\n" +
					"Native: " + exp.Errors[i].NativeError.ToString() + "\n" +
					"Source: " + exp.Errors[i].Source + "\n" +
					"SQL: " + exp.Errors[i].SQLState + "\n";
			}
			// Always throws, so the catch blocks that call this never return normally.
			throw new Exception( strError );
		}
	}
}
