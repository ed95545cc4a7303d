using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that shows its context menu, to which the layout items are added.
    /// </summary>
    public interface IContextMenuStrip
    {
        ContextMenuStrip MyContextMenuStrip { get; }
    }
}
