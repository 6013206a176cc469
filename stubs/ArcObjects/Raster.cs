// Stand-in for ArcObjects (ArcGIS Desktop), which can't be had here: rasters are grids in memory,
// read from and written as ESRI ASCII grid text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geodatabase
{
  public interface IGeoDataset { IEnvelope Extent { get; } }

  public interface IRaster { }
}

namespace ESRI.ArcGIS.DataSourcesRaster
{
  public interface IRasterProps
  {
    IEnvelope Extent { get; }
    IPoint MeanCellSize();
  }

  public interface IRasterGeometryProc
  {
    void Shift(double deltaX, double deltaY, IRaster raster);
    void Rectify(string saveAsName, string format, IRaster raster);
  }

  /// <summary>A grid from its upper-left corner, row by row; NaN is NoData.</summary>
  public class Raster : IRaster, IRasterProps, IGeoDataset
  {
    public double Left, Top, CellSize;
    public readonly int Rows, Columns;
    public readonly double[] Values;

    public Raster(double left, double top, double cellSize, int rows, int columns)
    {
      Left = left; Top = top; CellSize = cellSize; Rows = rows; Columns = columns;
      Values = new double[rows * columns];
    }

    public IEnvelope Extent => new Envelope(Left, Top - Rows * CellSize, Left + Columns * CellSize, Top);

    public IPoint MeanCellSize() => new Point(CellSize, CellSize);

    public double CenterX(int index) => Left + (index % Columns + 0.5) * CellSize;

    public double CenterY(int index) => Top - (index / Columns + 0.5) * CellSize;

    /// <summary>The value of the cell that holds (x, y), NaN outside the grid.</summary>
    public double Sample(double x, double y)
    {
      int c = (int)Math.Floor((x - Left) / CellSize), r = (int)Math.Floor((Top - y) / CellSize);
      return r < 0 || c < 0 || r >= Rows || c >= Columns ? double.NaN : Values[r * Columns + c];
    }

    /// <summary>A raster on this grid whose cells are f of their centres; infinity is NoData.</summary>
    public Raster Map(Func<double, double, double> f)
    {
      var result = new Raster(Left, Top, CellSize, Rows, Columns);
      for (int i = 0; i < Values.Length; i++)
      {
        double v = f(CenterX(i), CenterY(i));
        result.Values[i] = double.IsInfinity(v) ? double.NaN : v;
      }
      return result;
    }

    public static Raster Read(string path)
    {
      string[] t = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      var h = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
      int i = 0;
      for (; char.IsLetter(t[i][0]); i += 2)
        h[t[i]] = double.Parse(t[i + 1], CultureInfo.InvariantCulture);
      double noData;
      if (!h.TryGetValue("NODATA_value", out noData)) noData = -9999;
      var r = new Raster(h["xllcorner"], h["yllcorner"] + h["nrows"] * h["cellsize"], h["cellsize"], (int)h["nrows"], (int)h["ncols"]);
      for (int k = 0; k < r.Values.Length; k++)
      {
        double v = double.Parse(t[i + k], CultureInfo.InvariantCulture);
        r.Values[k] = v == noData ? double.NaN : v;
      }
      return r;
    }

    public void Write(string path)
    {
      var s = new StringBuilder(string.Format(CultureInfo.InvariantCulture,
        "ncols {0}\nnrows {1}\nxllcorner {2}\nyllcorner {3}\ncellsize {4}\nNODATA_value -9999\n", Columns, Rows, Left, Top - Rows * CellSize, CellSize));
      for (int r = 0; r < Rows; r++)
        s.AppendLine(string.Join(" ", Values.Skip(r * Columns).Take(Columns).Select(v => double.IsNaN(v) ? "-9999" : v.ToString(CultureInfo.InvariantCulture))));
      File.WriteAllText(path, s.ToString());
    }
  }

  public class RasterGeometryProc : IRasterGeometryProc
  {
    public void Shift(double deltaX, double deltaY, IRaster raster)
    {
      var r = (Raster)raster;
      r.Left += deltaX;
      r.Top += deltaY;
    }

    /// <summary>Saves the raster at the path; every format is written as an ASCII grid here.</summary>
    public void Rectify(string saveAsName, string format, IRaster raster) => ((Raster)raster).Write(saveAsName);
  }
}
