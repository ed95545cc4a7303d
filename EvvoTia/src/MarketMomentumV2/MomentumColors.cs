using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.MarketMomentumV2;

public static class MomentumColors
{
    // Heat opacity on the dark theme. On the light theme the greens and reds
    // are used at full strength.
    public const double HeatOnDark = 0.56;

    public static double Tint(ModernPalette palette) =>
        palette != null && palette.IsLight ? 1.0 : HeatOnDark;

    public static Color Of(ModernPalette palette, string token)
    {
        var brush = palette == null ? null : palette[token] as SolidColorBrush;
        return brush == null ? Colors.Gray : brush.Color;
    }

    public static Color Blend(Color top, Color under, double opacity)
    {
        // Opacity is held to 0..1; 0.5 of 200 over 100 gives 150 in each channel.
        opacity = Math.Max(0, Math.Min(1, opacity));
        return Color.FromRgb(Mix(top.R, under.R), Mix(top.G, under.G), Mix(top.B, under.B));

        byte Mix(byte a, byte b) => (byte)Math.Round(a * opacity + b * (1 - opacity));
    }

    // White where it has enough contrast against the fill, the theme's ink otherwise.
    public static Color InkOn(Color fill) =>
        1.05 / (ModernPalette.RelativeLuminance(fill) + 0.05) >= 3 ? Colors.White : ModernPalette.InkOn(fill);
}
