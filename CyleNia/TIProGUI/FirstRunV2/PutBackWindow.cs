using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>After the tour: put the person's own windows back, or keep the tour's?</summary>
    public static class PutBackWindow
    {
        /// <summary>True to put the person's windows back.</summary>
        public static bool Ask(IWin32Window owner)
        {
            return MessageBox.Show(owner,
                "The tour is over. Put your own windows back? (No keeps the tour's windows; your layout is kept in Backups.)",
                "Your windows", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
