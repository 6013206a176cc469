// Stand-in for ArcObjects (ArcGIS Desktop), which can't be had here: a point feature class read from CSV
// (header NAME,X,Y; a point a line), its attributes in a DataTable.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
  public enum esriFieldType { esriFieldTypeDouble = 3 }

  public interface IField { string Name { get; } }

  public interface IFieldEdit : IField
  {
    string Name_2 { set; }
    esriFieldType Type_2 { set; }
    int Length_2 { set; }
    bool Required_2 { set; }
  }

  public interface IQueryFilter { string WhereClause { get; set; } }

  public interface IFeature
  {
    object get_Value(int index);
    void set_Value(int index, object value);
    IGeometry Shape { get; }
    void Store();
  }

  public interface ICursor { }

  public interface IFeatureCursor { IFeature NextFeature(); }

  public interface ISelectionSet { void Search(IQueryFilter queryFilter, bool recycling, out ICursor cursor); }

  public interface IWorkspace { }

  public interface IWorkspaceEdit
  {
    void StartEditing(bool withUndoRedo);
    void StopEditing(bool saveEdits);
  }

  public interface IDataset { IWorkspace Workspace { get; } }

  public interface IFeatureClass
  {
    int FindField(string name);
    void AddField(IField field);
    esriGeometryType ShapeType { get; }
    IFeatureCursor Search(IQueryFilter filter, bool recycling);
  }

  public class FieldClass : IFieldEdit
  {
    public string Name { get; private set; }
    public string Name_2 { set { Name = value; } }
    // Every field added is a double column here, and a DataTable column has neither a length nor a required flag.
    public esriFieldType Type_2 { set { } }
    public int Length_2 { set { } }
    public bool Required_2 { set { } }
  }

  public class QueryFilterClass : IQueryFilter
  {
    public string WhereClause { get; set; }
  }

  /// <summary>A point feature class; it is its own workspace, and edit sessions (one at a time) accept or reject its table's changes.</summary>
  public class FeatureClass : IFeatureClass, IGeoDataset, IWorkspace, IWorkspaceEdit
  {
    public readonly DataTable Table = new DataTable { Locale = CultureInfo.InvariantCulture };

    public FeatureClass(string csvPath)
    {
      string[] lines = File.ReadAllLines(csvPath).Where(l => l.Trim().Length > 0).ToArray();
      foreach (string name in lines[0].Split(','))
        Table.Columns.Add(name.Trim(), name.Trim() == "X" || name.Trim() == "Y" ? typeof(double) : typeof(string));
      Table.Columns.Add("Shape", typeof(object));
      foreach (string line in lines.Skip(1))
      {
        DataRow row = Table.Rows.Add(line.Split(',').Select(v => v.Trim()).ToArray());
        row["Shape"] = new Point((double)row["X"], (double)row["Y"]);
      }
      Table.AcceptChanges();
    }

    public esriGeometryType ShapeType => esriGeometryType.esriGeometryPoint;
    public int FindField(string name) => Table.Columns.IndexOf(name);
    public void AddField(IField field) => Table.Columns.Add(field.Name, typeof(double));
    /// <summary>
    /// The recycling argument is ignored, so each NextFeature gives a new Feature. With recycling
    /// true, ArcObjects hands back the same feature object on every call.
    /// </summary>
    public IFeatureCursor Search(IQueryFilter filter, bool recycling) => new FeatureCursor(Select(filter));
    public IEnvelope Extent => Envelope.Of(Select(null).Select(r => (IPoint)r["Shape"]));
    bool editing;

    public void StartEditing(bool withUndoRedo)
    {
      if (editing) throw new InvalidOperationException("The workspace is already being edited.");
      editing = true;
      Table.AcceptChanges();
    }

    public void StopEditing(bool saveEdits)
    {
      editing = false;
      if (saveEdits) Table.AcceptChanges(); else Table.RejectChanges();
    }

    public DataRow[] Select(IQueryFilter filter) => Table.Select(filter == null ? "" : filter.WhereClause);
  }

  /// <summary>The selected features; nothing selects them here, so the set stays empty.</summary>
  public class SelectionSet : ISelectionSet
  {
    readonly List<DataRow> rows = new List<DataRow>();
    public void Search(IQueryFilter queryFilter, bool recycling, out ICursor cursor) { cursor = new FeatureCursor(rows); }
  }

  public class FeatureCursor : ICursor, IFeatureCursor
  {
    readonly IEnumerator<DataRow> rows;
    public FeatureCursor(IEnumerable<DataRow> rows) { this.rows = rows.ToList().GetEnumerator(); }
    public IFeature NextFeature() => rows.MoveNext() ? new Feature(rows.Current) : null;
  }

  /// <summary>A copy of a row's values; Store writes them back.</summary>
  public class Feature : IFeature
  {
    readonly DataRow row;
    readonly object[] values;
    public Feature(DataRow row) { this.row = row; values = row.ItemArray; }
    public object get_Value(int index) => values[index];
    public void set_Value(int index, object value) { values[index] = value; }
    public IGeometry Shape => (IGeometry)row["Shape"];
    public void Store() { row.ItemArray = values; }
  }
}
