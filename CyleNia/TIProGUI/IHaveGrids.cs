using System.Collections.Generic;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window whose grids follow the grid options (lines, row height, fonts).
    /// </summary>
    public interface IHaveGrids
    {
        List<DataGridView> DataGrids { get; }
    }
}
