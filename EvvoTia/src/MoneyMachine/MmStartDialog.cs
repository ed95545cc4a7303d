/*
 * Builds a modal card that explains the Money Machine, shows it through ModernWindowHost and
 * returns the user's choice. The heading, lead text, fact lines and note are laid out in the order
 * given, above a decline button and a start button.
 */
using System.Windows;
using System.Windows.Controls;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// A small card that explains the Money Machine and asks whether to start it.
    /// </summary>
    internal sealed class MmStartDialog : MmCardWindow
    {
        /// <summary>True when the user chose to start.</summary>
        public static bool Ask(System.Windows.Forms.IWin32Window owner,
            string head, string lead, string[] facts, string note)
        {
            return ModernWindowHost.ShowDialog(new MmStartDialog(head, lead, facts, note), owner);
        }

        private MmStartDialog(string head, string lead, string[] facts, string note)
            : base("Money Machine")
        {
            Head(head ?? "", "TextBrush");
            Prose(lead, "TextMutedBrush");

            // A null facts array shows no fact lines instead of throwing.
            foreach (string f in facts ?? new string[0])
                Fact(f);

            Prose(note, "TextMutedBrush");

            Button later = AddButton("Maybe later", false, false,
                delegate { DialogResult = false; });
            AddButton("Let's go", true, false, delegate { DialogResult = true; });

            // Escape triggers the decline button, so it counts as not starting.
            later.IsCancel = true;
            // Focus is set once the window has loaded and starts on the decline button, not the
            // start button.
            Loaded += delegate { later.Focus(); };
        }
    }
}
