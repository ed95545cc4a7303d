using System;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI.DockV2;

namespace CyleNia.TIProGUI.EocV2
{
    /// <summary>
    /// The menus that open v2 end-of-candle windows, one item a kind.
    /// </summary>
    public static class EocMenu
    {
        /// <summary>
        /// The "Premium RBI and GBI v2" menu item: the previews, then a "Confirmed" submenu.
        /// </summary>
        public static ToolStripMenuItem Create(Action<EocKind> open)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem("Premium RBI and GBI v2");
            ToolStripMenuItem confirmed = new ToolStripMenuItem("Confirmed");
            foreach (EocKind kind in EocKind.All)
            {
                EocKind chosen = kind;
                ToolStripMenuItem item = new ToolStripMenuItem(kind.Name, null, (sender, e) => open(chosen));
                (kind.Preview ? menu : confirmed).DropDownItems.Add(item);
            }
            menu.DropDownItems.Add(confirmed);
            return menu;
        }

        /// <summary>
        /// Adds one entry a kind to the dock windows' add menu.
        /// </summary>
        public static void RegisterInDockMenu(Func<EocKind, Action<MainDockForm>> add)
        {
            foreach (EocKind kind in EocKind.All)
                DockAddMenu.Register("End of Candle v2: " + kind.Name, add(kind));
        }
    }
}
