using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.ToolbarV2
{
    /// <summary>
    /// The v2 toolbar as the other parts see it: its menus (by the menu item's name) and the
    /// screen bounds of its buttons and of the rows of its open menus.
    /// </summary>
    public class ToolbarV2View
    {
        private readonly ToolStrip _strip;

        public ToolbarV2View(ToolStrip strip)
        {
            _strip = strip;
        }

        private ToolStripMenuItem Menu(string name)
        {
            return _strip.Items.Find(name, true).OfType<ToolStripMenuItem>().FirstOrDefault();
        }

        /// <summary>Opens a menu; false when there is no such menu.</summary>
        public bool OpenMenu(string name)
        {
            ToolStripMenuItem menu = Menu(name);
            if (menu == null || !menu.Available)
            {
                return false;
            }
            menu.ShowDropDown();
            return true;
        }

        public void CloseMenu(string name)
        {
            Menu(name)?.HideDropDown();
        }

        public bool IsMenuOpen(string name)
        {
            ToolStripMenuItem menu = Menu(name);
            return menu != null && menu.DropDown.Visible;
        }

        /// <summary>
        /// The screen bounds of a row of an open menu; empty when the menu is closed or the row
        /// is not in it. With reveal, a row scrolled out of sight is brought into view first.
        /// </summary>
        public Rectangle RowBounds(string name, ToolStripItem row, bool reveal)
        {
            ToolStripMenuItem menu = Menu(name);
            if (menu == null || row == null || !menu.DropDown.Visible || row.Owner != menu.DropDown)
            {
                return Rectangle.Empty;
            }
            if (reveal && !row.Visible)
            {
                row.Select();
            }
            Rectangle bounds = row.Bounds;
            return bounds.Width <= 0 || bounds.Height <= 0 ? Rectangle.Empty : menu.DropDown.RectangleToScreen(bounds);
        }

        /// <summary>The screen bounds of a toolbar button; empty when it is not shown.</summary>
        public Rectangle ButtonBounds(string name)
        {
            ToolStripItem item = _strip.Items.Find(name, false).FirstOrDefault();
            if (item == null || !item.Visible || !_strip.IsHandleCreated)
            {
                return Rectangle.Empty;
            }
            return _strip.RectangleToScreen(item.Bounds);
        }
    }
}
