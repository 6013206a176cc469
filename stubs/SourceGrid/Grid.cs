// Replacement for the SourceGrid grid control, which NuGet does not serve: a WinForms grid that draws its cells,
// selects cells (rows by their RowSelector header), edits them on double click or F2, and hands events to controllers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;

namespace SourceGrid
{
  public struct Position
  {
    public Position(int row, int column) { Row = row; Column = column; }
    public int Row { get; }
    public int Column { get; }
  }

  public class CellContext
  {
    public CellContext(Grid grid, Position position) { Grid = grid; Position = position; }
    public Grid Grid { get; }
    public Position Position { get; }
  }

  public class RowInfoCollection
  {
    readonly Grid grid;
    public RowInfoCollection(Grid grid) { this.grid = grid; }
    public void Insert(int index) => grid.InsertRow(index);
  }

  public class ColumnInfoCollection
  {
    internal readonly Dictionary<int, int> Widths = new Dictionary<int, int>();
    public void SetWidth(int column, int width) { Widths[column] = width; }
    internal int Width(int column) => Widths.TryGetValue(column, out int w) ? w : 60;
  }

  public class Grid : ScrollableControl
  {
    const int RowHeight = 20;
    readonly List<Cell[]> rows = new List<Cell[]>();
    int columnsCount;
    Position focus = new Position(-1, -1);
    Control editor;

    public Grid()
    {
      Rows = new RowInfoCollection(this);
      DoubleBuffered = true;
      AutoScroll = true;
      BackColor = SystemColors.Window;
      SetStyle(ControlStyles.Selectable, true);
    }

    public RowInfoCollection Rows { get; }
    public ColumnInfoCollection Columns { get; } = new ColumnInfoCollection();
    public ControllerContainer GridController { get; } = new ControllerContainer();
    /// <summary>
    /// This stub only stores fixed rows and columns, so they scroll with the rest; FixedColumns
    /// only picks the cell that a row header focuses. SourceGrid keeps fixed rows and columns in
    /// place while the grid scrolls.
    /// </summary>
    public int FixedRows { get; set; }
    public int FixedColumns { get; set; }
    public object StyleGrid { get; set; }

    public int ColumnsCount
    {
      get { return columnsCount; }
      set
      {
        columnsCount = value;
        for (int r = 0; r < rows.Count; r++) { Cell[] row = rows[r]; Array.Resize(ref row, value); rows[r] = row; }
        Changed();
      }
    }

    public int RowsCount
    {
      get { return rows.Count; }
      set
      {
        while (rows.Count < value) rows.Add(new Cell[columnsCount]);
        rows.RemoveRange(value, rows.Count - value);
        Changed();
      }
    }

    public Cell this[int row, int column]
    {
      get { return rows[row][column]; }
      set { rows[row][column] = value; Invalidate(); }
    }

    internal void InsertRow(int index)
    {
      rows.Insert(index, new Cell[columnsCount]);
      Changed();
    }

    /// <summary>Each column as wide as its widest text.</summary>
    public void AutoSizeCells()
    {
      // Row heights stay fixed in this stub; SourceGrid's AutoSizeCells sizes rows as well as
      // columns.
      for (int c = 0; c < columnsCount; c++)
        Columns.SetWidth(c, rows.Where(r => r[c] != null).Select(r => TextRenderer.MeasureText(r[c].DisplayText, Font).Width + 8).DefaultIfEmpty(20).Max());
      Changed();
    }

    void Changed()
    {
      AutoScrollMinSize = new Size(Enumerable.Range(0, columnsCount).Sum(Columns.Width), rows.Count * RowHeight);
      Invalidate();
    }

    Rectangle CellBounds(Position p) =>
      new Rectangle(Enumerable.Range(0, p.Column).Sum(Columns.Width) + AutoScrollPosition.X, p.Row * RowHeight + AutoScrollPosition.Y, Columns.Width(p.Column), RowHeight);

    protected override void OnPaint(PaintEventArgs e)
    {
      for (int r = 0; r < rows.Count; r++)
        for (int c = 0; c < columnsCount; c++)
        {
          Cell cell = rows[r][c];
          if (cell == null) continue;
          Rectangle b = CellBounds(new Position(r, c));
          e.Graphics.FillRectangle(cell.Select ? SystemBrushes.Highlight : cell is Header ? SystemBrushes.Control : SystemBrushes.Window, b);
          e.Graphics.DrawRectangle(SystemPens.ControlDark, b);
          TextRenderer.DrawText(e.Graphics, cell.DisplayText, Font, b, cell.Select ? SystemColors.HighlightText : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
      base.OnPaint(e);
    }

    Position HitTest(System.Drawing.Point p)
    {
      int row = (p.Y - AutoScrollPosition.Y) / RowHeight, x = p.X - AutoScrollPosition.X, c = 0;
      for (; c < columnsCount && x >= Columns.Width(c); c++) x -= Columns.Width(c);
      return new Position(row, c);
    }

    Cell CellAt(Position p) => p.Row >= 0 && p.Row < rows.Count && p.Column < columnsCount ? rows[p.Row][p.Column] : null;

    void Raise(Position p, Action<ControllerBase, CellContext> handler)
    {
      var context = new CellContext(this, p);
      Cell cell = CellAt(p);
      foreach (ControllerBase c in (cell == null ? GridController.List : cell.Controller.List.Concat(GridController.List)).ToList())
        handler(c, context);
    }

    /// <summary>A click selects the cell; a header hands the focus to its row's first cell.</summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      EndEdit(true);
      Focus();
      Position p = HitTest(e.Location);
      Cell cell = CellAt(p);
      if (cell == null) return;
      // In this stub each click clears every other selection and Ctrl or Shift cannot extend it;
      // in SourceGrid the selection can grow with those keys.
      foreach (Cell other in rows.SelectMany(r => r).Where(x => x != null)) other.Select = false;
      cell.Select = true;
      focus = cell is Header ? new Position(p.Row, FixedColumns) : p;
      Raise(p, (c, context) => c.OnClick(context, e));
      Invalidate();
    }

    protected override void OnDoubleClick(EventArgs e)
    {
      base.OnDoubleClick(e);
      StartEdit();
    }

    /// <summary>
    /// Arrow keys do not move the focus in this stub, unlike SourceGrid, where they move it from
    /// cell to cell.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (e.KeyCode == Keys.F2) StartEdit();
      Raise(focus, (c, context) => c.OnKeyDown(context, e));
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      Raise(focus, (c, context) => c.OnKeyUp(context, e));
      Invalidate();
    }

    /// <summary>A drop-down of the editor's standard values, else a text box parsed into the cell's type.</summary>
    void StartEdit()
    {
      Cell cell = CellAt(focus);
      if (cell == null || cell is Header) return;
      if (cell.Editor != null)
      {
        var box = new System.Windows.Forms.ComboBox { DropDownStyle = cell.Editor.StandardValuesExclusive ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown };
        box.Items.AddRange(cell.Editor.StandardValues.Cast<object>().ToArray());
        box.SelectedItem = cell.Value;
        box.SelectionChangeCommitted += (s, e) => EndEdit(true);
        editor = box;
      }
      else
        editor = new TextBox { Text = cell.DisplayText };
      editor.Bounds = CellBounds(focus);
      editor.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) EndEdit(e.KeyCode == Keys.Enter); };
      editor.Leave += (s, e) => EndEdit(true);
      Controls.Add(editor);
      editor.Focus();
      if (editor is System.Windows.Forms.ComboBox) ((System.Windows.Forms.ComboBox)editor).DroppedDown = true;
    }

    /// <summary>Sets the value and raises EditEnded; a text that does not parse leaves the cell as it was.</summary>
    void EndEdit(bool apply)
    {
      Control e = editor;
      if (e == null) return;
      editor = null;
      Controls.Remove(e);
      Focus();
      Cell cell = CellAt(focus);
      if (!apply || cell == null) return;
      try
      {
        cell.Value = e is System.Windows.Forms.ComboBox ? ((System.Windows.Forms.ComboBox)e).SelectedItem ?? e.Text : Convert.ChangeType(e.Text, cell.ValueType);
      }
      catch (FormatException)
      {
        return;
      }
      Raise(focus, (c, context) => c.OnEditEnded(context, EventArgs.Empty));
      Invalidate();
    }
  }
}

namespace SourceGrid.Cells
{
  public class Cell
  {
    public Cell(object value, Type type) { Value = value; ValueType = type; }
    public object Value { get; set; }
    public Type ValueType { get; }
    public Editors.ComboBox Editor { get; set; }
    public bool Select { get; set; }
    public ControllerContainer Controller { get; } = new ControllerContainer();
    public void AddController(ControllerBase controller) => Controller.AddController(controller);
    internal string DisplayText => Value is DateTime ? ((DateTime)Value).ToShortDateString() : Convert.ToString(Value);
  }

  public class Header : Cell
  {
    public Header(object value) : base(value, typeof(string)) { }
  }

  public class ColumnHeader : Header
  {
    public ColumnHeader(object value) : base(value) { }
  }
}

namespace SourceGrid.Cells.Editors
{
  public class ComboBox
  {
    /// <summary>
    /// This stub ignores the type argument; in SourceGrid the editor uses it to convert and check
    /// the values it edits.
    /// </summary>
    public ComboBox(Type type, System.Collections.ICollection standardValues, bool standardValuesExclusive)
    {
      StandardValues = standardValues;
      StandardValuesExclusive = standardValuesExclusive;
    }
    public System.Collections.ICollection StandardValues { get; }
    public bool StandardValuesExclusive { get; }
  }
}

namespace SourceGrid.Cells.Controllers
{
  public class ControllerBase
  {
    public virtual void OnClick(CellContext sender, EventArgs e) { }
    public virtual void OnKeyDown(CellContext sender, KeyEventArgs e) { }
    public virtual void OnKeyUp(CellContext sender, KeyEventArgs e) { }
    public virtual void OnEditEnded(CellContext sender, EventArgs e) { }
  }

  public class ControllerContainer
  {
    internal readonly List<ControllerBase> List = new List<ControllerBase>();
    public void AddController(ControllerBase controller) => List.Add(controller);
  }

  /// <summary>A click on the cell selects its whole row.</summary>
  public class RowSelector : ControllerBase
  {
    public override void OnClick(CellContext sender, EventArgs e)
    {
      for (int c = 0; c < sender.Grid.ColumnsCount; c++)
        if (sender.Grid[sender.Position.Row, c] != null) sender.Grid[sender.Position.Row, c].Select = true;
    }
  }

  public class CustomEvents : ControllerBase
  {
    public event EventHandler EditEnded;
    public event KeyEventHandler KeyUp;
    public override void OnEditEnded(CellContext sender, EventArgs e) => EditEnded?.Invoke(sender, e);
    public override void OnKeyUp(CellContext sender, KeyEventArgs e) => KeyUp?.Invoke(sender, e);
  }
}

namespace SourceGrid.Controllers
{
  /// <summary>Ctrl+C puts the selected cells on the clipboard, a line a row, tab between cells.</summary>
  public class SelectionClipboard : Cells.Controllers.ControllerBase
  {
    public static readonly SelectionClipboard Copy = new SelectionClipboard();

    public override void OnKeyDown(CellContext sender, KeyEventArgs e)
    {
      if (!e.Control || e.KeyCode != Keys.C) return;
      var lines = Enumerable.Range(0, sender.Grid.RowsCount)
        .Select(r => Enumerable.Range(0, sender.Grid.ColumnsCount).Select(c => sender.Grid[r, c]).Where(x => x != null && x.Select).Select(x => x.DisplayText))
        .Where(cells => cells.Any()).Select(cells => string.Join("\t", cells));
      if (lines.Any()) Clipboard.SetText(string.Join(Environment.NewLine, lines));
    }
  }
}
