// Stand-in for the Jet OLE DB provider, which Mono's System.Data.OleDb does not implement: these classes are compiled
// into the project's assembly, where they take precedence, and run the SQL on the SQLite file that Data Source names.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
  public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
  {
    public string Provider
    {
      get { return Convert.ToString(this["Provider"]); }
      set { this["Provider"] = value; }
    }

    public string DataSource
    {
      get { return Convert.ToString(this["Data Source"]); }
      set { this["Data Source"] = value; }
    }
  }

  public class OleDbConnection
  {
    public string ConnectionString { get; set; } = "";
  }

  public class OleDbParameterCollection
  {
    internal readonly List<object> Values = new List<object>();
    public void AddWithValue(string parameterName, object value) => Values.Add(value);
  }

  public class OleDbCommand
  {
    public OleDbCommand(string commandText, OleDbConnection connection)
    {
      CommandText = commandText;
      Connection = connection;
    }
    public string CommandText { get; }
    public OleDbConnection Connection { get; }
    public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();
  }

  public class OleDbDataAdapter
  {
    readonly OleDbCommand command;
    public OleDbDataAdapter(OleDbCommand selectCommand) { command = selectCommand; }

    /// <summary>Runs the command with its positional ? parameters and fills the table with the rows.</summary>
    public int Fill(DataTable dataTable)
    {
      var csb = new OleDbConnectionStringBuilder { ConnectionString = command.Connection.ConnectionString };
      using (var connection = new SqliteConnection("Data Source=" + csb.DataSource))
      using (SqliteCommand sql = connection.CreateCommand())
      {
        connection.Open();
        sql.CommandText = command.CommandText;
        foreach (object value in command.Parameters.Values) sql.Parameters.Add(new SqliteParameter { Value = value });
        return new SqliteDataAdapter(sql).Fill(dataTable);
      }
    }
  }
}
