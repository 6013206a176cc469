// Stand-in for ArcMap (ArcGIS Desktop), which can't be had here: the application, its document and map,
// layers and graphics. Nothing is drawn; each layer or graphic added to the map is reported on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Framework
{
  public interface IDocument { }

  public interface IApplication { IDocument Document { get; } }
}

namespace ESRI.ArcGIS.ADF.BaseClasses
{
  public abstract class BaseCommand
  {
    public abstract void OnCreate(object hook);
    public virtual void OnClick() { }
  }
}

namespace ESRI.ArcGIS.Display
{
  public interface IRgbColor
  {
    int Red { get; set; }
    int Green { get; set; }
    int Blue { get; set; }
  }

  public interface IMarkerSymbol { IRgbColor Color { get; set; } }

  public class RgbColor : IRgbColor
  {
    public int Red { get; set; }
    public int Green { get; set; }
    public int Blue { get; set; }
  }

  public class SimpleMarkerSymbol : IMarkerSymbol
  {
    public IRgbColor Color { get; set; }
  }
}

namespace ESRI.ArcGIS.Carto
{
  public interface ILayer
  {
    string Name { get; set; }
    IEnvelope AreaOfInterest { get; }
  }

  public interface IGroupLayer : ILayer { }

  public interface IRasterLayer : ILayer
  {
    IRaster Raster { get; }
    string FilePath { get; }
    void CreateFromFilePath(string path);
    void CreateFromRaster(IRaster raster);
  }

  public interface IFeatureLayer : ILayer { IFeatureClass FeatureClass { get; set; } }

  public interface IFeatureLayer2 : ILayer { IFeatureClass FeatureClass { get; } }

  public interface IFeatureSelection { ISelectionSet SelectionSet { get; } }

  public interface IElement { IGeometry Geometry { get; set; } }

  public interface IMarkerElement { IMarkerSymbol Symbol { get; set; } }

  public interface IGraphicsContainer { void AddElement(IElement element, int zorder); }

  public interface IActiveView
  {
    IEnvelope Extent { get; }
    IGraphicsContainer GraphicsContainer { get; }
    void Refresh();
  }

  public interface IMap
  {
    int LayerCount { get; }
    ILayer get_Layer(int index);
    void AddLayer(ILayer layer);
  }

  public class RasterLayer : IRasterLayer
  {
    public string Name { get; set; }
    public IRaster Raster { get; private set; }
    public string FilePath { get; private set; }
    public IEnvelope AreaOfInterest => ((IRasterProps)Raster).Extent;

    public void CreateFromFilePath(string path)
    {
      Raster = DataSourcesRaster.Raster.Read(path);
      FilePath = path;
      Name = Path.GetFileNameWithoutExtension(path);
    }

    public void CreateFromRaster(IRaster raster) { Raster = raster; }
  }

  public class FeatureLayer : IFeatureLayer, IFeatureLayer2, IFeatureSelection, IDataset
  {
    /// <summary>
    /// This stub builds the layer from a CSV file; an ArcObjects FeatureLayer is created empty and
    /// given its feature class afterwards.
    /// </summary>
    public FeatureLayer(string csvPath)
    {
      FeatureClass = new FeatureClass(csvPath);
      Name = Path.GetFileNameWithoutExtension(csvPath);
    }

    public string Name { get; set; }
    public IFeatureClass FeatureClass { get; set; }
    public ISelectionSet SelectionSet { get; } = new SelectionSet();
    public IWorkspace Workspace => (IWorkspace)FeatureClass;
    public IEnvelope AreaOfInterest => ((IGeoDataset)FeatureClass).Extent;
  }

  public class MarkerElement : IElement, IMarkerElement
  {
    public IGeometry Geometry { get; set; }
    public IMarkerSymbol Symbol { get; set; }
  }

  /// <summary>The layers in order; the map is also its active view and graphics container.</summary>
  public class Map : IMap, IActiveView, IGraphicsContainer
  {
    readonly List<ILayer> layers = new List<ILayer>();
    readonly List<IElement> elements = new List<IElement>();

    public int LayerCount => layers.Count;
    public ILayer get_Layer(int index) => layers[index];
    /// <summary>
    /// This stub gives the union of the layers' areas of interest, or null when there are no
    /// layers; in ArcMap the active view's extent is the visible display area.
    /// </summary>
    public IEnvelope Extent => layers.Select(l => l.AreaOfInterest).DefaultIfEmpty().Aggregate(Envelope.Union);
    public IGraphicsContainer GraphicsContainer => this;

    /// <summary>Nothing is drawn here.</summary>
    public void Refresh() { }

    public void AddLayer(ILayer layer)
    {
      layers.Add(layer);
      var r = (layer as IRasterLayer)?.Raster as Raster;
      if (r == null)
        Console.WriteLine("layer {0}", layer.Name);
      else
      {
        var v = r.Values.Where(x => !double.IsNaN(x)).DefaultIfEmpty(double.NaN);
        Console.WriteLine("layer {0}: {1} x {2} cells, min {3}, max {4}", layer.Name, r.Rows, r.Columns, v.Min(), v.Max());
      }
    }

    public void AddElement(IElement element, int zorder)
    {
      elements.Add(element);
      var p = (IPoint)element.Geometry;
      IRgbColor c = ((IMarkerElement)element).Symbol.Color;
      Console.WriteLine("graphic point at {0} {1}, colour {2} {3} {4}", p.X, p.Y, c.Red, c.Green, c.Blue);
    }
  }
}

namespace ESRI.ArcGIS.ArcMapUI
{
  public interface IMxDocument
  {
    IMap FocusMap { get; }
    IActiveView ActiveView { get; }
  }

  public class MxDocument : IMxDocument, IDocument
  {
    public IMap FocusMap { get; } = new Map();
    public IActiveView ActiveView => (IActiveView)FocusMap;
  }

  /// <summary>The ArcMap application, with one document.</summary>
  public class MxApplication : IApplication
  {
    public IDocument Document { get; } = new MxDocument();
  }
}

namespace ESRI.ArcGIS.SpatialAnalystUI
{
  // Imported by the project, nothing of it called.
  internal class Namespace { }
}

namespace ESRI.ArcGIS.esriSystem
{
  // Imported by the project, nothing of it called.
  internal class Namespace { }
}
