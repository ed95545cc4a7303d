using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>Puts a modern view into a WinForms window, in a frame that follows the window's title.</summary>
    public static class ModernFrameChrome
    {
        /// <summary>The host control (filling the window) with the view in its frame; the caller adds it.</summary>
        public static ModernFrameHost Attach(Form window, FrameworkElement view, ImageSource icon)
        {
            ModernFrame frame = new ModernFrame(icon) { View = view, Title = window.Text };
            window.TextChanged += (s, e) => frame.Title = window.Text;
            return new ModernFrameHost(frame) { Dock = DockStyle.Fill };
        }
    }
}
