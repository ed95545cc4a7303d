/*
 * Checks RowDataHelper and DataCell on a small Trade class. The tests cover column definitions
 * built from ColumnInfo attributes, rows built from object properties, private rows that hide or
 * replace values, stable sorting with missing values last, visibility of grid columns, and cell
 * formatting. Trade has three properties with the attribute and one without, showing that only
 * attributed properties become columns and row values. Sorting reorders a BindingList in place.
 * AddRowData puts a new row at its sorted position or at the end.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    public class RowDataHelperTests
    {
        /// <summary>
        /// Balance has no DisplayName, so its description falls back to the property name.
        /// NotAColumn has no attribute at all.
        /// </summary>
        private class Trade
        {
            [ColumnInfo(DisplayName = "Symbol", SizeHint = "XXXXX")]
            public string Symbol { get; set; }

            [ColumnInfo(DisplayName = "Profit", Format = "profit", DefaultVisible = false)]
            public double Profit { get; set; }

            [ColumnInfo(Format = "2")]
            public double Balance { get; set; }

            public string NotAColumn { get; set; }
        }

        /// <summary>
        /// Builds a row with only Symbol and Profit. Profit may be null, giving a row with no value
        /// to sort on.
        /// </summary>
        private static RowData Row(string symbol, object profit)
        {
            RowData row = new RowData();
            row.Data["Symbol"] = symbol;
            row.Data["Profit"] = profit;
            return row;
        }

        [Fact]
        public void ColumnsAndRowsComeFromTheAttributesOfAClass()
        {
            List<ColumnInfo> columns = RowDataHelper.GetColumnInfoFromClass(typeof(Trade), "TEST_GRID");
            // Columns come in declaration order, keyed by property name.
            Assert.Equal(new[] { "Symbol", "Profit", "Balance" }, columns.Select(c => c.InternalCode));
            Assert.Equal("Balance", columns[2].Description);
            Assert.False(columns[1].DefaultVisible);

            Trade trade = new Trade { Symbol = "MSFT", Profit = 12.5, Balance = 100, NotAColumn = "x" };
            RowData row = RowDataHelper.GetRowDataFromObject(trade);
            // The source object itself is also stored, under the key "object".
            Assert.Same(trade, row.Data["object"]);
            Assert.Equal(12.5, row.Data["Profit"]);
            Assert.False(row.Data.ContainsKey("NotAColumn"));

            // Balance is listed as private and shows PRIVATE_VALUE. Symbol is given an explicit
            // replacement, which is used as it is.
            RowData hidden = RowDataHelper.GetRowDataFromObjectPrivately(trade, new List<string> { "Balance" }, new Dictionary<string, object> { { "Symbol", "M***" } });
            Assert.Equal(RowDataHelper.PRIVATE_VALUE, hidden.Data["Balance"]);
            Assert.Equal("M***", hidden.Data["Symbol"]);
        }

        [Fact]
        public void SortingKeepsMissingValuesLastAndEqualRowsInOrder()
        {
            ColumnInfo profit = new ColumnInfo { InternalCode = "Profit", WireName = "Profit" };
            // A and D tie at 5.0, and B has no value.
            RowData a = Row("A", 5.0), b = Row("B", null), c = Row("C", 20.0), d = Row("D", 5.0);
            BindingList<RowData> rows = new BindingList<RowData> { a, b, c, d };

            RowDataHelper.DoSorting(null, rows, profit, SortType.Descending);
            // Descending gives 20 (C), 5 (A), 5 (D), then missing (B). The tie keeps A before D,
            // and the row with no value goes last.
            Assert.Equal(new[] { c, a, d, b }, rows);
            Assert.False(RowDataHelper.OutOfSortOrder(rows.ToList(), profit, SortType.Descending));

            RowDataHelper.DoSorting(null, rows, profit, SortType.A_TO_Z);
            // A_TO_Z gives 5, 5, 20, then missing, so the null row stays last in this direction
            // too. The list now counts as out of order for Descending.
            Assert.Equal(new[] { a, d, c, b }, rows);
            Assert.True(RowDataHelper.OutOfSortOrder(rows.ToList(), profit, SortType.Descending));

            // A new row goes to its place while sorting, to the end otherwise.
            RowData e = Row("E", 10.0);
            // With sorting on, E at 10.0 is inserted between the 5.0 rows and the 20.0 row.
            RowDataHelper.AddRowData(rows, e, true, profit, SortType.Ascending);
            Assert.Equal(new[] { a, d, e, c, b }, rows);
            RowData f = Row("F", 1.0);
            // With sorting off, F goes to the end, even though 1.0 would sort first.
            RowDataHelper.AddRowData(rows, f, false, profit, SortType.Ascending);
            Assert.Same(f, rows.Last());
        }

        [Fact]
        public void OnlyTheChosenAndTheRequiredColumnsStayVisible()
        {
            List<ColumnInfo> columns = RowDataHelper.GetColumnInfoFromClass(typeof(Trade), "TEST_GRID");
            Dictionary<ColumnInfo, DataGridViewColumn> grid = columns.ToDictionary(c => c, c => (DataGridViewColumn)DataCell.GetColumn(c, null, null, null));
            // Symbol is chosen, and Balance is required, matched by InternalCode alone. Profit is
            // neither, so two of the three columns stay visible while all three remain in the
            // grid.
            RowDataHelper.ApplyVisibleColumns(new[] { "Symbol" }, columns, new[] { new ColumnInfo { InternalCode = "Balance" } }, grid);
            Assert.Equal(new[] { "Symbol", "Balance" }, RowDataHelper.GetVisibleColumns(grid).Select(c => c.InternalCode));
            Assert.Equal(3, RowDataHelper.GetAllColumns(grid).Count);
            // Finds the ColumnInfo key from its grid column.
            Assert.Same(columns[1], RowDataHelper.GetKeyFromValue(grid, grid[columns[1]]));
        }

        [Fact]
        public void CellsShowTheirValuesInTheColumnsFormat()
        {
            Assert.Equal("On", DataCell.Format(new ColumnInfo { Format = "onoff" }, true));
            // Format "2" uses N2, so the expected string is built with the same culture-dependent
            // format.
            Assert.Equal((1234.5).ToString("N2"), DataCell.Format(new ColumnInfo { Format = "2" }, 1234.5));
            Assert.Equal("", DataCell.Format(new ColumnInfo { Format = "2" }, null));
            // Units are added after a space.
            Assert.Equal("3 Shares", DataCell.Format(new ColumnInfo { Format = "0", Units = "Shares" }, 3));
            // Five and a half minutes shows as 5 minutes, so the part of a minute is dropped.
            Assert.Equal("5 minutes ago", DataCell.RelativeTime(new System.DateTime(2026, 1, 1, 10, 0, 0), new System.DateTime(2026, 1, 1, 10, 5, 30)));
        }
    }
}
