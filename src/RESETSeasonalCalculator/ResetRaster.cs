using System;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;

namespace RESETSeasonalCalculator
{
    /// <summary>
    /// Pairs a raster path with its time; both fields stay public and writable after construction.
    /// </summary>
    public class ResetRaster
    {
        /// <summary>
        /// full path to raster
        /// </summary>
        public string rasterName;

        /// <summary>
        /// time that this raster
        /// </summary>
        public DateTime dt; 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_rasterName"></param>
        /// <param name="_dt"></param>
        public ResetRaster(string _rasterName, DateTime _dt)
        {
            // Both values are kept exactly as passed, with no checks.
            rasterName = _rasterName;
            dt = _dt;
        }
 
    }
 
}
