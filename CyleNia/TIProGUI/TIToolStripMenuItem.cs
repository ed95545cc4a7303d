using System;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A menu item that another part adds to a kind of window (GuiEnvironment.AddExtraMenuItem).
    /// A click runs ClickedCode with the item and the window whose menu holds it.
    /// </summary>
    public class TIToolStripMenuItem : ToolStripMenuItem
    {
        /// <summary>The kind of window whose menus get the item.</summary>
        public TIFormType TIFormType { get; set; }

        /// <summary>False when the item is disabled in limited mode (GuiEnvironment.LimitedMode).</summary>
        public bool EnabledInLimitedMode { get; set; } = true;

        public Action<TIToolStripMenuItem, Form> ClickedCode { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ToolStrip owner = Owner;
            while (owner is ToolStripDropDown && ((ToolStripDropDown)owner).OwnerItem != null)
            {
                owner = ((ToolStripDropDown)owner).OwnerItem.Owner;
            }
            Control source = owner is ContextMenuStrip ? ((ContextMenuStrip)owner).SourceControl : owner;
            ClickedCode?.Invoke(this, source == null ? null : source.FindForm());
        }
    }
}
