using System.Windows.Forms;
using CyleNia.TIProData;

namespace EvvoTia
{
    /// <summary>
    /// A column show/hide menu entry: it carries the column it stands for and shows the column's
    /// description.
    /// </summary>
    public class ColumnInfoToolStripMenuItem : ToolStripMenuItem
    {
        public ColumnInfoToolStripMenuItem(ColumnInfo columnInfo)
        {
            ColumnInfo = columnInfo;
            Text = columnInfo?.Description ?? "";
        }

        public ColumnInfo ColumnInfo { get; }
    }
}
