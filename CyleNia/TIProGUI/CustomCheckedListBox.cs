using System;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A checked list box that also tells when an item's check has changed (AfterItemCheck):
    /// ItemCheck comes before the change, so CheckedItems does not show it yet; AfterItemCheck
    /// comes once it does.
    /// </summary>
    public class CustomCheckedListBox : CheckedListBox
    {
        /// <summary>
        /// An item's check has changed; CheckedItems shows the new state.
        /// </summary>
        public event EventHandler AfterItemCheck;

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)(() => AfterItemCheck?.Invoke(this, EventArgs.Empty)));
            }
            else
            {
                AfterItemCheck?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
