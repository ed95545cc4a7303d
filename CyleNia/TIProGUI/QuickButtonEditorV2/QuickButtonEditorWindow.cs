using System.Windows.Forms;

namespace CyleNia.TIProGUI.QuickButtonEditorV2
{
    /// <summary>
    /// Edits one quick button. The editing is the quick button form's; this returns the
    /// edited button, or null when the user cancelled.
    /// </summary>
    public static class QuickButtonEditorWindow
    {
        /// <param name="mode">"Add" or "Edit", as the quick button form takes it.</param>
        public static QuickButtonSetup Edit(string mode, QuickButtonSetup button, IWin32Window owner)
        {
            using (QuickButtonForm form = new QuickButtonForm(mode, button == null ? new QuickButtonSetup() : button.Copy()))
            {
                return form.ShowDialog(owner) == DialogResult.OK ? form.QuickButtonSetup : null;
            }
        }
    }
}
