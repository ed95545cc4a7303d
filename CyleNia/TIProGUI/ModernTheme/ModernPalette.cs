using System;
using System.Windows;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// The brushes of one theme, by token (BgBrush, TextBrush ...), plus colour helpers.
    /// </summary>
    public class ModernPalette : ResourceDictionary
    {
        private static readonly string[] Tokens =
        {
            "BgBrush", "SurfaceBrush", "TextBrush", "TextMutedBrush", "BorderBrush", "AccentBrush", "GainBrush", "LossBrush",
            "ChromeBrush", "LineBrush", "LineHoverBrush", "LossSoftBrush", "RowSelectedWashBrush", "TextDimBrush"
        };

        private ModernPalette(bool isLight, params uint[] colors)
        {
            IsLight = isLight;
            for (int i = 0; i < Tokens.Length; i++)
            {
                SolidColorBrush brush = new SolidColorBrush(FromArgb(colors[i]));
                brush.Freeze();
                this[Tokens[i]] = brush;
            }
        }

        public bool IsLight { get; }

        /// <summary>
        /// The palette of a theme ("Light", anything else is dark). The chrome, line, soft loss and
        /// dim text tokens are Brokerage Plus ver2's (ThemePalette); the selected row wash is the
        /// accent at the alpha of that view's selection tint.
        /// </summary>
        public static ModernPalette For(string theme)
        {
            if (theme == ModernThemeService.Light)
            {
                return new ModernPalette(true, 0xFFF7F7F9, 0xFFFFFFFF, 0xFF1E1E24, 0xFF6B6B76, 0xFFD4D4DC, 0xFF2F6FDE, 0xFF1E8E3E, 0xFFC62828,
                    0xFFF1F5F9, 0xFFE2E8F0, 0xFFCBD5E1, 0x24DC2626, 0x522F6FDE, 0xFF94A3B8);
            }
            return new ModernPalette(false, 0xFF1B1D23, 0xFF24272F, 0xFFE8E8EE, 0xFF9A9AA6, 0xFF3A3E4A, 0xFF4C8DFF, 0xFF3DDC84, 0xFFFF5A5A,
                0xFF0E141B, 0xFF1E2833, 0xFF27343F, 0x24EF4444, 0x4A4C8DFF, 0xFF5C6B7A);
        }

        /// <summary>Copies the brushes into a window's resources.</summary>
        public void ApplyTo(ResourceDictionary resources)
        {
            foreach (string token in Tokens)
            {
                resources[token] = this[token];
            }
        }

        /// <summary>Relative luminance of a colour (0 black to 1 white), as WCAG defines it.</summary>
        public static double RelativeLuminance(Color color)
        {
            return 0.2126 * Linear(color.R) + 0.7152 * Linear(color.G) + 0.0722 * Linear(color.B);
        }

        /// <summary>Black or white, whichever reads better on the fill.</summary>
        public static Color InkOn(Color fill)
        {
            double luminance = RelativeLuminance(fill);
            return (luminance + 0.05) / 0.05 >= 1.05 / (luminance + 0.05) ? Colors.Black : Colors.White;
        }

        /// <summary>The colour a quarter of the way towards middle grey.</summary>
        public static Color Soften(Color color)
        {
            return Color.FromArgb(color.A, Toward(color.R), Toward(color.G), Toward(color.B));
        }

        private static byte Toward(byte value)
        {
            return (byte)Math.Round(value + (128 - value) * 0.25);
        }

        private static double Linear(byte channel)
        {
            double c = channel / 255.0;
            return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        private static Color FromArgb(uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
