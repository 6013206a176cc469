/*
 * Looks up one station's weather for one day. GetDataByStation runs a parameterized query over the
 * adapter's Connection and fills a weatherDataTable, whose five typed columns are declared here
 * and whose rows are built as weatherRow. The Connection needs its connection string set before
 * the call.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace RESETSeasonalCalculator
{
  /// <summary>
  /// Typed dataset of the weather database: table weather, a station's values for one day.
  /// </summary>
  public class weatherDB : DataSet
  {
    public weatherDB()
    {
      DataSetName = "weatherDB";
      Tables.Add(new weatherDataTable());
    }

    public class weatherDataTable : DataTable
    {
      public weatherDataTable() : base("weather")
      {
        Columns.Add("station", typeof(string));
        Columns.Add("year", typeof(int));
        Columns.Add("jday", typeof(int));
        Columns.Add("refET", typeof(double));
        Columns.Add("windRun", typeof(double));
      }

      protected override Type GetRowType()
      {
        return typeof(weatherRow);
      }

      /// <summary>
      /// Overriding both this and GetRowType makes NewRow and Fill create weatherRow objects
      /// instead of plain DataRow.
      /// </summary>
      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new weatherRow(builder);
      }
    }

    public class weatherRow : DataRow
    {
      internal weatherRow(DataRowBuilder rb) : base(rb)
      {
      }
    }
  }
}

namespace RESETSeasonalCalculator.weatherDBTableAdapters
{
  public class weatherTableAdapter
  {
    private OleDbConnection _connection = new OleDbConnection();

    public OleDbConnection Connection
    {
      get { return _connection; }
      set { _connection = value; }
    }

    /// <summary>
    /// The station's row for the year and day (jday as the caller counts it).
    /// </summary>
    public weatherDB.weatherDataTable GetDataByStation(string station, int year, int jday)
    {
      // OLE DB binds the ? placeholders by position, not by name, so the parameters below must
      // keep the order station, year, jday.
      OleDbCommand cmd = new OleDbCommand("SELECT * FROM weather WHERE station = ? AND [year] = ? AND jday = ?", Connection);
      cmd.Parameters.AddWithValue("station", station);
      cmd.Parameters.AddWithValue("year", year);
      cmd.Parameters.AddWithValue("jday", jday);
      weatherDB.weatherDataTable dataTable = new weatherDB.weatherDataTable();
      // Fill opens a closed connection and closes it again afterwards. When nothing matches, the
      // table is empty; when the database holds duplicate rows, it has several.
      new OleDbDataAdapter(cmd).Fill(dataTable);
      return dataTable;
    }
  }
}
