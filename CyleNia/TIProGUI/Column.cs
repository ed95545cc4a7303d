using System.Windows.Forms;
using CyleNia.TIProData;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A grid column that shows one ColumnInfo of RowData rows (the grid's DataSource is a
    /// BindingList of RowData). Its cells are DataCells. Made by DataCell.GetColumn.
    /// </summary>
    public class Column : DataGridViewColumn
    {
        public Column() : base(new DataCell())
        {
        }

        /// <summary>
        /// What the column shows.
        /// </summary>
        public ColumnInfo ColumnInfo { get; set; }

        /// <summary>
        /// How the symbol column draws its company logo.
        /// </summary>
        public DataCell.SymbolPlusLayoutType SymbolPlusLayout { get; set; } = DataCell.SymbolPlusLayoutType.NoSymbolPlus;

        public override object Clone()
        {
            Column copy = (Column)base.Clone();
            copy.ColumnInfo = ColumnInfo;
            copy.SymbolPlusLayout = SymbolPlusLayout;
            return copy;
        }
    }
}
