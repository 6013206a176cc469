// The host's part (ArcMap's, here the stand-in's): a map with a layer per file argument
// (.asc: raster layer, .csv: point layer), then the command that opens the panel.
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using RESETSeasonalCalculator;

static class Program
{
  static void Main(string[] args)
  {
    var app = new MxApplication();
    IMap map = ((IMxDocument)app.Document).FocusMap;
    foreach (string file in args)
    {
      if (Path.GetExtension(file) == ".csv")
      {
        map.AddLayer(new FeatureLayer(file));
        continue;
      }
      IRasterLayer layer = new RasterLayer();
      layer.CreateFromFilePath(file);
      map.AddLayer(layer);
    }
    var command = new SeasonalCalculatorCommand();
    command.OnCreate(app);
    command.OnClick();
    Application.Run(Application.OpenForms[0]);
  }
}
