using System;
using System.IO;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace RESETSeasonalCalculator
{
  /// <summary>
  /// Helpers for the map, its layers and rasters.
  /// </summary>
  public static class ArcGIS_utils
  {
    /// <summary>
    /// The first layer of the map with that name, null if none.
    /// </summary>
    public static ILayer GetLayer(IMap pMap, string name)
    {
      for (int i = 0; i < pMap.LayerCount; i++)
      {
        if (pMap.get_Layer(i).Name == name)
          return pMap.get_Layer(i);
      }
      return null;
    }

    public static IRasterLayer GetRasterLayerFromTOC(IMap pMap, string name)
    {
      return GetLayer(pMap, name) as IRasterLayer;
    }

    /// <summary>
    /// Adds the raster to the document's focus map as a layer with that name.
    /// </summary>
    public static void AddRaster(IDocument pDoc, IRaster pRaster, string name)
    {
      IMxDocument pMxDoc = pDoc as IMxDocument;
      IRasterLayer pRasterLayer = new RasterLayer();
      pRasterLayer.CreateFromRaster(pRaster);
      pRasterLayer.Name = name;
      pMxDoc.FocusMap.AddLayer(pRasterLayer);
      pMxDoc.ActiveView.Refresh();
    }

    /// <summary>
    /// Saves the raster as a GRID dir\name and returns a layer of the saved raster.
    /// </summary>
    public static IRasterLayer MakeRasterPermanent(IRaster pRaster, string dir, string name)
    {
      string path = Path.Combine(dir, name);
      IRasterGeometryProc pProc = new RasterGeometryProc();
      pProc.Rectify(path, "GRID", pRaster);
      IRasterLayer pRasterLayer = new RasterLayer();
      pRasterLayer.CreateFromFilePath(path);
      return pRasterLayer;
    }

    /// <summary>
    /// Puts a marker of that colour at the point into the active view's graphics.
    /// </summary>
    public static void PlaceGraphicPoint(IMxDocument pMxDoc, IPoint pPoint, int r, int g, int b)
    {
      IRgbColor pColor = new RgbColor();
      pColor.Red = r;
      pColor.Green = g;
      pColor.Blue = b;
      IMarkerSymbol pSymbol = new SimpleMarkerSymbol();
      pSymbol.Color = pColor;
      IMarkerElement pMarker = new MarkerElement();
      pMarker.Symbol = pSymbol;
      IElement pElement = pMarker as IElement;
      pElement.Geometry = pPoint;
      pMxDoc.ActiveView.GraphicsContainer.AddElement(pElement, 0);
      pMxDoc.ActiveView.Refresh();
    }

    public static bool CheckDirectoryExists(string path)
    {
      return Directory.Exists(path);
    }

    /// <summary>
    /// Releases a COM object; anything else is left to the garbage collector.
    /// </summary>
    public static void FinalReleaseComObject(object o)
    {
      if (o != null && Marshal.IsComObject(o))
        Marshal.FinalReleaseComObject(o);
    }
  }
}
