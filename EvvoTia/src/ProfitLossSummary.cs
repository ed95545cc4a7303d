/*
 * Shows a one-row, read-only grid of shares bought and sold and of open, closed and total profit.
 * A ProfitLossRecord holds the values, and its attributes define the columns. Each property setter
 * turns the record into fresh row data and copies that data into the single RowData bound through
 * _rowDatas. The grid shows the new values after a refresh, and selections are cleared at once.
 * Columns are rebuilt when the font changes, and the width is then recalculated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace EvvoTia
{
  public class ProfitLossSummary : DataGridView
  {
    /// <summary>
    /// The grid's data source, holding only the one summary row.
    /// </summary>
    private BindingList<RowData> _rowDatas = new BindingList<RowData>();
    private ProfitLossRecord _profitLossRecord = new ProfitLossRecord();
    /// <summary>
    /// Setters replace this object's Data rather than the object itself, so the instance stays the
    /// one in the bound list.
    /// </summary>
    private RowData _profitLossRowData = new RowData();
    private IConnectionMaster _connectionMaster;

    /// <summary>
    /// Column descriptions read from the ColumnInfo attributes on ProfitLossRecord.
    /// </summary>
    private List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof(ProfitLossRecord), "TRADING_STRATEGY_GRID");
    private Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns = new Dictionary<ColumnInfo, DataGridViewColumn>();

    /// <summary>
    /// Setting any of these values updates the row data but does not repaint. RefreshData or
    /// Refresh shows the change.
    /// </summary>
    public int SharesBought
    {
      get { return _profitLossRecord.SharesBought; }
      set { _profitLossRecord.SharesBought = value; _profitLossRowData.Data = _profitLossRecord.ToRowData().Data; }
    }

    public int SharesSold
    {
      get { return _profitLossRecord.SharesSold; }
      set { _profitLossRecord.SharesSold = value; _profitLossRowData.Data = _profitLossRecord.ToRowData().Data; }
    }

    public decimal OpenPnL
    {
      get { return _profitLossRecord.OpenPnL; }
      set { _profitLossRecord.OpenPnL = value; _profitLossRowData.Data = _profitLossRecord.ToRowData().Data; }
    }

    public decimal ClosedPnL
    {
      get { return _profitLossRecord.ClosedPnL; }
      set { _profitLossRecord.ClosedPnL = value; _profitLossRowData.Data = _profitLossRecord.ToRowData().Data; }
    }

    public decimal TotalPnL
    {
      get { return _profitLossRecord.TotalPnL; }
      set { _profitLossRecord.TotalPnL = value; _profitLossRowData.Data = _profitLossRecord.ToRowData().Data; }
    }
	/// <summary>
	/// Header height plus every row's height plus 2 pixels. For example, a 23-pixel header and one
	/// 22-pixel row give 47.
	/// </summary>
	public int GridHeight
    {
      get
      {
        int height = ColumnHeadersHeight;
        foreach (DataGridViewRow row in Rows)
        {
          height += row.Height;
        }
        return height + 2;
      }
    }

    /// <summary>
    /// Sum of all column widths plus 3 pixels. It is used to size the control so no scroll bars are
    /// needed.
    /// </summary>
    public int GridWidth
    {
      get
      {
        int width = 0;
        foreach (DataGridViewColumn column in Columns)
        {
          width += column.Width;
        }
        return width + 3;
      }
    }

    public void RefreshData()
    {
      _profitLossRowData.Data = _profitLossRecord.ToRowData().Data;
      Refresh();
    }

    public ProfitLossSummary(IConnectionMaster connectionMaster)
    {
      _connectionMaster = connectionMaster;

      // The bound row is built from the record before DataSource is set, so the grid starts with
      // one row.
      _profitLossRowData = _profitLossRecord.ToRowData();
      if (!_rowDatas.Contains(_profitLossRowData))
      {
        _rowDatas.Add(_profitLossRowData);
      }

      AllowUserToAddRows = false;
      AllowUserToDeleteRows = false;
      AllowUserToOrderColumns = true;
      AllowUserToResizeRows = false;
      EditMode = DataGridViewEditMode.EditProgrammatically;
      RowHeadersVisible = false;
      SelectionMode = DataGridViewSelectionMode.CellSelect;

      SelectionChanged += new EventHandler(ProfitLossSummary_SelectionChanged);

      AutoSize = false;
      ScrollBars = ScrollBars.None;
      DataSource = _rowDatas;
      InstallColumns();

      Width = GridWidth;
    }

    /// <summary>
    /// Columns are rebuilt after the font change because they are created with the current font,
    /// and the width is then recalculated to fit them.
    /// </summary>
    public void selectTheFont()
    {
      Font = GuiEnvironment.FontSettings;
      InstallColumns();
      Width = GridWidth;
    }

    /// <summary>
    /// Clears the selection on every change, so no cell stays highlighted.
    /// </summary>
    private void ProfitLossSummary_SelectionChanged(object sender, EventArgs e)
    {
      ClearSelection();
    }

    /// <summary>
    /// Clears both column collections before adding, so repeated calls do not duplicate columns. If
    /// an exception occurs, the columns added so far are kept.
    /// </summary>
    private void InstallColumns()
    {
      try
      {
        Columns.Clear();
        _dataGridViewColumns.Clear();

        RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.Black;
        RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.Color.White;

        foreach (ColumnInfo column in _columns)
        {
          DataGridViewColumn dataGridViewColumn = DataCell.GetColumn(column, _connectionMaster, this, null, false, this.CreateGraphics(), this.Font, DataCell.SymbolPlusLayoutType.Normal);
          if (column.InternalCode == "TotalPnL")
          {
            // Only the total column gets a bold copy of the grid font.
            dataGridViewColumn.DefaultCellStyle.Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold);
          }
          _dataGridViewColumns.Add(column, dataGridViewColumn);
          Columns.Add(dataGridViewColumn);
        }
		
		Width = GridWidth;
      }
      catch (Exception ex)
      {
        string exstack = ex.StackTrace;
      }
    }
  }

  /// <summary>
  /// Property attributes supply the grid's display names and formats, and property order gives the
  /// column set read by RowDataHelper.
  /// </summary>
  public class ProfitLossRecord
  {
    [ColumnInfoAttribute(DisplayName = "Shares Bought", Format = "0")]
    public int SharesBought { get; set; }

    [ColumnInfoAttribute(DisplayName = "Shares Sold", Format = "0")]
    public int SharesSold { get; set; }

    [ColumnInfoAttribute(Format = "prof", DisplayName = "Open P&L")]
    public decimal OpenPnL { get; set; }

    [ColumnInfoAttribute(Format = "prof", DisplayName = "Closed P&L")]
    public decimal ClosedPnL { get; set; }

    [ColumnInfoAttribute(Format = "prof", DisplayName = "Total P&L")]
    public decimal TotalPnL { get; set; }

    /// <summary>
    /// Returns a new RowData built from the current property values.
    /// </summary>
    public RowData ToRowData()
    {
      return RowDataHelper.GetRowDataFromObject(this);
    }
  }
}
