using System;
using System.Data.Odbc;

namespace bradato.odbctasks
{
	/// <summary> Helper methods for ODBC database access. </summary>
	public class viOdbcUtil
	{

		/// <summary> Create new ODBC connection. </summary>
		public static OdbcConnection Connect(string strConnectionString)
		{
			// The caller owns the returned open connection and must dispose it. Open throws
			// OdbcException when the connection cannot be made, after the connection is disposed.
			OdbcConnection myConnection = new OdbcConnection(strConnectionString);
			try
			{
				myConnection.Open();	// Open db connection
			}
			catch
			{
				myConnection.Dispose();
				throw;
			}

			return myConnection;
		}

		/// <summary> Execute sql statement with no results. </summary>
		public static void ExecuteSQL(string strConnectionString, string sql)
		{
			OdbcConnection myConnection = null;
			try 
			{
				// Each call opens and disposes its own connection, so no connection is held
				// between calls.
				using (myConnection = Connect(strConnectionString))
				{
					OdbcCommand myCommand = new OdbcCommand(sql, myConnection);
					myCommand.ExecuteNonQuery();
					myConnection.Close();
				}
			}
			catch (OdbcException odbcException) 
			{
			  // ShowException always throws, so an ODBC failure reaches the caller as a plain
			  // Exception instead of being swallowed.
			  ShowException(odbcException);
			} 
		}

		/// <summary> Execute sql statement and check whether it returns rows. </summary>
		public static bool IfSQLHasRows(string strConnectionString, string sql)
		{
			OdbcConnection myConnection = null;
			bool Has = false;
			try 
			{
				using (myConnection = Connect(strConnectionString))
				{
					OdbcCommand myCommand = new OdbcCommand(sql, myConnection);
					using (OdbcDataReader odbcDataReader = myCommand.ExecuteReader())
					{
						// This only checks whether at least one row exists. No row data is read.
						Has = odbcDataReader.HasRows;
						odbcDataReader.Close();
					}
					myConnection.Close();
				}
			}
			catch (OdbcException odbcException) 
			{
			  ShowException(odbcException);
			} 
			return Has;
		}

		/// <summary> Show database exceptions. </summary>
		public static void ShowException(OdbcException exp)
		{
			string exceptionMessage = "";     
			for ( int i = 0; i < exp.Errors.Count; i++ ) 
			{
				exceptionMessage += "Index #" + i + "\n" 
					+ "Message: " + exp.Errors[i].Message + "\n" 
					+ "Native: " + exp.Errors[i].NativeError.ToString() + "\n" 
					+ "Source: " + exp.Errors[i].Source + "\n" 
					+ "SQL: " + exp.Errors[i].SQLState + "\n";
			}
			// This always throws. The message has one block per ODBC error record, so two records
			// give "Index #0" and "Index #1".
			throw new Exception(exceptionMessage);
		}

	}
}
