using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The grid of a window that shows the server's rows (the top list, alert and Market Explorer
    /// windows): filling the window, bound to its rows, with the window's menu, its columns from
    /// the server's column list, and a double click on a row sending the row's symbol to the
    /// window's link channel.
    /// </summary>
    public static class RowDataGrid
    {
        /// <summary>
        /// Sets the grid up and puts it in the window.
        /// </summary>
        /// <param name="linkChannel">The window's link channel at the time of the double click.</param>
        public static void SetUp(Form owner, DataGridView grid, BindingList<RowData> rows, ContextMenuStrip menu, Func<string> linkChannel)
        {
            grid.Dock = DockStyle.Fill;
            grid.SetGridDefaults();
            grid.DataSource = rows;
            grid.ContextMenuStrip = menu;
            grid.CellDoubleClick += (sender, e) =>
            {
                if (e.RowIndex < 0 || e.RowIndex >= rows.Count)
                {
                    return;
                }
                RowData row = rows[e.RowIndex];
                string symbol = row.GetSymbol("");
                if (symbol != "")
                {
                    GuiEnvironment.sendSymbolToExternalConnector(symbol, "", "", owner, row, false, owner.Text, false, linkChannel(), GuiEnvironment.GetDockWindowID(owner));
                }
            };
            owner.Controls.Add(grid);
            owner.ContextMenuStrip = menu;
            // The window's handle is made here, on the thread that builds the window, so that the
            // server's answers reach that thread also before a restored window is shown.
            IntPtr handle = owner.Handle;
        }

        /// <summary>
        /// Replaces the grid's columns with one column a server column.
        /// </summary>
        public static void ShowColumns(Form owner, DataGridView grid, IEnumerable<ColumnInfo> columns, IConnectionMaster connectionMaster)
        {
            grid.Columns.Clear();
            using (Graphics graphics = grid.CreateGraphics())
            {
                foreach (ColumnInfo column in columns)
                {
                    Column gridColumn = DataCell.GetColumn(column, connectionMaster, owner, null, false, graphics, grid.Font);
                    RowDataHelper.SetHeaderCellDefaults(gridColumn.HeaderCell);
                    grid.Columns.Add(gridColumn);
                }
            }
        }

        /// <summary>
        /// Replaces the rows with a whole new list, in one change of the grid.
        /// </summary>
        public static void ShowRows(BindingList<RowData> rows, IEnumerable<RowData> list)
        {
            rows.RaiseListChangedEvents = false;
            rows.Clear();
            foreach (RowData row in list)
            {
                rows.Add(row);
            }
            rows.RaiseListChangedEvents = true;
            rows.ResetBindings();
        }

        /// <summary>
        /// Runs code from the server's thread on the window's thread (whose handle SetUp made);
        /// nothing once the window is gone.
        /// </summary>
        public static void OnUiThread(Form owner, MethodInvoker code)
        {
            if (owner.IsDisposed || owner.Disposing || !owner.IsHandleCreated)
            {
                return;
            }
            owner.BeginInvokeIfRequired(code);
        }
    }
}
