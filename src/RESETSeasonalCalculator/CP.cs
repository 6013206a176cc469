/*
 * Builds daily weather rasters inside ArcMap by interpolating per-station values from an Access
 * weather table over a point layer, and sums them between dated input rasters. OnLoad reads the
 * focus map's layers into the combo boxes and into rasterList, then lays out the grid whose rows
 * mirror resetList. bInterpolate_Click and bBuildSingle_Click both make sure the point layer has
 * an InterpVal field before calling BuildRaster, which fills that field per station and
 * interpolates it. bChooseDB_Click must run first, because BuildRaster queries the table adapter
 * whose connection it sets. The extent BuildRaster uses comes from the default raster environment
 * that bSetCurrentExtent_Click saves.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;

using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.SpatialAnalyst;
using ESRI.ArcGIS.SpatialAnalystUI;
using ESRI.ArcGIS.GeoAnalyst;
using ESRI.ArcGIS.esriSystem;

namespace RESETSeasonalCalculator
{
	public class CP : System.Windows.Forms.Form
	{
    private System.Windows.Forms.ComboBox cmbPtTheme;
    private System.Windows.Forms.Label label1;
    private System.ComponentModel.Container components = null;
    private System.Windows.Forms.Button bInterpolate;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Button bBuildSingle;
    private System.Windows.Forms.TextBox txtOutdir;

    /// <summary>
    /// Table adapter behind every GetDataByStation lookup in BuildRaster; its connection string is
    /// replaced when a database file is chosen.
    /// </summary>
    private RESETSeasonalCalculator.weatherDBTableAdapters.weatherTableAdapter _weatherTA = new RESETSeasonalCalculator.weatherDBTableAdapters.weatherTableAdapter();

    /// <summary>
    /// Host application handed in by the constructor; every handler reaches the map and the
    /// document through it.
    /// </summary>
    private IApplication m_app;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.TextBox txtSingleDate;
    private System.Windows.Forms.ComboBox cmbSingleWeatherType;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.TextBox txtCellSize;
    private System.Windows.Forms.TabControl mainTC;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.Button bChooseDB;
    private SourceGrid.Grid grdGroupRast;
    /// <summary>
    /// Ordered pairs of raster layer name and date edited in the grid; grid row r (from 1) is
    /// resetList[r-1], and consecutive entries form the intervals bInterpolate_Click sums over.
    /// </summary>
    List<ResetRaster> resetList = new List<ResetRaster>();

    /// <summary>
    /// Names of the raster layers found in the map at load time; they feed the grid's raster editor
    /// and the align and extent combo boxes.
    /// </summary>
    List<string> rasterList = new List<string>();
    private System.Windows.Forms.Button bSetCurrentExtent;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ComboBox cmbInterp;
    private System.Windows.Forms.ComboBox cmbSemiVariogram;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox txtRadius;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.ComboBox cmbExtent;
    private System.Windows.Forms.TabPage tabPage3;
    private System.Windows.Forms.TabPage tabPage4;
    private System.Windows.Forms.ComboBox cmbAlignSource;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.ComboBox cmbAlignTarget;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Button bAlignRasters;
    private System.Windows.Forms.Button bHelp;
    public RESETSeasonalCalculator.weatherDBTableAdapters.weatherTableAdapter WeatherTA
    {
      get { return _weatherTA; }
      set { _weatherTA = value; }	
    }
    

		
		public CP(IApplication pApp)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
      m_app=pApp;
		}

    /// <summary>
    /// Sets up the grid's fixed header row and column once; UpdateGridTable then resizes the rows
    /// and fills them, so this has to run before it.
    /// </summary>
    public void BuildGridTable ()
    {
      grdGroupRast.ColumnsCount = 3;
      grdGroupRast.FixedRows=1; 
      grdGroupRast.FixedColumns=1;
      grdGroupRast.Rows.Insert(0);

      // add header row. I do this manually but  you could also apply the style FixedRow too
      grdGroupRast[0, 0] = new SourceGrid.Cells.ColumnHeader("#");
      grdGroupRast[0, 1] = new SourceGrid.Cells.ColumnHeader("Raster");
      grdGroupRast[0, 2] = new SourceGrid.Cells.ColumnHeader("Date");
      grdGroupRast.Columns.SetWidth(0,20);
      grdGroupRast.Columns.SetWidth(1,100); 
      grdGroupRast.Columns.SetWidth(2,80); 


      // support copy to clipboard
      grdGroupRast.GridController.AddController(SourceGrid.Controllers.SelectionClipboard.Copy);     
       
    }
    /// <summary>
    /// Rebuilds every data row from resetList and adds a trailing "new" row for entering a further
    /// raster. Each row gets its own event controller, so edits and Delete presses come back to
    /// grdEditEnded and grdKeyUp.
    /// </summary>
    public void UpdateGridTable ()
    {
      // One shared combo editor limited to the raster layer names, so raster cells can only hold
      // names of rasters that are loaded.
      SourceGrid.Cells.Editors.ComboBox rasterEditor = new SourceGrid.Cells.Editors.ComboBox(typeof(string), rasterList, true);

      // One header row, one row per list entry and one "new" row; e.g. 3 entries give 5 rows, with
      // the data in rows 1 to 3 and "new" in row 4.
      grdGroupRast.RowsCount = resetList.Count + 1 + 1;
      for (int i = 1; i <= resetList.Count; i++)
      {
        grdGroupRast[i, 0] = new SourceGrid.Cells.Header(i.ToString());
        grdGroupRast[i, 1] = new SourceGrid.Cells.Cell(resetList[i - 1].rasterName, typeof(string));
        grdGroupRast[i, 1].Editor = rasterEditor;
        grdGroupRast[i, 2] = new SourceGrid.Cells.Cell(resetList[i - 1].dt, typeof(DateTime));
        grdGroupRast[i, 0].Controller.AddController(new SourceGrid.Cells.Controllers.RowSelector());

        SourceGrid.Cells.Controllers.CustomEvents eventController = new SourceGrid.Cells.Controllers.CustomEvents();
        eventController.EditEnded += grdEditEnded;
        eventController.KeyUp += grdKeyUp;

        grdGroupRast[i, 1].AddController(eventController);     
        grdGroupRast[i, 2].AddController(eventController);     


      }

      // The "new" row is only filled when more than one raster layer is loaded; otherwise the last
      // row is left without cells.
      if (rasterList.Count > 1)
      {
        int j = resetList.Count + 1;
        grdGroupRast[j, 0] = new SourceGrid.Cells.Header("new");
        grdGroupRast[j, 1] = new SourceGrid.Cells.Cell(rasterList[0], typeof(string));
        grdGroupRast[j, 1].Editor = rasterEditor;

        // The date starts at the default DateTime and must be edited to the raster's real date
        // before grdEditEnded adds it.
        grdGroupRast[j, 2] = new SourceGrid.Cells.Cell(new DateTime(), typeof(DateTime));

        SourceGrid.Cells.Controllers.CustomEvents eventController = new SourceGrid.Cells.Controllers.CustomEvents();
        eventController.EditEnded += grdEditEnded;
        eventController.KeyUp += grdKeyUp;
        grdGroupRast[j, 1].AddController(eventController);
        grdGroupRast[j, 2].AddController(eventController);
      }
      // Cells are only auto-sized once the list holds two or more rows.
      if (resetList.Count > 1)
      {
        grdGroupRast.AutoSizeCells();
      }

    }
    /// <summary>
    /// Writes a finished cell edit back into resetList. An edit on the "new" row appends an entry
    /// and rebuilds the grid, so a fresh "new" row appears; an edit on any other row overwrites the
    /// entry at row-1 with both cells' values.
    /// </summary>
    private void grdEditEnded(object sender, EventArgs e)
    {
      SourceGrid.CellContext context = (SourceGrid.CellContext)sender;
      int row=context.Position.Row;
      int j=row-1;

      // The header text "new" is what marks the entry row, so this check depends on the label
      // UpdateGridTable gives that row.
      if (Convert.ToString(grdGroupRast[row,0].Value)=="new")
      {
        resetList.Add( new ResetRaster(Convert.ToString(grdGroupRast[row, 1].Value),Convert.ToDateTime(grdGroupRast[row, 2].Value)));
        UpdateGridTable();
      }else
      {
        resetList[j].rasterName=Convert.ToString(grdGroupRast[row,1].Value);
        resetList[j].dt=Convert.ToDateTime(grdGroupRast[row,2].Value);
      }
    }

    /// <summary>
    /// On Delete, drops every list entry whose raster cell is selected, then redraws the grid.
    /// </summary>
    private void grdKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (e.KeyCode == System.Windows.Forms.Keys.Delete)
      {
        // Walks from the bottom up so RemoveAt on a later index does not shift the rows still to
        // be checked.
        for (int j = grdGroupRast.RowsCount - 1; j > 0; j--)
        {
          if (Convert.ToString(grdGroupRast[j, 0].Value) != "new" &&  grdGroupRast[j,1].Select)
          {
            resetList.RemoveAt(j-1);
          }
        }
        UpdateGridTable();

      }
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CP));
      this.cmbPtTheme = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.txtOutdir = new System.Windows.Forms.TextBox();
      this.bInterpolate = new System.Windows.Forms.Button();
      this.txtCellSize = new System.Windows.Forms.TextBox();
      this.label9 = new System.Windows.Forms.Label();
      this.bBuildSingle = new System.Windows.Forms.Button();
      this.label7 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.txtSingleDate = new System.Windows.Forms.TextBox();
      this.cmbSingleWeatherType = new System.Windows.Forms.ComboBox();
      this.mainTC = new System.Windows.Forms.TabControl();
      this.tabPage3 = new System.Windows.Forms.TabPage();
      this.cmbExtent = new System.Windows.Forms.ComboBox();
      this.cmbSemiVariogram = new System.Windows.Forms.ComboBox();
      this.label6 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.txtRadius = new System.Windows.Forms.TextBox();
      this.bSetCurrentExtent = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.cmbInterp = new System.Windows.Forms.ComboBox();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.tabPage4 = new System.Windows.Forms.TabPage();
      this.bAlignRasters = new System.Windows.Forms.Button();
      this.cmbAlignSource = new System.Windows.Forms.ComboBox();
      this.label11 = new System.Windows.Forms.Label();
      this.cmbAlignTarget = new System.Windows.Forms.ComboBox();
      this.label10 = new System.Windows.Forms.Label();
      this.grdGroupRast = new SourceGrid.Grid();
      this.bChooseDB = new System.Windows.Forms.Button();
      this.bHelp = new System.Windows.Forms.Button();
      this.mainTC.SuspendLayout();
      this.tabPage3.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.tabPage2.SuspendLayout();
      this.tabPage4.SuspendLayout();
      this.SuspendLayout();
      // 
      // cmbPtTheme
      // 
      this.cmbPtTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbPtTheme.Location = new System.Drawing.Point(82, 5);
      this.cmbPtTheme.Name = "cmbPtTheme";
      this.cmbPtTheme.Size = new System.Drawing.Size(168, 21);
      this.cmbPtTheme.TabIndex = 0;
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(5, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(71, 15);
      this.label1.TabIndex = 1;
      this.label1.Text = "Point Theme :";
      // 
      // label8
      // 
      this.label8.Location = new System.Drawing.Point(14, 68);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(64, 17);
      this.label8.TabIndex = 18;
      this.label8.Text = "Output Dir:";
      // 
      // txtOutdir
      // 
      this.txtOutdir.Location = new System.Drawing.Point(80, 65);
      this.txtOutdir.Name = "txtOutdir";
      this.txtOutdir.Size = new System.Drawing.Size(136, 20);
      this.txtOutdir.TabIndex = 17;
      this.txtOutdir.Text = "c:\\grids";
      // 
      // bInterpolate
      // 
      this.bInterpolate.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
      this.bInterpolate.Location = new System.Drawing.Point(59, 119);
      this.bInterpolate.Name = "bInterpolate";
      this.bInterpolate.Size = new System.Drawing.Size(128, 23);
      this.bInterpolate.TabIndex = 16;
      this.bInterpolate.Text = "Interpolate Rasters";
      this.bInterpolate.Click += new System.EventHandler(this.bInterpolate_Click);
      // 
      // txtCellSize
      // 
      this.txtCellSize.Location = new System.Drawing.Point(60, 55);
      this.txtCellSize.Name = "txtCellSize";
      this.txtCellSize.Size = new System.Drawing.Size(32, 20);
      this.txtCellSize.TabIndex = 21;
      this.txtCellSize.Text = "30";
      // 
      // label9
      // 
      this.label9.Location = new System.Drawing.Point(4, 57);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(52, 18);
      this.label9.TabIndex = 22;
      this.label9.Text = "Cell Size:";
      // 
      // bBuildSingle
      // 
      this.bBuildSingle.Location = new System.Drawing.Point(87, 94);
      this.bBuildSingle.Name = "bBuildSingle";
      this.bBuildSingle.Size = new System.Drawing.Size(72, 23);
      this.bBuildSingle.TabIndex = 18;
      this.bBuildSingle.Text = "Build";
      this.bBuildSingle.Click += new System.EventHandler(this.bBuildSingle_Click);
      // 
      // label7
      // 
      this.label7.Location = new System.Drawing.Point(52, 62);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(32, 23);
      this.label7.TabIndex = 17;
      this.label7.Text = "Data";
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(52, 38);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(32, 23);
      this.label2.TabIndex = 16;
      this.label2.Text = "Date:";
      // 
      // txtSingleDate
      // 
      this.txtSingleDate.Location = new System.Drawing.Point(90, 35);
      this.txtSingleDate.Name = "txtSingleDate";
      this.txtSingleDate.Size = new System.Drawing.Size(64, 20);
      this.txtSingleDate.TabIndex = 15;
      this.txtSingleDate.Text = "6/1/2004";
      // 
      // cmbSingleWeatherType
      // 
      this.cmbSingleWeatherType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbSingleWeatherType.Items.AddRange(new object[] {
            "Reference ET",
            "Wind"});
      this.cmbSingleWeatherType.Location = new System.Drawing.Point(90, 59);
      this.cmbSingleWeatherType.Name = "cmbSingleWeatherType";
      this.cmbSingleWeatherType.Size = new System.Drawing.Size(104, 21);
      this.cmbSingleWeatherType.TabIndex = 14;
      // 
      // mainTC
      // 
      this.mainTC.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.mainTC.Controls.Add(this.tabPage3);
      this.mainTC.Controls.Add(this.tabPage1);
      this.mainTC.Controls.Add(this.tabPage2);
      this.mainTC.Controls.Add(this.tabPage4);
      this.mainTC.Location = new System.Drawing.Point(8, 100);
      this.mainTC.Multiline = true;
      this.mainTC.Name = "mainTC";
      this.mainTC.SelectedIndex = 0;
      this.mainTC.Size = new System.Drawing.Size(254, 178);
      this.mainTC.TabIndex = 24;
      // 
      // tabPage3
      // 
      this.tabPage3.Controls.Add(this.cmbExtent);
      this.tabPage3.Controls.Add(this.cmbSemiVariogram);
      this.tabPage3.Controls.Add(this.label6);
      this.tabPage3.Controls.Add(this.txtCellSize);
      this.tabPage3.Controls.Add(this.label5);
      this.tabPage3.Controls.Add(this.label9);
      this.tabPage3.Controls.Add(this.txtRadius);
      this.tabPage3.Controls.Add(this.bSetCurrentExtent);
      this.tabPage3.Controls.Add(this.label3);
      this.tabPage3.Controls.Add(this.label4);
      this.tabPage3.Controls.Add(this.cmbInterp);
      this.tabPage3.Location = new System.Drawing.Point(4, 22);
      this.tabPage3.Name = "tabPage3";
      this.tabPage3.Size = new System.Drawing.Size(246, 152);
      this.tabPage3.TabIndex = 2;
      this.tabPage3.Text = "Extent";
      this.tabPage3.UseVisualStyleBackColor = true;
      // 
      // cmbExtent
      // 
      this.cmbExtent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbExtent.FormattingEnabled = true;
      this.cmbExtent.Location = new System.Drawing.Point(50, 23);
      this.cmbExtent.Name = "cmbExtent";
      this.cmbExtent.Size = new System.Drawing.Size(121, 21);
      this.cmbExtent.TabIndex = 35;
      // 
      // cmbSemiVariogram
      // 
      this.cmbSemiVariogram.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbSemiVariogram.FormattingEnabled = true;
      this.cmbSemiVariogram.Location = new System.Drawing.Point(107, 111);
      this.cmbSemiVariogram.Name = "cmbSemiVariogram";
      this.cmbSemiVariogram.Size = new System.Drawing.Size(121, 21);
      this.cmbSemiVariogram.TabIndex = 31;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(4, 26);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(40, 13);
      this.label6.TabIndex = 34;
      this.label6.Text = "Extent:";
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(105, 57);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(43, 17);
      this.label5.TabIndex = 33;
      this.label5.Text = "Radius:";
      // 
      // txtRadius
      // 
      this.txtRadius.Location = new System.Drawing.Point(154, 54);
      this.txtRadius.Name = "txtRadius";
      this.txtRadius.Size = new System.Drawing.Size(32, 20);
      this.txtRadius.TabIndex = 32;
      this.txtRadius.Text = "120";
      // 
      // bSetCurrentExtent
      // 
      this.bSetCurrentExtent.Location = new System.Drawing.Point(177, 21);
      this.bSetCurrentExtent.Name = "bSetCurrentExtent";
      this.bSetCurrentExtent.Size = new System.Drawing.Size(67, 23);
      this.bSetCurrentExtent.TabIndex = 27;
      this.bSetCurrentExtent.Text = "Set Extent";
      this.bSetCurrentExtent.UseVisualStyleBackColor = true;
      this.bSetCurrentExtent.Click += new System.EventHandler(this.bSetCurrentExtent_Click);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(4, 87);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(68, 13);
      this.label3.TabIndex = 28;
      this.label3.Text = "Interpolation:";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(4, 114);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(83, 13);
      this.label4.TabIndex = 30;
      this.label4.Text = "Semi-Variogram:";
      // 
      // cmbInterp
      // 
      this.cmbInterp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbInterp.FormattingEnabled = true;
      this.cmbInterp.Items.AddRange(new object[] {
            "IDW",
            "Krige"});
      this.cmbInterp.Location = new System.Drawing.Point(107, 84);
      this.cmbInterp.Name = "cmbInterp";
      this.cmbInterp.Size = new System.Drawing.Size(121, 21);
      this.cmbInterp.TabIndex = 29;
      this.cmbInterp.SelectedIndexChanged += new System.EventHandler(this.cmbInterp_SelectedIndexChanged);
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.grdGroupRast);
      this.tabPage1.Controls.Add(this.bInterpolate);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(246, 152);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "Group";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add(this.bBuildSingle);
      this.tabPage2.Controls.Add(this.txtSingleDate);
      this.tabPage2.Controls.Add(this.label7);
      this.tabPage2.Controls.Add(this.cmbSingleWeatherType);
      this.tabPage2.Controls.Add(this.label2);
      this.tabPage2.Location = new System.Drawing.Point(4, 22);
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(246, 152);
      this.tabPage2.TabIndex = 1;
      this.tabPage2.Text = "Single";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // tabPage4
      // 
      this.tabPage4.Controls.Add(this.bAlignRasters);
      this.tabPage4.Controls.Add(this.cmbAlignSource);
      this.tabPage4.Controls.Add(this.label11);
      this.tabPage4.Controls.Add(this.cmbAlignTarget);
      this.tabPage4.Controls.Add(this.label10);
      this.tabPage4.Location = new System.Drawing.Point(4, 22);
      this.tabPage4.Name = "tabPage4";
      this.tabPage4.Size = new System.Drawing.Size(246, 152);
      this.tabPage4.TabIndex = 3;
      this.tabPage4.Text = "Tools";
      this.tabPage4.UseVisualStyleBackColor = true;
      // 
      // bAlignRasters
      // 
      this.bAlignRasters.Location = new System.Drawing.Point(86, 97);
      this.bAlignRasters.Name = "bAlignRasters";
      this.bAlignRasters.Size = new System.Drawing.Size(75, 23);
      this.bAlignRasters.TabIndex = 4;
      this.bAlignRasters.Text = "Align";
      this.bAlignRasters.UseVisualStyleBackColor = true;
      this.bAlignRasters.Click += new System.EventHandler(this.bAlignRasters_Click);
      // 
      // cmbAlignSource
      // 
      this.cmbAlignSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAlignSource.FormattingEnabled = true;
      this.cmbAlignSource.Location = new System.Drawing.Point(102, 60);
      this.cmbAlignSource.Name = "cmbAlignSource";
      this.cmbAlignSource.Size = new System.Drawing.Size(121, 21);
      this.cmbAlignSource.TabIndex = 3;
      // 
      // label11
      // 
      this.label11.AutoSize = true;
      this.label11.Location = new System.Drawing.Point(24, 63);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(54, 13);
      this.label11.TabIndex = 2;
      this.label11.Text = "To Raster";
      // 
      // cmbAlignTarget
      // 
      this.cmbAlignTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAlignTarget.FormattingEnabled = true;
      this.cmbAlignTarget.Location = new System.Drawing.Point(102, 33);
      this.cmbAlignTarget.Name = "cmbAlignTarget";
      this.cmbAlignTarget.Size = new System.Drawing.Size(121, 21);
      this.cmbAlignTarget.TabIndex = 1;
      // 
      // label10
      // 
      this.label10.AutoSize = true;
      this.label10.Location = new System.Drawing.Point(24, 36);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(64, 13);
      this.label10.TabIndex = 0;
      this.label10.Text = "Align Raster";
      // 
      // grdGroupRast
      // 
      this.grdGroupRast.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.grdGroupRast.Location = new System.Drawing.Point(8, 6);
      this.grdGroupRast.Name = "grdGroupRast";
      this.grdGroupRast.Size = new System.Drawing.Size(230, 107);
      this.grdGroupRast.StyleGrid = null;
      this.grdGroupRast.TabIndex = 19;
      // 
      // bChooseDB
      // 
      this.bChooseDB.Location = new System.Drawing.Point(20, 32);
      this.bChooseDB.Name = "bChooseDB";
      this.bChooseDB.Size = new System.Drawing.Size(224, 23);
      this.bChooseDB.TabIndex = 26;
      this.bChooseDB.Text = "<choose weather database>";
      this.bChooseDB.UseVisualStyleBackColor = true;
      this.bChooseDB.Click += new System.EventHandler(this.bChooseDB_Click);
      // 
      // bHelp
      // 
      this.bHelp.Location = new System.Drawing.Point(98, 289);
      this.bHelp.Name = "bHelp";
      this.bHelp.Size = new System.Drawing.Size(75, 23);
      this.bHelp.TabIndex = 27;
      this.bHelp.Text = "Help";
      this.bHelp.UseVisualStyleBackColor = true;
      this.bHelp.Click += new System.EventHandler(this.bHelp_Click);
      // 
      // CP
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(271, 319);
      this.Controls.Add(this.bHelp);
      this.Controls.Add(this.bChooseDB);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.mainTC);
      this.Controls.Add(this.txtOutdir);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cmbPtTheme);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "CP";
      this.Text = "ET Seasonal Calculator v 1.0";
      this.mainTC.ResumeLayout(false);
      this.tabPage3.ResumeLayout(false);
      this.tabPage3.PerformLayout();
      this.tabPage1.ResumeLayout(false);
      this.tabPage2.ResumeLayout(false);
      this.tabPage2.PerformLayout();
      this.tabPage4.ResumeLayout(false);
      this.tabPage4.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

		#endregion
   
    /// <summary>
    /// Fills the controls from the focus map before the form shows. When the map has no layers,
    /// none of the combo boxes get items or selections and the grid is never built.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      IMxDocument pMxDoc = m_app.Document as IMxDocument;
      IMap pMap = pMxDoc.FocusMap;

      if (pMap.LayerCount > 0)
      {

        for (int i = 0; i < pMap.LayerCount; i++)
        {
          ILayer pLayer = pMap.get_Layer(i);
          // Point feature layers become choices for the station theme and raster layers go to
          // rasterList; group layers are skipped.
          if (!(pLayer is IRasterLayer || pLayer is IGroupLayer))
          {
            IFeatureLayer2 pFeatureLayer = pLayer as IFeatureLayer2;
            if (pFeatureLayer != null && pFeatureLayer.FeatureClass != null && pFeatureLayer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPoint)
            {
              cmbPtTheme.Items.Add(pLayer.Name);
            }
          }else if (pLayer is IRasterLayer && !(pLayer is IGroupLayer))
          {
            rasterList.Add(pLayer.Name);
          }
        }
        string[] S = new string[rasterList.Count];
        rasterList.CopyTo(S);
        cmbAlignSource.Items.AddRange(S);
        cmbAlignTarget.Items.AddRange(S);

        // The cell size box starts at the X cell size of the first raster layer, so outputs match
        // that raster's resolution unless the user changes it.
        if (rasterList.Count > 0)
        {
          IRasterLayer pRasterLayer = ArcGIS_utils.GetRasterLayerFromTOC(pMap, rasterList[0]);
          IRasterProps pRasterProps = pRasterLayer.Raster as IRasterProps;
          txtCellSize.Text = pRasterProps.MeanCellSize().X.ToString();
        }

        // "Display" is item 0, which bSetCurrentExtent_Click reads as "use the current view
        // extent"; the raster names follow in rasterList order.
        cmbExtent.Items.Add("Display");
        foreach (string s in rasterList)
        {
          cmbExtent.Items.Add(s);
        }
        cmbExtent.SelectedIndex = 0;
        cmbInterp.SelectedIndex = 0;
        cmbSingleWeatherType.SelectedIndex = 0;

        cmbSemiVariogram.Items.Clear();
        foreach (string s in Enum.GetNames(typeof(ESRI.ArcGIS.GeoAnalyst.esriGeoAnalysisSemiVariogramEnum)))
        {
          cmbSemiVariogram.Items.Add(s);
        }
        BuildGridTable();
        UpdateGridTable();
      }

      base.OnLoad(e);
    }


    /// <summary>
    /// For each pair of consecutive list entries, turns the two rasters into ratios against
    /// interpolated reference ET, interpolates the ratio linearly day by day, and multiplies it by
    /// each day's interpolated ET. It saves each day as S_&lt;day&gt;, sums the days of each
    /// interval, and finally sums the intervals into S_sum.
    /// </summary>
    private void bInterpolate_Click(object sender, System.EventArgs e)
    {
      if (!ArcGIS_utils.CheckDirectoryExists(txtOutdir.Text))
      {
        MessageBox.Show(txtOutdir.Text + " does not exist.");
        return;
      }
      // Two entries give one interval; n entries give n-1 intervals and n-1 slots in gamma.
      if (this.resetList.Count < 2)
      {
        MessageBox.Show("At least two rasters are needed in the list.");
        return;
      }
      IMap pMap = (m_app.Document as IMxDocument).ActiveView as IMap;
      IFeatureLayer pPtLayer = ArcGIS_utils.GetLayer(pMap, cmbPtTheme.Text) as IFeatureLayer;
      IDataset pDS = pPtLayer as IDataset;
      IWorkspaceEdit pWE = pDS.Workspace as IWorkspaceEdit;
      // InterpVal is added in an edit session so BuildRaster, which looks up this field by name,
      // finds it on first use.
      pWE.StartEditing(false);
      IFeatureClass pFC = pPtLayer.FeatureClass;
      string sName = "InterpVal";
      int ind = pFC.FindField(sName);
      if (ind == -1)
      {
        IFieldEdit fEdit = new FieldClass() as IFieldEdit;
        fEdit.Name_2 = sName;
        fEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
        fEdit.Length_2 = 24;
        fEdit.Required_2 = true;
        pFC.AddField(fEdit);
      }
      pWE.StopEditing(true);

      IRaster[] gamma = new IRaster[this.resetList.Count - 1];

      // The cell size is rounded to a whole number, e.g. 30.4 becomes 30.
      double cellSize = Math.Round(Convert.ToDouble(this.txtCellSize.Text), 0);

      IRasterAnalysisEnvironment pRasterEnv =
          new RasterSettings() as IRasterAnalysisEnvironment;
      IEnvelope pEnv = (pMap as IActiveView).Extent;

      ESRI.ArcGIS.GeoAnalyst.esriRasterEnvSettingEnum env;
      // The extent is read from a fresh RasterSettings, which replaces the view extent fetched
      // just above with the default environment extent.
      pRasterEnv.GetExtent(out env, out pEnv);
        
      if (pEnv != null)
      {
        // Marks the four corners of that extent as red graphic points so the processed area can be
        // seen on the map.
        ArcGIS_utils.PlaceGraphicPoint(m_app.Document as IMxDocument, pEnv.LowerLeft, 255, 0, 0);
        ArcGIS_utils.PlaceGraphicPoint(m_app.Document as IMxDocument, pEnv.LowerRight, 255, 0, 0);
        ArcGIS_utils.PlaceGraphicPoint(m_app.Document as IMxDocument, pEnv.UpperLeft, 255, 0, 0);
        ArcGIS_utils.PlaceGraphicPoint(m_app.Document as IMxDocument, pEnv.UpperRight, 255, 0, 0);        
      }
      IRaster pResRaster = null;

      for (int i = 0; i < this.resetList.Count - 1; i++)
      {
        IMathOp pmo = new RasterMathOpsClass() as IMathOp;

        DateTime dt1 = resetList[i].dt;
         // Days are counted from 0, e.g. June 1 in a non-leap year has DayOfYear 152 and becomes
         // 151. Both ends use the second entry's year in the weather lookup.
         int    jday1=dt1.DayOfYear-1;
         DateTime dt2 = resetList[i + 1].dt;
         int jday2 = dt2.DayOfYear-1;
         // Inclusive day count, e.g. jday1 151 and jday2 161 give nDays 11 and a divisor of 10 for
         // the daily step below.
         int nDays = jday2 - jday1 + 1;

        IRasterLayer pS0Layer = ArcGIS_utils.GetLayer(pMap, resetList[i].rasterName) as IRasterLayer;
        IRaster S0 = (ArcGIS_utils.GetLayer(pMap, resetList[i].rasterName) as IRasterLayer).Raster;
        IRaster S1 = (ArcGIS_utils.GetLayer(pMap, resetList[i + 1].rasterName) as IRasterLayer).Raster;
         
        IMapAlgebraOp pMapAlgebra =
                                new RasterMapAlgebraOp() as IMapAlgebraOp;
        IGeoDataset[] ET0 = new IGeoDataset[2];

        ET0[0] = BuildRaster(pPtLayer, jday1, dt2.Year, cellSize, pEnv, "weather", "refET");
        if (ET0[0] == null)
        {
          // BuildRaster has already shown its message when it returns null, so the run stops
          // before any ratio is formed.
          return;
        }
        ET0[1] = BuildRaster(pPtLayer, jday2, dt2.Year, cellSize, pEnv, "weather", "refET");
        
        pMapAlgebra.BindRaster(S0 as IGeoDataset, "S_0");
        pMapAlgebra.BindRaster(ET0[0], "ET_0");
        // R_0 and R_1 are the ratios of each input raster to the interpolated reference ET on its
        // own date.
        IRaster R_0 = pMapAlgebra.Execute("[S_0] / [ET_0]") as IRaster;

        pMapAlgebra.BindRaster(S1 as IGeoDataset, "S_1");
        pMapAlgebra.BindRaster(ET0[1], "ET_1");
        IRaster R_1 = pMapAlgebra.Execute("[S_1] / [ET_1]") as IRaster;

        pMapAlgebra.BindRaster(R_0 as IGeoDataset, "R_0");
        pMapAlgebra.BindRaster(R_1 as IGeoDataset, "R_1");
        // Daily change of the ratio; with a divisor of 10, R_0 plus 10 steps gives R_1 on the last
        // day.
        IRaster lambda = pMapAlgebra.Execute("([R_1] - [R_0]) / " + (nDays-1).ToString() +".0") as IRaster;
        ArcGIS_utils.AddRaster(m_app.Document, lambda, "gamma");
        for (int j = jday1; j <= jday2; j++)
        {
          int jday = j - jday1;
          IGeoDataset ETi = BuildRaster(pPtLayer, j, dt2.Year, cellSize, pEnv, "ET", "refET");
          IMapAlgebraOp pMapAlgebra2 =
                                    new RasterMapAlgebraOp() as IMapAlgebraOp;

          pMapAlgebra2.BindRaster(R_0 as IGeoDataset, "R_0");
          pMapAlgebra2.BindRaster(lambda as IGeoDataset, "lambda");
          pMapAlgebra2.BindRaster(ETi, "ET_i");
          // Ratio for day offset jday times that day's ET; e.g. at offset 4 the result is (R_0 +
          // 4·lambda)·ET_i.
          pResRaster = pMapAlgebra2.Execute("([R_0] + ([lambda] * " + jday.ToString() + ")) * [ET_i]") as IRaster;

          ArcGIS_utils.MakeRasterPermanent(pResRaster, this.txtOutdir.Text, "S_" + j.ToString());      
          // The first day starts the interval sum and the days before jday2 are added to it. The
          // end day is saved but left out, so a date shared by two intervals is counted once.
          if (jday == 0)
          {
            gamma[i] = pResRaster;
          }
          else if (j < jday2)
          {
            gamma[i] = pmo.Plus(gamma[i] as IGeoDataset, pResRaster as IGeoDataset) as IRaster;
          }
          // COM objects are released and a collection is forced on every day, which keeps the
          // number of live raster objects down over long intervals.
          ArcGIS_utils.FinalReleaseComObject(ETi);
          ETi = null;
          ArcGIS_utils.FinalReleaseComObject(pMapAlgebra2);
          pMapAlgebra2 = null;
          GC.Collect();
          GC.WaitForPendingFinalizers();
        }

        ArcGIS_utils.FinalReleaseComObject(lambda);
        lambda = null;
        ArcGIS_utils.FinalReleaseComObject(pS0Layer);
        pS0Layer = null;
        ArcGIS_utils.FinalReleaseComObject(S0);
        S0 = null;
        ArcGIS_utils.FinalReleaseComObject(S1);
        S1 = null;
        ArcGIS_utils.FinalReleaseComObject(R_0);
        R_0 = null;
        ArcGIS_utils.FinalReleaseComObject(R_1);
        R_1 = null;
        if (pMapAlgebra != null)
          ArcGIS_utils.FinalReleaseComObject(pMapAlgebra);
        pMapAlgebra = null;
        ArcGIS_utils.FinalReleaseComObject(ET0[0]);
        ArcGIS_utils.FinalReleaseComObject(ET0[1]);
        ET0[0] = null;
        ET0[1] = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }

      // Adds the per-interval sums together; with only two entries the loop does not run and
      // gamma[0] is the total.
      IMathOp pmo2 = new RasterMathOpsClass() as IMathOp;
      IRaster pResRaster2 = gamma[0];
      for (int i = 1; i < this.resetList.Count - 1; i++)
      {

        pResRaster2 = pmo2.Plus(gamma[i] as IGeoDataset, pResRaster2 as IGeoDataset) as IRaster;      
      }
      // The total is written to the output directory as S_sum and added to the map.
      IRasterLayer pRasLayer = ArcGIS_utils.MakeRasterPermanent(pResRaster2, this.txtOutdir.Text, "S_sum");
      ArcGIS_utils.AddRaster(m_app.Document, pRasLayer.Raster, "Reset Sum");

    }

    /// <summary>
    /// Interpolates one day's value for every station into a raster. It writes the looked-up value
    /// into InterpVal and the point Z, filters to InterpVal &gt; 0, and runs IDW or Krige by the
    /// interpolation choice. Returns null after a message when the field is missing or the
    /// interpolation throws; it also returns null when neither method is selected.
    /// </summary>
    public IGeoDataset BuildRaster(IFeatureLayer pPtLayer, int jday, int year, double cellSize, IEnvelope pEnvelope, string tableName, string dbCol)
    {
      IDataset pDS = pPtLayer as IDataset;
      IWorkspaceEdit pWE = pDS.Workspace as IWorkspaceEdit;
      pWE.StartEditing(false);

      IFeatureClass pFC = pPtLayer.FeatureClass;
      int nameInd = pFC.FindField("NAME");        
      int valInd = pFC.FindField("InterpVal");        
      if (valInd < 0)
      {
        MessageBox.Show("Can't find field \"InterpVal\" in point theme.");
        return null;
      }
      IFeatureSelection pFSel = pPtLayer as IFeatureSelection;
      ISelectionSet pSet = pFSel.SelectionSet;
      ICursor pC;
      pSet.Search(null, false, out pC);

      IFeatureCursor pCur2 = pC as IFeatureCursor;
      IFeature pFeat=pCur2.NextFeature();

      // With nothing selected, the selection cursor is empty, so every feature in the class is
      // processed instead.
      if (pFeat == null)
      {
        pCur2=pPtLayer.FeatureClass.Search (null,false);
        pFeat = pCur2.NextFeature();
      }

        while (pFeat != null)
        {
        // The value is zeroed first, so a station with no row for that day keeps 0 and the
        // InterpVal > 0 filter leaves it out of the interpolation.
        pFeat.set_Value(valInd, 0);

          string stationValue=Convert.ToString(pFeat.get_Value(nameInd));
        // Stations are matched on the NAME field, so the point layer's names must equal the
        // station keys in the weather table.
        weatherDB.weatherDataTable wt = WeatherTA.GetDataByStation(stationValue, year, jday);
        if (wt.Rows.Count > 0)
        {
          weatherDB.weatherRow dr = (weatherDB.weatherRow)wt.Rows[0];
          float val = Convert.ToSingle(dr[dbCol]);
          // Only refET values are scaled by 25.4, e.g. 0.2 is stored as 5.08; other columns are
          // stored as read.
          if (dbCol == "refET")
            val = val*25.4F;
          pFeat.set_Value(valInd, val);
          IPoint pPt = pFeat.Shape as IPoint;
          IMAware pMAware = pPt as IMAware;
          pMAware.MAware = true;
          pPt.Z = val;
        }
        pFeat.Store();
        pFeat=pCur2.NextFeature();
      }
      pWE.StopEditing(true);

      object missing = System.Type.Missing;

      IInterpolationOp pInterp = new RasterInterpolationOp() as IInterpolationOp;
      IRasterAnalysisEnvironment pEnv = pInterp as IRasterAnalysisEnvironment;
      IRasterAnalysisEnvironment pRasterEnv =
          new RasterSettings() as IRasterAnalysisEnvironment;

      object cs = cellSize;
      pEnv.SetCellSize(ESRI.ArcGIS.GeoAnalyst.esriRasterEnvSettingEnum.esriRasterEnvValue, ref cs);

      ESRI.ArcGIS.GeoAnalyst.esriRasterEnvSettingEnum env;

      // The envelope argument is overwritten here by the default environment extent, and that
      // extent is only applied when one has been set.
      pRasterEnv.GetExtent(out env, out pEnvelope);
        
      if (pEnvelope != null)
      {
        object ext = pEnvelope;
        pEnv.SetExtent(env, ref ext, ref missing);
      }
      
      IRasterRadius pRadius = new RasterRadius();
      double r = Convert.ToDouble(this.txtRadius.Text);
      // The radius box is rounded to an integer for SetVariable; Math.Round rounds halves to even,
      // e.g. 120.5 gives 120.
      pRadius.SetVariable((System.Int32)Math.Round(r,0), ref missing);
      IFeatureClassDescriptor pFD = new FeatureClassDescriptor() as IFeatureClassDescriptor;

      IQueryFilter pQF = new QueryFilterClass();
      pQF.WhereClause = "InterpVal > 0";


      pFD.Create(pFC, pQF, "InterpVal");
      try
      {
        IGeoDataset pResRaster = null;
        if (this.cmbInterp.Text == "IDW")
        {
           pResRaster = pInterp.IDW(pFD as IGeoDataset, 2.0, pRadius, ref missing);
        }
        else if (this.cmbInterp.Text == "Krige")
        {
          // Kriging always uses the spherical model here.
          pResRaster = pInterp.Krige(pFD as IGeoDataset, ESRI.ArcGIS.GeoAnalyst.esriGeoAnalysisSemiVariogramEnum.esriGeoAnalysisSphericalSemiVariogram, pRadius, false, ref missing);
        }

        return pResRaster;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Interpolation failed: " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Builds one interpolated raster for the typed date and weather type and adds it to the map as
    /// S_&lt;day of year&gt;_&lt;year&gt;.
    /// </summary>
    private void bBuildSingle_Click(object sender, System.EventArgs e)
    {

      if (!ArcGIS_utils.CheckDirectoryExists(txtOutdir.Text))
      {
        MessageBox.Show(txtOutdir.Text + " does not exist.");
        return;
      }
      IMap pMap = (m_app.Document as IMxDocument).ActiveView as IMap;
      IFeatureLayer pPtLayer = ArcGIS_utils.GetLayer(pMap, cmbPtTheme.Text) as IFeatureLayer;
      IDataset pDS = pPtLayer as IDataset;
      IWorkspaceEdit pWE = pDS.Workspace as IWorkspaceEdit;
      pWE.StartEditing(false);
      IFeatureClass pFC = pPtLayer.FeatureClass;
      string sName = "InterpVal";
      int ind = pFC.FindField(sName);
      if (ind == -1)
      {
        IFieldEdit fEdit = new FieldClass() as IFieldEdit;
        fEdit.Name_2 = sName;
        fEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
        fEdit.Length_2 = 24;
        fEdit.Required_2 = true;
        pFC.AddField(fEdit);
      }
      pWE.StopEditing(true);



        // The date is read as month/day/year, e.g. "6/1/2004" gives June 1 2004. Text without
        // three parts or with non-numeric parts throws here.
        string[] s=txtSingleDate.Text.Split('/');
      DateTime dt=new DateTime(Convert.ToInt32(s[2]),
                                Convert.ToInt32(s[0]), Convert.ToInt32(s[1]));
        string sLayer = "S_" + dt.DayOfYear + "_" + dt.Year;

        IEnvelope pEnvelope = (pMap as IActiveView).Extent;

        double cellSize = Convert.ToDouble(this.txtCellSize.Text);

      string type= cmbSingleWeatherType.Text;
        string tableName= "weather";
      if (type=="Wind")
      {
        tableName="weather";
        type = "windRun";
      }else if (type=="Reference ET")
      {
        tableName="weather";
        type = "refET";
      }
        
        // DayOfYear-1 keeps the same 0-based day as bInterpolate_Click.
        IRaster pRes = BuildRaster(pPtLayer, dt.DayOfYear - 1, dt.Year, cellSize, pEnvelope, tableName, type) as IRaster;
        if (pRes != null)
        {
          ArcGIS_utils.AddRaster(m_app.Document, pRes, sLayer);
        }
    }

    /// <summary>
    /// Points the weather table adapter at the chosen Access file through the Jet OLE DB provider
    /// and shows the path on the button.
    /// </summary>
    private void bChooseDB_Click(object sender, EventArgs e)
    {
      OpenFileDialog nDialog = new OpenFileDialog();
      nDialog.AddExtension = true;
      nDialog.Filter = "Access Databases (*.mdb) | *.mdb";
      if (nDialog.ShowDialog() == DialogResult.OK)
      {
        this.bChooseDB.Text = nDialog.FileName;
        this.bChooseDB.TextAlign = ContentAlignment.MiddleRight;

        OleDbConnectionStringBuilder csb = new OleDbConnectionStringBuilder();
        csb.Provider = "Microsoft.Jet.OLEDB.4.0";
        csb.DataSource = nDialog.FileName;
        this.WeatherTA.Connection.ConnectionString = csb.ConnectionString;

      }
    }

    /// <summary>
    /// Saves the extent of the view (item 0) or of the chosen raster as the default raster analysis
    /// environment. BuildRaster and bInterpolate_Click later read it back from new RasterSettings
    /// objects.
    /// </summary>
    private void bSetCurrentExtent_Click(object sender, EventArgs e)
    {
      IMxDocument pMxDoc = m_app.Document as IMxDocument;
      IMap pMap = pMxDoc.FocusMap;
      IRasterAnalysisEnvironment pRasterEnv =
          new RasterSettings() as IRasterAnalysisEnvironment;
      IEnvelope pEnv;
      if (this.cmbExtent.SelectedIndex == 0)
      {
        pEnv = (pMap as IActiveView).Extent;
      }
      else
      {
        IRasterLayer pRasterLayer = ArcGIS_utils.GetRasterLayerFromTOC(pMap, this.cmbExtent.Text);
        IRasterProps pRasterProps = pRasterLayer.Raster as IRasterProps;
        pEnv = pRasterProps.Extent;
      }
      object ext = pEnv;
      object missing = System.Type.Missing;
      pRasterEnv.SetExtent(ESRI.ArcGIS.GeoAnalyst.esriRasterEnvSettingEnum.esriRasterEnvValue, ref ext, ref missing);

      pRasterEnv.SetAsNewDefaultEnvironment();
    }

    /// <summary>
    /// The semivariogram list is shown only while Krige is chosen.
    /// </summary>
    private void cmbInterp_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.cmbSemiVariogram.Visible = (this.cmbInterp.Text == "Krige");
    }

    /// <summary>
    /// Shifts the target raster so its upper-left corner meets the source raster's, then writes it
    /// as a GRID named after the target file plus "_S" in the output directory. For example, source
    /// corner (1000, 5000) and target corner (990, 5010) give a shift of (10, -10). Nothing happens
    /// when the corners already match.
    /// </summary>
    private void bAlignRasters_Click(object sender, EventArgs e)
    {
      if (!ArcGIS_utils.CheckDirectoryExists(txtOutdir.Text))
      {
        MessageBox.Show(txtOutdir.Text + " does not exist.");
        return;
      }
      IMxDocument pMxDoc = m_app.Document as IMxDocument;
      IMap pMap = pMxDoc.FocusMap;
      IRasterLayer pTRasterLayer = ArcGIS_utils.GetRasterLayerFromTOC(pMap, cmbAlignTarget.Text);
      IRasterLayer pSRasterLayer = ArcGIS_utils.GetRasterLayerFromTOC(pMap, cmbAlignSource.Text);
      IRaster pTRaster = pTRasterLayer.Raster;
      IRaster pSRaster = pSRasterLayer.Raster;

      IRasterProps pRProps=pTRaster as IRasterProps;
      IEnvelope pTEnvelope=pRProps.Extent;
      pRProps=pSRaster as IRasterProps;
      IEnvelope pSEnvelope=pRProps.Extent;

      IPoint dPoint= new ESRI.ArcGIS.Geometry.Point();
      dPoint.X=pSEnvelope.UpperLeft.X-pTEnvelope.UpperLeft.X;
      dPoint.Y=pSEnvelope.UpperLeft.Y-pTEnvelope.UpperLeft.Y;
      if (dPoint.X!=0 || dPoint.Y!=0)
      {
        IRasterGeometryProc pShift=new RasterGeometryProc();
        pShift.Shift(dPoint.X,dPoint.Y,pTRaster);

        string fullPathName = pTRasterLayer.FilePath;
        int slashInd=fullPathName.LastIndexOf(Path.DirectorySeparatorChar);
        // Keeps only the file name after the last separator, e.g. "c:\data\et153" gives "et153"
        // and an output of "c:\grids\et153_S".
        fullPathName=fullPathName.Substring(slashInd+1,fullPathName.Length-slashInd-1);

        string outName=this.txtOutdir.Text+Path.DirectorySeparatorChar+fullPathName+"_S";

        pShift.Rectify( outName, "GRID",pTRaster);
        IRasterLayer pOutRL=new RasterLayer();
        pOutRL.CreateFromFilePath (outName);
        pOutRL.Name=pTRasterLayer.Name+" Shifted";

        pMap.AddLayer(pOutRL);
        pMxDoc.ActiveView.Refresh();
      }

    }

    public string HelpFile
    {
      get
      {          
          string s=System.Reflection.Assembly.GetExecutingAssembly().Location ;
          int ind=s.LastIndexOf(Path.DirectorySeparatorChar);
          s=s.Substring(0,ind);
          return "file://" + s + Path.DirectorySeparatorChar + "reset_seasonal.chm";
      }
    }

    private void bHelp_Click(object sender, EventArgs e)
    {
      Help.ShowHelp(null, HelpFile);
    }
	}
}
