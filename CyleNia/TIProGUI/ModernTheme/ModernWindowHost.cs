using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// Shows the modern windows and cards: gives them the theme and font resources and puts
    /// them over their (WinForms) owner. A WinForms card is shown the same way.
    /// </summary>
    public static class ModernWindowHost
    {
        /// <summary>Readies a WPF window: theme and font resources, owner.</summary>
        public static void Prepare(Window window, WinForms.IWin32Window owner)
        {
            ModernThemeService.Register(window.Resources);
            ModernFontService.Register(window.Resources);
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

        /// <summary>Shows the window modally; true when it closed with a positive answer.</summary>
        public static bool ShowDialog(Window window, WinForms.IWin32Window owner)
        {
            Prepare(window, owner);
            return window.ShowDialog() == true;
        }

        public static void Show(Window window, WinForms.IWin32Window owner)
        {
            Prepare(window, owner);
            window.Show();
        }

        /// <summary>Shows a WinForms card modally; true when it closed with OK.</summary>
        public static bool ShowDialog(WinForms.Form form, WinForms.IWin32Window owner)
        {
            if (owner == null)
            {
                form.StartPosition = WinForms.FormStartPosition.CenterScreen;
            }
            return form.ShowDialog(owner) == WinForms.DialogResult.OK;
        }
    }
}
