using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// An add-on that sees the rows of the windows that show row data (alert windows, top lists
    /// ...). The host window asks it for a menu item, passes its columns and rows through it, and
    /// saves and restores its settings with the window's layout.
    /// </summary>
    public interface IRowDataExtension
    {
        /// <summary>A name that tells this extension's layout settings apart.</summary>
        string GetId();

        /// <summary>The item the host adds to its context menu, or null for none.</summary>
        ToolStripMenuItem GetMenuItem(object host);

        /// <summary>The host's columns; the extension may add to them or return them as they are.</summary>
        IList<ColumnInfo> HandleColumnInfo(object host, IList<ColumnInfo> columns);

        /// <summary>The host's new rows; the extension may act on them and returns the rows to show.</summary>
        List<RowData> HandleRowData(object host, string windowName, IList<ColumnInfo> columns, List<RowData> rowDatas);

        void SaveToLayout(object host, XmlNode description);

        void RestoreFromLayout(object host, XmlNode description);
    }
}
