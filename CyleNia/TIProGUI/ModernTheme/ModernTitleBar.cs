/*
 * Colours a WinForms window's title bar through the desktop window manager in dwmapi.dll. Apply
 * sets the dark-mode flag and the caption, text and border colours, but only on a live window
 * whose handle exists. Follow takes its colours from a palette callback and runs Apply at once,
 * again whenever the handle is created, and on each ModernThemeService change until the form
 * closes. Each colour goes from a WPF brush to a System.Drawing colour and then to a packed int.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// Colours a window's title bar (Windows 10 and later, through the desktop window manager).
    /// Where that is not there, the title bar keeps the system's colours.
    /// </summary>
    public static class ModernTitleBar
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_BORDER_COLOR = 34;
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

        public static void Apply(Form window, bool dark, System.Drawing.Color caption, System.Drawing.Color text, System.Drawing.Color border)
        {
            if (window == null || window.IsDisposed || !window.IsHandleCreated)
            {
                return;
            }
            // Only a missing dwmapi.dll or a missing entry point is caught, which leaves the
            // system's colours in place.
            try
            {
                int on = dark ? 1 : 0;
                DwmSetWindowAttribute(window.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref on, sizeof(int));
                Set(window.Handle, DWMWA_CAPTION_COLOR, caption);
                Set(window.Handle, DWMWA_TEXT_COLOR, text);
                Set(window.Handle, DWMWA_BORDER_COLOR, border);
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
            }
        }

        /// <summary>Colours the window's title bar after the palette, now and at every theme change.</summary>
        public static void Follow(Form window, Func<ModernPalette> palette)
        {
            Action apply = () =>
            {
                ModernPalette p = palette?.Invoke();
                if (p == null)
                {
                    return;
                }
                // The title bar is dark when the palette is not light. The caption takes BgBrush,
                // the text takes TextBrush and the edge takes BorderBrush.
                Apply(window, !p.IsLight, ColorOf(p, "BgBrush"), ColorOf(p, "TextBrush"), ColorOf(p, "BorderBrush"));
            };
            EventHandler changed = (s, e) =>
            {
                if (window.IsDisposed)
                {
                    return;
                }
                // Changed may be raised off the window's thread, so apply is queued onto the
                // thread that owns the window.
                if (window.InvokeRequired)
                {
                    window.BeginInvoke(apply);
                }
                else
                {
                    apply();
                }
            };
            window.HandleCreated += (s, e) => apply();
            ModernThemeService.Changed += changed;
            // Unhooking the static event on close means a closed window is no longer held or
            // repainted.
            window.FormClosed += (s, e) => ModernThemeService.Changed -= changed;
            apply();
        }

        private static System.Drawing.Color ColorOf(ModernPalette palette, string token)
        {
            // A token that is not a solid brush falls back to gray.
            Color color = palette[token] is SolidColorBrush brush ? brush.Color : Colors.Gray;
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static void Set(IntPtr window, int attribute, System.Drawing.Color color)
        {
            // Packs the colour as 0x00BBGGRR with alpha dropped, so the dark BgBrush (R 1B, G 1D,
            // B 23) becomes 0x00231D1B.
            int colorRef = color.R | (color.G << 8) | (color.B << 16);
            DwmSetWindowAttribute(window, attribute, ref colorRef, sizeof(int));
        }
    }
}
