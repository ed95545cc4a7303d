/*
 * Gives a DataGridView a header context menu for showing and hiding its columns. The constructor
 * finds the send manager through the connection master, resolves the column list from the class
 * name, and builds one checkable item per column, sorted by description. It attaches that one menu
 * to every column header. Opening refreshes the check marks from current column visibility.
 * Clicking an item toggles its column, records the change as a use case, and if every grid column
 * is then hidden, shows the first resolved column again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;


namespace EvvoTia
{
    public class RobotColumnHide
    {
        DataGridView _dgv;
        List<ColumnInfo> _columns;
        /// <summary>
        /// Maps each ColumnInfo to its grid column; supplied by the caller and shared with the
        /// grid's owner, so visibility changes made here act on the caller's columns.
        /// </summary>
        Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns;
        IConnectionMaster _connectionMaster;
        ISendManager _sendManager;
        ContextMenuStrip _contextMenuStrip;
        public RobotColumnHide(DataGridView dgv, Dictionary<ColumnInfo, DataGridViewColumn> dataGridViewColumns, string className)
        {
            _dgv = dgv;
            _dataGridViewColumns = dataGridViewColumns;

            _connectionMaster = GuiEnvironment.FindConnectionMaster("");
            _sendManager = _connectionMaster.SendManager;
            // Must run before BuildColumnContextMenu, which reads _columns' contents through its
            // argument and looks each one up in _dataGridViewColumns.
            _columns = setColumnClassType(className);

            // All headers share this single menu instance, so the check state is the same wherever
            // the user right-clicks.
            _contextMenuStrip = BuildColumnContextMenu(_columns);
            foreach (var col in _dgv.Columns)
            {
                ((DataGridViewColumn)col).HeaderCell.ContextMenuStrip = _contextMenuStrip;
                ((DataGridViewColumn)col).HeaderCell.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            }

        }

        /// <summary>
        /// Every known class name resolves its columns under the same grid code; an unrecognised
        /// name falls through and returns the empty list.
        /// </summary>
        private List<ColumnInfo> setColumnClassType(string testClass)
        {
            List<ColumnInfo> rt = new List<ColumnInfo>();
            switch (testClass)
            {
                case "TradingStrategy":
                    rt = RowDataHelper.GetColumnInfoFromClass(
                        typeof(TradingStrategy),
                        "TRADING_STRATEGY_GRID");
                    break;
                case "Position":
                    rt = RowDataHelper.GetColumnInfoFromClass(
                        typeof(Position),
                        "TRADING_STRATEGY_GRID");
                    break;
                case "TradeOrder":
                    rt = RowDataHelper.GetColumnInfoFromClass(
                        typeof(TradeOrder),
                        "TRADING_STRATEGY_GRID");
                    break;
                case "RobotMessage":
                    rt = RowDataHelper.GetColumnInfoFromClass(
                        typeof(RobotMessage),
                        "TRADING_STRATEGY_GRID");
                    break;
                case "TradeExecution":
                    rt = RowDataHelper.GetColumnInfoFromClass(
                        typeof(TradeExecution),
                        "TRADING_STRATEGY_GRID");
                    break;
                case "Account":
                    rt = RowDataHelper.GetColumnInfoFromClass(
                        typeof(Account),
                        "TRADING_STRATEGY_GRID");
                    break;
            }
            return rt;
        }
        /// <summary>
        /// Re-syncs each item's check mark with its column's Visible flag before display, so
        /// changes made outside this menu are reflected; items whose ColumnInfo is not in the map
        /// keep their previous state.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender,CancelEventArgs e)
        {
            if (sender is ContextMenuStrip cms)
            {
                foreach (ColumnInfoToolStripMenuItem item in cms.Items.OfType<ColumnInfoToolStripMenuItem>().ToList())
                {
                    ColumnInfo ci = item.ColumnInfo;
                    if (_dataGridViewColumns.ContainsKey(ci))
                    {
                        DataGridViewColumn column = _dataGridViewColumns[ci];
                        item.Checked = column.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Indexes the map directly, so every column in the list must have an entry or a
        /// KeyNotFoundException is thrown; each item starts checked to match current visibility.
        /// </summary>
        private ContextMenuStrip BuildColumnContextMenu(List<ColumnInfo> columns)
        {
            ContextMenuStrip rt = new ContextMenuStrip();
            foreach (ColumnInfo ci in columns.OrderBy(x => x.Description).ToList())
            {
                var column = _dataGridViewColumns[ci];
                ColumnInfoToolStripMenuItem cim = new ColumnInfoToolStripMenuItem(ci);
                cim.Checked = column.Visible;
                cim.Click += columnInfoToolStripMenuItem_Click;
                rt.Items.Add(cim);
            }
            return rt;
        }

        private void columnInfoToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (sender is ColumnInfoToolStripMenuItem cim)
            {
                ColumnInfo ci = cim.ColumnInfo;
                if (_dataGridViewColumns.ContainsKey(ci))
                {
                    var column = _dataGridViewColumns[ci];
                    // The recorded suffix is the visibility the column is about to get, computed
                    // before the toggle: hiding a visible column records "False".
                    GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.ColumnVisibility." + ci.InternalCode + "." + (!column.Visible).ToString(), _sendManager);
                    column.Visible = !column.Visible;
                    // Runs after the toggle so the just-hidden column is counted.
                    checkIfAllMadeInvisible();
                }
            }
        }

        /// <summary>
        /// Counts every column in the grid, not only mapped ones. For example, with 5 columns and
        /// the last visible one hidden, 5 equals 5, so the first entry of _columns (unsorted class
        /// order, not menu order) is made visible again.
        /// </summary>
        private void checkIfAllMadeInvisible()
        {
            int totalColumns = _dgv.Columns.Count;
            int madeInvisible = 0;
            foreach (var column in _dgv.Columns)
            {
                if (!((DataGridViewColumn)column).Visible)
                {
                    madeInvisible++;
                }
            }
            if (madeInvisible == totalColumns)
            {
                _dataGridViewColumns[_columns[0]].Visible = true;
            }
        }
    }
}
