// Stand-in for ArcObjects (ArcGIS Desktop), which can't be had here: the geometry that the project calls.
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geometry
{
  public enum esriGeometryType { esriGeometryPoint = 1 }

  public interface IGeometry { }

  public interface IPoint : IGeometry
  {
    double X { get; set; }
    double Y { get; set; }
    double Z { get; set; }
  }

  public interface IMAware { bool MAware { get; set; } }

  public interface IEnvelope : IGeometry
  {
    double XMin { get; }
    double YMin { get; }
    double XMax { get; }
    double YMax { get; }
    IPoint LowerLeft { get; }
    IPoint LowerRight { get; }
    IPoint UpperLeft { get; }
    IPoint UpperRight { get; }
  }

  public class Point : IPoint, IMAware
  {
    public Point() { }
    public Point(double x, double y) { X = x; Y = y; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public bool MAware { get; set; }
  }

  public class Envelope : IEnvelope
  {
    /// <summary>
    /// This stub takes the corners in the constructor; an ArcObjects Envelope is created empty and
    /// its coordinates are set afterwards.
    /// </summary>
    public Envelope(double xMin, double yMin, double xMax, double yMax)
    {
      XMin = xMin; YMin = yMin; XMax = xMax; YMax = yMax;
    }
    public double XMin { get; }
    public double YMin { get; }
    public double XMax { get; }
    public double YMax { get; }
    public IPoint LowerLeft => new Point(XMin, YMin);
    public IPoint LowerRight => new Point(XMax, YMin);
    public IPoint UpperLeft => new Point(XMin, YMax);
    public IPoint UpperRight => new Point(XMax, YMax);

    public static IEnvelope Union(IEnvelope a, IEnvelope b) =>
      new Envelope(System.Math.Min(a.XMin, b.XMin), System.Math.Min(a.YMin, b.YMin), System.Math.Max(a.XMax, b.XMax), System.Math.Max(a.YMax, b.YMax));

    /// <summary>The envelope of the points, null when there are none.</summary>
    public static IEnvelope Of(IEnumerable<IPoint> points) =>
      points.Select(p => (IEnvelope)new Envelope(p.X, p.Y, p.X, p.Y)).DefaultIfEmpty().Aggregate(Union);
  }
}
