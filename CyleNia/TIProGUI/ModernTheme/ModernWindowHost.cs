using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// Shows the modern windows and cards: a WPF window gets the theme and font resources and
    /// is put over its (WinForms) owner; a WinForms card is shown over its owner. The windows
    /// are taken as objects, so that a program where WPF cannot run can still show its
    /// WinForms cards through here.
    /// </summary>
    public static class ModernWindowHost
    {
        /// <summary>Readies a WPF window: theme and font resources, the Mc.* styles, owner.</summary>
        public static void Prepare(object window, WinForms.IWin32Window owner)
        {
            if (window is WinForms.Form form)
            {
                if (owner == null)
                {
                    form.StartPosition = WinForms.FormStartPosition.CenterScreen;
                }
                return;
            }
            PrepareWpf(window, owner);
        }

        /// <summary>Shows the window modally; true when it closed with a positive answer (OK for a WinForms card).</summary>
        public static bool ShowDialog(object window, WinForms.IWin32Window owner)
        {
            if (window is WinForms.Form form)
            {
                Prepare(form, owner);
                return form.ShowDialog(owner) == WinForms.DialogResult.OK;
            }
            return ShowDialogWpf(window, owner);
        }

        public static void Show(object window, WinForms.IWin32Window owner)
        {
            if (window is WinForms.Form form)
            {
                Prepare(form, owner);
                form.Show(owner);
                return;
            }
            ShowWpf(window, owner);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareWpf(object card, WinForms.IWin32Window owner)
        {
            Window window = (Window)card;
            ModernThemeService.Register(window.Resources);
            ModernFontService.Register(window.Resources);
            // The window's own styles of the same keys (a card's) come first.
            window.Resources.MergedDictionaries.Add(new ModernControlStyles());
            window.Closed += (s, e) =>
            {
                ModernThemeService.Unregister(window.Resources);
                ModernFontService.Unregister(window.Resources);
            };
            if (owner != null && owner.Handle != System.IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = owner.Handle;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (window.Owner == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ShowDialogWpf(object card, WinForms.IWin32Window owner)
        {
            PrepareWpf(card, owner);
            return ((Window)card).ShowDialog() == true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowWpf(object card, WinForms.IWin32Window owner)
        {
            PrepareWpf(card, owner);
            ((Window)card).Show();
        }
    }
}
