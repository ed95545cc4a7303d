using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A list view in details view that sorts its rows when a column header is clicked, and
    /// marks the sort column with an arrow after its header text. A second click on the same
    /// column reverses the order. Numbers sort as numbers, other values as text.
    /// </summary>
    public class ListViewWithColumnArrow : ListView
    {
        private const string UP = " \u25B2";
        private const string DOWN = " \u25BC";

        private int _sortColumn = -1;
        private SortOrder _order = SortOrder.None;

        public ListViewWithColumnArrow()
        {
            FullRowSelect = true;
        }

        /// <summary>
        /// The column the rows are sorted by, -1 for none.
        /// </summary>
        public int SortColumn
        {
            get { return _sortColumn; }
        }

        public SortOrder Order
        {
            get { return _order; }
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            SortBy(e.Column, e.Column == _sortColumn && _order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
        }

        /// <summary>
        /// Sorts the rows by a column in an order and moves the arrow to its header.
        /// </summary>
        public void SortBy(int column, SortOrder order)
        {
            if (_sortColumn >= 0 && _sortColumn < Columns.Count)
            {
                Columns[_sortColumn].Text = WithoutArrow(Columns[_sortColumn].Text);
            }
            _sortColumn = column;
            _order = order;
            if (column >= 0 && column < Columns.Count && order != SortOrder.None)
            {
                Columns[column].Text = WithoutArrow(Columns[column].Text) + (order == SortOrder.Ascending ? UP : DOWN);
            }
            ListViewItemSorter = new ItemComparer(column, order);
            Sort();
        }

        private static string WithoutArrow(string text)
        {
            return text.EndsWith(UP) || text.EndsWith(DOWN) ? text.Substring(0, text.Length - UP.Length) : text;
        }

        private sealed class ItemComparer : IComparer
        {
            private readonly int _column;
            private readonly SortOrder _order;

            public ItemComparer(int column, SortOrder order)
            {
                _column = column;
                _order = order;
            }

            public int Compare(object x, object y)
            {
                if (_order == SortOrder.None)
                {
                    return 0;
                }
                string a = Text(x as ListViewItem);
                string b = Text(y as ListViewItem);
                double first;
                double second;
                int result = double.TryParse(a, NumberStyles.Any, CultureInfo.CurrentCulture, out first)
                    && double.TryParse(b, NumberStyles.Any, CultureInfo.CurrentCulture, out second)
                    ? first.CompareTo(second)
                    : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
                return _order == SortOrder.Ascending ? result : -result;
            }

            private string Text(ListViewItem item)
            {
                return item == null || _column < 0 || _column >= item.SubItems.Count ? "" : item.SubItems[_column].Text;
            }
        }
    }
}
