/*
 * Runs fixed SQL statements against the Cities$ sheet of Book1.xls through the Jet OLE DB
 * provider, obtained by invariant name from DbProviderFactories. Each method opens its own
 * connection and disposes it and the command on exit.
 */
using System;
using System.Windows.Forms;
using System.Data.Common;

namespace bradato.foundation
{
  /// <summary>
  /// This class provides abstraction for Excel documents
  /// </summary>
  public class viExcel
  {
    /// <summary>
    /// HDR=YES has the provider treat the sheet's first row as column names, which the ID, City and
    /// State columns in the queries rely on.
    /// </summary>
    private string _conString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=Book1.xls;"
    + @"ExtendedProperties=""Excel 8.0;HDR=YES;""";

    public viExcel()
    {
    }

    public void Insert()
    {
      DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.OleDb");

      using (DbConnection con = factory.CreateConnection())
      {
        con.ConnectionString = _conString;
        using (DbCommand cmd = con.CreateCommand())
        {
          // A sheet is addressed as a bracketed name with a trailing $; the values are fixed, so
          // each call appends another row with ID 4.
          cmd.CommandText = "INSERT INTO [Cities$](ID, City, State) VALUES(4,\"Tampa\",\"Florida\")";
          con.Open();
          cmd.ExecuteNonQuery();
        }
      }
    }

    public void Update()
    {
      DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.OleDb");

      using (DbConnection con = factory.CreateConnection())
      {
        con.ConnectionString = _conString;
        using (DbCommand cmd = con.CreateCommand())
        {
          cmd.CommandText = "Update [Cities$] Set City =\"Venice\" WHERE ID = 1";
          con.Open();
          cmd.ExecuteNonQuery();
        }
      }
    }

    public void Select()
    {
      DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.OleDb");

      using (DbConnection con = factory.CreateConnection())
      {
        con.ConnectionString = _conString;
        using (DbCommand cmd = con.CreateCommand())
        {
          cmd.CommandText = "SELECT ID,City,State FROM [Cities$]";
          con.Open();
          using (DbDataReader reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              // Only the ID column is printed, one value per row.
              Console.WriteLine(reader["ID"].ToString());
            }
          }
        }
      }
    }
  }
}
