using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Marks a window with the colour of its link channel: its icon becomes a square of that
    /// colour (the program ships no channel images).
    /// </summary>
    public static class SymbolLinkingChannelsHelper
    {
        private const int SIZE = 16;

        /// <param name="form">The window.</param>
        /// <param name="windowKind">A short name of the kind of window ("AI", "Q", "BPLUS").</param>
        /// <param name="linkChannel">The window's channel.</param>
        public static void SetFormIcon(Form form, string windowKind, string linkChannel)
        {
            if (form == null || form.IsDisposed)
            {
                return;
            }
            using (Bitmap bitmap = new Bitmap(SIZE, SIZE))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (SolidBrush brush = new SolidBrush(SymbolLinkChannels.ColorOf(linkChannel)))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.FillRectangle(brush, 2, 2, SIZE - 4, SIZE - 4);
                }
                IntPtr handle = bitmap.GetHicon();
                form.Icon = (Icon)Icon.FromHandle(handle).Clone();
            }
        }

        /// <summary>
        /// Sets a window's icon to one made by the caller for its channel.
        /// </summary>
        /// <param name="form">The window.</param>
        /// <param name="icon">The icon; null leaves the window's icon as it is.</param>
        public static void SetFormIcon(Form form, Icon icon)
        {
            if (form == null || form.IsDisposed || icon == null)
            {
                return;
            }
            form.Icon = icon;
        }
    }
}
