using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.QuickButtonEditorV2
{
    /// <summary>Helpers for lists of quick buttons.</summary>
    public static class QuickButtons
    {
        /// <summary>
        /// A list of copies of the buttons (empty for none), so editing them is safe. A clone is
        /// the same button: it keeps its ID.
        /// </summary>
        public static List<QuickButtonSetup> CloneAll(IEnumerable<QuickButtonSetup> buttons)
        {
            return buttons == null ? new List<QuickButtonSetup>() : buttons.Where(b => b != null).Select(Clone).ToList();
        }

        private static QuickButtonSetup Clone(QuickButtonSetup button)
        {
            QuickButtonSetup copy = button.Copy();
            copy.ID = button.ID;
            return copy;
        }
    }
}
