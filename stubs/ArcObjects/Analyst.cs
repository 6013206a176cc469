// Stand-in for ArcObjects' Spatial Analyst, which can't be had here: the analysis environment,
// IDW and ordinary kriging from points, and map algebra cell by cell.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GeoAnalyst;

namespace ESRI.ArcGIS.GeoAnalyst
{
  public enum esriRasterEnvSettingEnum { esriRasterEnvMinOf, esriRasterEnvMaxOf, esriRasterEnvValue }

  public enum esriGeoAnalysisSemiVariogramEnum
  {
    esriGeoAnalysisSphericalSemiVariogram = 1,
    esriGeoAnalysisCircularSemiVariogram,
    esriGeoAnalysisExponentialSemiVariogram,
    esriGeoAnalysisGaussianSemiVariogram,
    esriGeoAnalysisLinearSemiVariogram
  }

  public interface IRasterAnalysisEnvironment
  {
    void GetExtent(out esriRasterEnvSettingEnum envType, out IEnvelope extent);
    void SetExtent(esriRasterEnvSettingEnum envType, ref object extentProvider, ref object snapRasterData);
    void SetCellSize(esriRasterEnvSettingEnum envType, ref object cellSizeProvider);
    void SetAsNewDefaultEnvironment();
  }

  public interface IRasterRadius { void SetVariable(int numPoints, ref object maxDistance); }

  public interface IFeatureClassDescriptor { void Create(IFeatureClass featureClass, IQueryFilter queryFilter, string fieldName); }

  public interface IInterpolationOp
  {
    IGeoDataset IDW(IGeoDataset geoData, double power, IRasterRadius radius, ref object barrier);
    IGeoDataset Krige(IGeoDataset geoData, esriGeoAnalysisSemiVariogramEnum semiVariogramType, IRasterRadius radius, bool outSemiVariance, ref object barrier);
  }

  public interface IMapAlgebraOp
  {
    void BindRaster(IGeoDataset inRaster, string name);
    IGeoDataset Execute(string expression);
  }

  public interface IMathOp { IGeoDataset Plus(IGeoDataset geoDataset1, IGeoDataset geoDataset2); }

  /// <summary>Extent and cell size; a new one starts from the default that SetAsNewDefaultEnvironment made.</summary>
  public class RasterAnalysis : IRasterAnalysisEnvironment
  {
    static IEnvelope defaultExtent;
    static double defaultCellSize;
    protected IEnvelope extent = defaultExtent;
    protected double cellSize = defaultCellSize;

    public void GetExtent(out esriRasterEnvSettingEnum envType, out IEnvelope extent)
    {
      envType = this.extent == null ? esriRasterEnvSettingEnum.esriRasterEnvMinOf : esriRasterEnvSettingEnum.esriRasterEnvValue;
      extent = this.extent;
    }

    /// <summary>
    /// This stub takes only an envelope as the extent, and anything else sets it to null; the
    /// setting type and snap raster are ignored. Spatial Analyst also accepts a raster as the
    /// provider and honours the setting type.
    /// </summary>
    public void SetExtent(esriRasterEnvSettingEnum envType, ref object extentProvider, ref object snapRasterData) { extent = extentProvider as IEnvelope; }
    public void SetCellSize(esriRasterEnvSettingEnum envType, ref object cellSizeProvider) { cellSize = Convert.ToDouble(cellSizeProvider); }

    public void SetAsNewDefaultEnvironment()
    {
      defaultExtent = extent;
      defaultCellSize = cellSize;
    }
  }

  public class RasterSettings : RasterAnalysis { }

  public class RasterRadius : IRasterRadius
  {
    public int Count;
    /// <summary>
    /// This stub ignores the maximum distance, so the nearest points count however far away they
    /// are; in Spatial Analyst it limits the search distance.
    /// </summary>
    public void SetVariable(int numPoints, ref object maxDistance) { Count = numPoints; }
  }

  /// <summary>The points of a feature class that the filter passes, each with its field's value as Z.</summary>
  public class FeatureClassDescriptor : IFeatureClassDescriptor, IGeoDataset
  {
    public readonly List<IPoint> Points = new List<IPoint>();

    public void Create(IFeatureClass featureClass, IQueryFilter queryFilter, string fieldName)
    {
      foreach (DataRow row in ((FeatureClass)featureClass).Select(queryFilter))
      {
        var p = (IPoint)row["Shape"];
        Points.Add(new Point(p.X, p.Y) { Z = Convert.ToDouble(row[fieldName]) });
      }
    }

    public IEnvelope Extent => Envelope.Of(Points);
  }
}

namespace ESRI.ArcGIS.SpatialAnalyst
{
  public class RasterInterpolationOp : RasterAnalysis, IInterpolationOp
  {
    /// <summary>
    /// This stub ignores the barrier, unlike Spatial Analyst, where barrier lines limit which
    /// points a cell can use.
    /// </summary>
    public IGeoDataset IDW(IGeoDataset geoData, double power, IRasterRadius radius, ref object barrier)
    {
      return Interpolate(geoData, radius, (near, d) =>
      {
        int hit = Array.IndexOf(d, 0.0);
        if (hit >= 0) return near[hit].Z;
        double[] w = d.Select(x => 1 / Math.Pow(x, power)).ToArray();
        return near.Select((p, i) => w[i] * p.Z).Sum() / w.Sum();
      });
    }

    /// <summary>Ordinary kriging, spherical semivariogram: nugget 0, range half the largest distance between the points.</summary>
    public IGeoDataset Krige(IGeoDataset geoData, esriGeoAnalysisSemiVariogramEnum semiVariogramType, IRasterRadius radius, bool outSemiVariance, ref object barrier)
    {
      // This stub ignores the semivariogram type, the semivariance output and the barrier, and
      // always fits a spherical model; Spatial Analyst fits the model that the type names.
      var all = ((FeatureClassDescriptor)geoData).Points;
      double range = all.Max(a => all.Max(b => Distance(a, b.X, b.Y))) / 2;
      Func<double, double> gamma = h => h >= range ? 1 : 1.5 * h / range - 0.5 * Math.Pow(h / range, 3);
      return Interpolate(geoData, radius, (near, d) =>
      {
        int n = near.Length;
        if (n == 1) return near[0].Z;
        var a = new double[n + 1, n + 2];
        for (int i = 0; i < n; i++)
        {
          for (int j = 0; j < n; j++) a[i, j] = gamma(Distance(near[i], near[j].X, near[j].Y));
          a[i, n] = a[n, i] = 1;
          a[i, n + 1] = gamma(d[i]);
        }
        a[n, n + 1] = 1;
        double[] w = Solve(a);
        return near.Select((p, i) => w[i] * p.Z).Sum();
      });
    }

    static double Distance(IPoint p, double x, double y) => Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));

    /// <summary>Each cell centre estimated from its N nearest points, on the set extent (else the points') at the set cell size.</summary>
    Raster Interpolate(IGeoDataset geoData, IRasterRadius radius, Func<IPoint[], double[], double> estimate)
    {
      var points = ((FeatureClassDescriptor)geoData).Points;
      if (points.Count == 0) throw new InvalidOperationException("no points to interpolate");
      IEnvelope e = extent ?? geoData.Extent;
      var r = new Raster(e.XMin, e.YMax, cellSize,
        Math.Max(1, (int)Math.Ceiling((e.YMax - e.YMin) / cellSize)), Math.Max(1, (int)Math.Ceiling((e.XMax - e.XMin) / cellSize)));
      for (int k = 0; k < r.Values.Length; k++)
      {
        double x = r.CenterX(k), y = r.CenterY(k);
        IPoint[] near = points.OrderBy(p => Distance(p, x, y)).Take(((RasterRadius)radius).Count).ToArray();
        r.Values[k] = estimate(near, near.Select(p => Distance(p, x, y)).ToArray());
      }
      return r;
    }

    /// <summary>Gaussian elimination with partial pivoting on the augmented matrix.</summary>
    static double[] Solve(double[,] a)
    {
      int n = a.GetLength(0);
      for (int c = 0; c < n; c++)
      {
        int p = Enumerable.Range(c, n - c).OrderByDescending(i => Math.Abs(a[i, c])).First();
        for (int j = 0; j <= n; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
        for (int i = c + 1; i < n; i++)
        {
          double f = a[i, c] / a[c, c];
          for (int j = c; j <= n; j++) a[i, j] -= f * a[c, j];
        }
      }
      var x = new double[n];
      for (int i = n - 1; i >= 0; i--)
      {
        double s = a[i, n];
        for (int j = i + 1; j < n; j++) s -= a[i, j] * x[j];
        x[i] = s / a[i, i];
      }
      return x;
    }
  }

  /// <summary>Expressions of [names], numbers, + - * / and parentheses, on the grid of the first raster named.</summary>
  public class RasterMapAlgebraOp : IMapAlgebraOp
  {
    readonly Dictionary<string, Raster> bound = new Dictionary<string, Raster>();
    string text;
    int at;
    Raster first;

    public void BindRaster(IGeoDataset inRaster, string name) { bound[name] = (Raster)inRaster; }

    public IGeoDataset Execute(string expression)
    {
      text = expression;
      at = 0;
      first = null;
      Func<double, double, double> f = Sum();
      if (Peek() != '\0') throw new FormatException("unexpected '" + text.Substring(at) + "' in " + text);
      return first.Map(f);
    }

    char Peek()
    {
      while (at < text.Length && text[at] == ' ') at++;
      return at < text.Length ? text[at] : '\0';
    }

    Func<double, double, double> Sum() => Operations(Product, "+-");

    Func<double, double, double> Product() => Operations(Term, "*/");

    /// <summary>Operands joined left to right by the operators given.</summary>
    Func<double, double, double> Operations(Func<Func<double, double, double>> operand, string operators)
    {
      var l = operand();
      for (char op = Peek(); operators.IndexOf(op) >= 0; op = Peek())
      {
        at++;
        char o = op;
        var a = l;
        var b = operand();
        l = (x, y) => o == '+' ? a(x, y) + b(x, y) : o == '-' ? a(x, y) - b(x, y) : o == '*' ? a(x, y) * b(x, y) : a(x, y) / b(x, y);
      }
      return l;
    }

    Func<double, double, double> Term()
    {
      char c = Peek();
      int start = ++at;
      if (c == '(')
      {
        var inner = Sum();
        if (Peek() != ')') throw new FormatException("')' missing in " + text);
        at++;
        return inner;
      }
      if (c == '[')
      {
        at = text.IndexOf(']', start) + 1;
        Raster r = bound[text.Substring(start, at - start - 1)];
        first = first ?? r;
        return (x, y) => r.Sample(x, y);
      }
      while (at < text.Length && (char.IsDigit(text[at]) || text[at] == '.')) at++;
      double v = double.Parse(text.Substring(start - 1, at - start + 1), CultureInfo.InvariantCulture);
      return (x, y) => v;
    }
  }

  public class RasterMathOpsClass : IMathOp
  {
    public IGeoDataset Plus(IGeoDataset geoDataset1, IGeoDataset geoDataset2)
    {
      Raster a = (Raster)geoDataset1, b = (Raster)geoDataset2;
      // In this stub the result lies on the first raster's grid and the analysis environment is
      // not consulted, unlike Spatial Analyst, which builds its output from that environment.
      return a.Map((x, y) => a.Sample(x, y) + b.Sample(x, y));
    }
  }
}
