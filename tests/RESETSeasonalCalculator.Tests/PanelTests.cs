extern alias app;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using Mono.Data.Sqlite;
using RESETSeasonalCalculator;
using Xunit;

// The panel as the command opens it in ArcMap (the stand-in), on a 100 x 100 m map: RESET rasters of 10 m cells,
// stations A-D at cell centres, station E without weather data.
public class PanelTests : IDisposable
{
  readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
  readonly IMap map;
  readonly CP cp;

  public PanelTests()
  {
    Directory.CreateDirectory(dir);
    File.WriteAllText(Path.Combine(dir, "stations.csv"), "NAME,X,Y\nA,5,95\nB,95,95\nC,5,5\nD,95,5\nE,45,45\n");
    // s1 spans 0 to 100 on both axes; s2, shifted by one cell, spans 10 to 110, so they overlap in
    // 9 x 9 cells; both hold 4 everywhere.
    Raster("s1", 0, 4);
    Raster("s2", 10, 4);
    using (var db = new SqliteConnection("Data Source=" + Path.Combine(dir, "weather.mdb")))
    {
      db.Open();
      var sql = db.CreateCommand();
      // Stations A to D each get days 152 to 156 of 2004 with refET 0.2 and a wind run of 100,
      // 200, 300 or 400; E gets no rows.
      sql.CommandText = "CREATE TABLE weather (station TEXT, year INTEGER, jday INTEGER, refET REAL, windRun REAL);" +
        "WITH RECURSIVE d(j) AS (SELECT 152 UNION ALL SELECT j + 1 FROM d WHERE j < 156), t(s, w) AS (VALUES ('A', 100), ('B', 200), ('C', 300), ('D', 400))" +
        "INSERT INTO weather SELECT s, 2004, j, 0.2, w FROM d, t";
      sql.ExecuteNonQuery();
    }
    var application = new MxApplication();
    map = ((IMxDocument)application.Document).FocusMap;
    map.AddLayer(new FeatureLayer(Path.Combine(dir, "stations.csv")));
    foreach (string name in new[] { "s1", "s2" })
    {
      IRasterLayer layer = new RasterLayer();
      layer.CreateFromFilePath(Path.Combine(dir, name + ".asc"));
      map.AddLayer(layer);
    }
    var command = new SeasonalCalculatorCommand();
    command.OnCreate(application);
    command.OnClick();
    // OnClick shows a new panel, so the last open form is the one this test owns and Dispose
    // closes.
    cp = (CP)Application.OpenForms.Cast<Form>().Last();
    Field<ComboBox>("cmbPtTheme").Text = "stations";
    Field<TextBox>("txtOutdir").Text = dir;
    var csb = new app::System.Data.OleDb.OleDbConnectionStringBuilder();
    csb.Provider = "Microsoft.Jet.OLEDB.4.0";
    csb.DataSource = Path.Combine(dir, "weather.mdb");
    cp.WeatherTA.Connection.ConnectionString = csb.ConnectionString;
  }

  public void Dispose() => cp.Close();

  void Raster(string name, double origin, double value) =>
    File.WriteAllText(Path.Combine(dir, name + ".asc"), string.Format("ncols 10\nnrows 10\nxllcorner {0}\nyllcorner {0}\ncellsize 10\n", origin) +
      string.Concat(Enumerable.Repeat(string.Join(" ", Enumerable.Repeat(value, 10)) + "\n", 10)));

  /// <summary>
  /// Reflection ties these helpers to CP's private member names; renaming a control or handler
  /// breaks them at run time, not at compile time.
  /// </summary>
  T Field<T>(string name) => (T)typeof(CP).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cp);

  void Call(string method, params object[] args) => typeof(CP).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cp, args);

  Raster Layer(string name) => (Raster)((IRasterLayer)ArcGIS_utils.GetLayer(map, name)).Raster;

  void SetExtent(int index)
  {
    // Index 0 is "Display" and index 1 is s1, so SetExtent(1) takes s1's 0 to 100 square.
    Field<ComboBox>("cmbExtent").SelectedIndex = index;
    Call("bSetCurrentExtent_Click", null, EventArgs.Empty);
  }

  void BuildSingle(string date, string type)
  {
    Field<TextBox>("txtSingleDate").Text = date;
    Field<ComboBox>("cmbSingleWeatherType").Text = type;
    Call("bBuildSingle_Click", null, EventArgs.Empty);
  }

  void AddRow(string raster, DateTime date)
  {
    var grid = Field<SourceGrid.Grid>("grdGroupRast");
    int row = grid.RowsCount - 1;
    grid[row, 1].Value = raster;
    grid[row, 2].Value = date;
    // The handler runs once both the raster and the date cells are set, as after editing the date
    // column.
    Call("grdEditEnded", new SourceGrid.CellContext(grid, new SourceGrid.Position(row, 2)), EventArgs.Empty);
  }

  [Fact]
  public void OpenListsTheMapsLayers()
  {
    Assert.Equal(new object[] { "stations" }, Field<ComboBox>("cmbPtTheme").Items.Cast<object>());
    Assert.Equal(new object[] { "s1", "s2" }, Field<ComboBox>("cmbAlignTarget").Items.Cast<object>());
    Assert.Equal(new object[] { "Display", "s1", "s2" }, Field<ComboBox>("cmbExtent").Items.Cast<object>());
    Assert.Equal("10", Field<TextBox>("txtCellSize").Text);
    Assert.Equal("new", Field<SourceGrid.Grid>("grdGroupRast")[1, 0].Value);
  }

  [Fact]
  public void WeatherTableFindsAStationsDay()
  {
    weatherDB.weatherDataTable found = cp.WeatherTA.GetDataByStation("B", 2004, 153);
    Assert.Equal(200.0, ((weatherDB.weatherRow)found.Rows[0])["windRun"]);
    Assert.Equal(0, cp.WeatherTA.GetDataByStation("E", 2004, 153).Rows.Count);
  }

  [Fact]
  public void SetExtentIsTheInterpolationsExtentAndKrigeShowsTheSemiVariogram()
  {
    SetExtent(1);
    BuildSingle("6/1/2004", "Wind");
    // June 1, 2004 is day 153 of that leap year, hence the layer name.
    Assert.Equal(0, Layer("S_153_2004").Extent.XMin);
    Assert.Equal(100, Layer("S_153_2004").Extent.YMax);
    Field<ComboBox>("cmbInterp").Text = "Krige";
    Assert.True(Field<ComboBox>("cmbSemiVariogram").Visible);
  }

  [Fact]
  public void GridRowsAreAddedAndDeleted()
  {
    AddRow("s1", new DateTime(2004, 6, 1));
    AddRow("s2", new DateTime(2004, 6, 5));
    var grid = Field<SourceGrid.Grid>("grdGroupRast");
    // Row 0 is the header, rows 1 and 2 hold the two entries, and row 3 is the fresh "new" row.
    Assert.Equal("new", grid[3, 0].Value);
    grid[1, 1].Select = true;
    Call("grdKeyUp", null, new KeyEventArgs(Keys.Delete));
    Assert.Equal("s2", grid[1, 1].Value);
    Assert.Equal("new", grid[2, 0].Value);
  }

  [Fact]
  public void InterpolateSumsTheDaysOfConstantRasters()
  {
    SetExtent(1);
    AddRow("s1", new DateTime(2004, 6, 1));
    AddRow("s2", new DateTime(2004, 6, 5));
    Call("bInterpolate_Click", null, EventArgs.Empty);
    Assert.All(Enumerable.Range(152, 5), day => Assert.True(File.Exists(Path.Combine(dir, "S_" + day))));
    double[] sum = Layer("Reset Sum").Values.Where(v => !double.IsNaN(v)).ToArray();
    // The sum only has values where s1 and s2 overlap: 9 x 9 = 81 cells, each expected to be 16,
    // four times the constant 4.
    Assert.Equal(81, sum.Length);
    Assert.All(sum, v => Assert.Equal(4 * 4.0, v, 6));
  }

  [Theory]
  [InlineData("IDW")]
  [InlineData("Krige")]
  public void BuildSingleInterpolatesTheStationsValues(string interpolation)
  {
    SetExtent(1);
    Field<ComboBox>("cmbInterp").Text = interpolation;
    BuildSingle("6/1/2004", "Reference ET");
    // Every station has refET 0.2, so both methods should give 0.2 * 25.4 = 5.08 in every cell.
    Assert.All(Layer("S_153_2004").Values, v => Assert.Equal(0.2 * 25.4, v, 4));
    BuildSingle("6/2/2004", "Wind");
    Raster wind = Layer("S_154_2004");
    // Cells 0, 9, 90 and 99 are the grid's corners, whose centres are exactly where A, B, C and D
    // stand, so they return those stations' wind runs.
    Assert.Equal(new[] { 100.0, 200, 300, 400 }, new[] { 0, 9, 90, 99 }.Select(i => Math.Round(wind.Values[i], 6)));
  }

  [Fact]
  public void AStationWithoutDataKeepsZeroAndIsLeftOut()
  {
    SetExtent(1);
    BuildSingle("6/1/2004", "Wind");
    DataTable stations = ((FeatureClass)((IFeatureLayer)ArcGIS_utils.GetLayer(map, "stations")).FeatureClass).Table;
    Assert.Equal(0.0, stations.Select("NAME = 'E'")[0]["InterpVal"]);
    // Cell 54 is row 5, column 4, centred on (45, 45) where E stands; its value must come from A
    // to D alone.
    Assert.InRange(Layer("S_153_2004").Values[54], 100, 400);
  }

  [Fact]
  public void AlignMovesTheTargetOntoTheSourcesCorner()
  {
    Field<ComboBox>("cmbAlignTarget").Text = "s2";
    Field<ComboBox>("cmbAlignSource").Text = "s1";
    Call("bAlignRasters_Click", null, EventArgs.Empty);
    Raster shifted = Layer("s2 Shifted");
    Assert.Equal(0, shifted.Extent.XMin);
    Assert.Equal(100, shifted.Extent.YMax);
    // Besides adding the shifted layer, the align saves the shifted raster beside the target's
    // file.
    Assert.True(File.Exists(Path.Combine(dir, "s2.asc_S")));
  }

  [Fact]
  public void HelpFileIsTheChmBesideTheAssembly()
  {
    Assert.StartsWith("file://", cp.HelpFile);
    Assert.True(File.Exists(cp.HelpFile.Substring("file://".Length)));
  }

  // The message box is closed by a timer of the test; Mono's box keeps its text in msgbox_text.
  string Interpolate()
  {
    string shown = null;
    var timer = new Timer { Interval = 100 };
    // The message box is modal, so the handler call below does not return until this tick, running
    // in its message loop, closes the box; shown stays null if no box opens.
    timer.Tick += (s, e) =>
    {
      Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is CP));
      if (box == null) return;
      shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
      box.Close();
    };
    timer.Start();
    Call("bInterpolate_Click", null, EventArgs.Empty);
    timer.Stop();
    return shown;
  }

  [Fact]
  public void InterpolateStopsWithoutTwoRastersOrTheOutputDir()
  {
    AddRow("s1", new DateTime(2004, 6, 1));
    Assert.Equal("At least two rasters are needed in the list.", Interpolate());
    AddRow("s2", new DateTime(2004, 6, 5));
    string missing = Path.Combine(dir, "missing");
    Field<TextBox>("txtOutdir").Text = missing;
    Assert.Equal(missing + " does not exist.", Interpolate());
    // A stopped run adds no layer: the map keeps its three layers.
    Assert.Equal(3, map.LayerCount);
  }
}
