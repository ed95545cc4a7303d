using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
#region Converters

public class RelVolBrushConverter : IValueConverter
{
    // "Unusual Volume" heatmap, piecewise-linear over a stop table so every
    // region stays independently tunable:
    //   >= 100x          EXTREME    navy                 alpha 1.00
    //   10x..100x        Sig->Ext   blue -> navy         alpha .95 -> 1.00
    //   2x..10x          Strong     light blue -> blue   alpha .85 -> .95
    //   1x..2x           Elevated   -> light blue        alpha 0 -> .85
    //   0.7x..1x         Alert      pale yellow          alpha .55 -> 0
    //   < 0.7x           Quiet      pale yellow          alpha .90 -> .55
    private struct Stop
    {
        public readonly double At;
        public readonly Color  Color;
        public readonly double Alpha;

        public Stop(double at, uint rgb, double alpha)
        {
            At    = at;
            Color = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            Alpha = alpha;
        }
    }

    private static readonly Stop[] Scale =
    {
        new Stop(  0.0, 0xFFF27A, 0.90),  // Quiet   - pale yellow
        new Stop(  0.7, 0xFFF27A, 0.55),  // Alert   - fading band starts at 0.7x
        new Stop(  1.0, 0xFFF27A, 0.00),  // Elevated- no wash at all
        new Stop(  2.0, 0x67B0F8, 0.85),  // Strong  - light blue
        new Stop( 10.0, 0x0053A7, 0.95),  // Sig     - blue
        new Stop(100.0, 0x001F63, 1.00),  // EXTREME - navy, opaque
    };

    // On light themes the ramp is applied at 62% alpha. Only the rendered
    // alpha changes; stops and every dark-theme path are untouched.
    private const double LightScale = 0.62;

    private static double Lerp(double a, double b, double t) => a + (b - a) * t;

    private static byte Lerp(byte a, byte b, double t) =>
        (byte)Math.Round(Lerp((double)a, b, t));

    // Nullable: null => no fill (no data, or a non-positive value).
    // Values past the final stop clamp to it instead of disappearing.
    internal static Color? Tint(object value)
    {
        if (value == null) return null;
        double x = MoneyConverter.ToDouble(value);
        // Zero and negative readings get no fill, the same as missing data.
        if (x <= 0)   return null;

        Stop lo = Scale[0], hi = Scale[Scale.Length - 1];
        // Guards the ends of the table: x at or below the first stop, or at or above the last,
        // uses that single stop, so the result is clamped rather than extrapolated.
        if (x <= lo.At)      hi = lo;
        else if (x >= hi.At) lo = hi;
        else
            for (int i = 1; i < Scale.Length; i++)
                if (x <= Scale[i].At)
                {
                    lo = Scale[i - 1];
                    hi = Scale[i];
                    break;
                }

        // Fraction of the way from lo to hi, in 0..1. When x is clamped to one end, lo and hi are
        // the same stop, so the span is zero and t falls back to 0 rather than dividing by zero.
        // Example: x = 5 lies between the 2x and 10x stops, so t = (5-2)/8 = 0.375 and alpha = .85
        // + .10*.375 = .8875.
        double t = hi.At > lo.At ? (x - lo.At) / (hi.At - lo.At) : 0;
        double alpha = Lerp(lo.Alpha, hi.Alpha, t);
        if (ThemePalette.Current.IsLight) alpha *= LightScale;
        Color from = lo.Color, to = hi.Color;
        // A transparent-alpha stop pair would otherwise blend through its
        // own RGB. If one end is fully transparent, ramp to/from the other's
        // RGB instead - the wash then just runs out at end-alpha.
        if      (lo.Alpha <= 0) from = to;
        else if (hi.Alpha <= 0) to   = from;
        // Alpha is scaled to 0..255 and rounded. Example: alpha .8875 on a dark theme gives 226;
        // on a light theme it becomes .8875*.62 = .55, which gives 140.
        return Color.FromArgb(
            (byte)Math.Round(255 * alpha),
            Lerp(from.R, to.R, t),
            Lerp(from.G, to.G, t),
            Lerp(from.B, to.B, t));
    }

    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        Color? tint = Tint(value);
        // A fully transparent tint, as at exactly 1x, shares the one static Transparent brush
        // instead of allocating a new one.
        if (tint == null || tint.Value.A == 0) return Brushes.Transparent;
        var brush = new SolidColorBrush(tint.Value);
        // Freezing makes the brush immutable, so WPF can share it without tracking changes.
        brush.Freeze();
        return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}

// Foreground for a rel-vol cell: dim theme text when there is no wash, theme
// text on dark themes, and on light themes the backdrop colour once the wash
// is dark enough that the theme text would be hard to read.
public class RelVolForegroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        var pal  = ThemePalette.Current;
        var tint = RelVolBrushConverter.Tint(value);
        if (tint == null)     return pal["TextDimBrush"];
        if (!pal.IsLight)     return pal["TextBrush"];

        // Rec. 601 luminance of the wash composited over a white ground.
        uint c = (uint)tint.Value.R << 16 | (uint)tint.Value.G << 8 | tint.Value.B;
        double lum = 0.299 * (c >> 16) + 0.587 * ((c >> 8) & 0xFF) + 0.114 * (c & 0xFF);
        // Blends the wash luminance with white by alpha. The text switches to the backdrop colour
        // once the blended result drops below 140 on the 0..255 scale. Example: navy at full alpha
        // has a luminance of about 22, so it takes the backdrop colour.
        bool onWash = lum * (tint.Value.A / 255.0) + 255 * (1 - tint.Value.A / 255.0) < 140;
        return onWash ? pal["BgBrush"] : pal["TextBrush"];
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
#endregion

#region Side badges

// Frozen-brush pool: converters run per cell-visual-recycle, so hand out
// identical instances per argb.
internal static class PillBadge
{
    /// <summary>
    /// The pool grows by one entry per distinct colour and alpha and is never cleared. Access is
    /// not locked, so it relies on being used from the UI thread only.
    /// </summary>
    private static readonly Dictionary<uint, SolidColorBrush> Made =
        new Dictionary<uint, SolidColorBrush>();

    public static SolidColorBrush Brush(Color hue, byte alpha)
    {
        // The key packs alpha with the RGB, so one hue at 64 and at 255 becomes two separate
        // cached brushes.
        uint key = ((uint)alpha << 24) | ((uint)hue.R << 16) | ((uint)hue.G << 8) | hue.B;
        SolidColorBrush b;
        if (Made.TryGetValue(key, out b)) return b;
        b = new SolidColorBrush(Color.FromArgb(alpha, hue.R, hue.G, hue.B));
        b.Freeze();
        Made[key] = b;
        return b;
    }
}

// Pill fill for the Orders SIDE cell (bool IsBuy - True=BUY, otherwise SELL):
// the theme's buy/sell pair at 25% alpha; fixed brushes when no pair is set.
public class OrderSideBadgeBgConverter : IValueConverter
{
    private static SolidColorBrush Freeze(uint argb)
    {
        var b = new SolidColorBrush(Color.FromArgb(
            (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        b.Freeze();
        return b;
    }
    private static readonly SolidColorBrush BuyBg  = Freeze(0xFF1E3E37);
    private static readonly SolidColorBrush SellBg = Freeze(0xFF422A33);

    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        // Anything that is not a boxed true, including null, renders as SELL.
        bool isBuy = value is bool && (bool)value;
        var pair = ThemePalette.BuySell;
        // An alpha of 64 out of 255 is the 25% pill fill; the foreground converters use the same
        // hue at 255.
        if (pair != null) return PillBadge.Brush(isBuy ? pair.Up : pair.Down, 64);
        return isBuy ? BuyBg : SellBg;
    }
    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}

public class OrderSideBadgeFgConverter : IValueConverter
{
    private static SolidColorBrush Freeze(uint argb)
    {
        var b = new SolidColorBrush(Color.FromArgb(
            (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        b.Freeze();
        return b;
    }
    private static readonly SolidColorBrush BuyFg  = Freeze(0xFF83D2B5);
    private static readonly SolidColorBrush SellFg = Freeze(0xFFEFA7AC);

    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        bool isBuy = value is bool && (bool)value;
        var pair = ThemePalette.BuySell;
        if (pair != null) return PillBadge.Brush(isBuy ? pair.Up : pair.Down, 255);
        return isBuy ? BuyFg : SellFg;
    }
    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}

// Executions SIDE cell: same scheme with its own fallback tones.
public class ExecutionSideBadgeBgConverter : IValueConverter
{
    private static SolidColorBrush Freeze(uint argb)
    {
        var b = new SolidColorBrush(Color.FromArgb(
            (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        b.Freeze();
        return b;
    }
    private static readonly SolidColorBrush BuyBg  = Freeze(0xFF203E38);
    private static readonly SolidColorBrush SellBg = Freeze(0xFF422D39);

    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        bool isBuy = value is bool && (bool)value;
        var pair = ThemePalette.BuySell;
        if (pair != null) return PillBadge.Brush(isBuy ? pair.Up : pair.Down, 64);
        return isBuy ? BuyBg : SellBg;
    }
    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}

public class ExecutionSideBadgeFgConverter : IValueConverter
{
    private static SolidColorBrush Freeze(uint argb)
    {
        var b = new SolidColorBrush(Color.FromArgb(
            (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        b.Freeze();
        return b;
    }
    private static readonly SolidColorBrush BuyFg  = Freeze(0xFF94D5BD);
    private static readonly SolidColorBrush SellFg = Freeze(0xFFEDACB5);

    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        bool isBuy = value is bool && (bool)value;
        var pair = ThemePalette.BuySell;
        if (pair != null) return PillBadge.Brush(isBuy ? pair.Up : pair.Down, 255);
        return isBuy ? BuyFg : SellFg;
    }
    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
#endregion

// Side-cell label collapse: the word labels once the column is wide enough,
// the bare L/S initial when it gets narrow. Two bindings - the IsBuy bool
// (True=BUY, False=SELL, anything else treated as "no side") and the cell's
// own actual width.
public class SideLabelWidthConverter : IMultiValueConverter
{
    private const double FullTextThreshold = 60;

    public object Convert(object[] values, Type targetType, object parameter,
        CultureInfo culture)
    {
        // A missing or non-bool first value yields null, which shows "-".
        bool? isBuy = values.Length > 0 && values[0] is bool ? (bool?)(bool)values[0] : null;
        // A missing or non-double width counts as 0, so the label collapses to its initial.
        double actualWidth = values.Length > 1 && values[1] is double ? (double)values[1] : 0;
        // Exactly 60 is wide enough for the full word.
        bool fullText = actualWidth >= FullTextThreshold;

        if (isBuy == true)  return fullText ? "LONG"  : "L";
        if (isBuy == false) return fullText ? "SHORT" : "S";
        return "-";
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}

// Maps an order status to a state token: PendingCancel/PartiallyFilled ->
// OrderPartial; Canceled -> OrderCanceled; Rejected -> OrderRejected;
// Filled -> OrderFilled; everything else -> OrderWorking.
// A value that is not a TradeOrderStatus yields no token.
internal static class OrderStatusTokens
{
    public static string PrefixFor(object value)
    {
        // Nulls and other types return null before the cast, so the cast on the next line cannot
        // throw.
        if (!(value is TradeOrderStatus)) return null;
        switch ((TradeOrderStatus)value)
        {
        case TradeOrderStatus.PendingCancel:
        case TradeOrderStatus.PartiallyFilled:
            return "OrderPartial";
        case TradeOrderStatus.Canceled:
            return "OrderCanceled";
        case TradeOrderStatus.Rejected:
            return "OrderRejected";
        }
        // Filled is tested here after the switch. Any status not listed falls through to
        // OrderWorking.
        return ((TradeOrderStatus)value) == TradeOrderStatus.Filled
            ? "OrderFilled"
            : "OrderWorking";
    }
}

/// <summary>
/// Glowing value flash: when its bound value changes, the cell pops a
/// directional tint behind the text and fades it out over 650ms.
/// </summary>
public class FlashCell : Border
{
    /// <summary>
    /// This static switch applies to every FlashCell at once.
    /// </summary>
    public static bool Enabled = true;

    public decimal Value
    {
        get => (decimal)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(decimal),
            typeof(FlashCell), new PropertyMetadata(0m, OnValueChanged));

    private object _valueContext;

    private static void OnValueChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var cell = (FlashCell)d;

        // Guard 1 - the cell is showing a different source object; the first
        // change after a DataContext swap only records the new context.
        if (cell._valueContext != cell.DataContext)
        {
            cell._valueContext = cell.DataContext;
            return;
        }

        var oldValue = (decimal)e.OldValue;
        var newValue = (decimal)e.NewValue;

        // Guard 2 - zero is a no-flash sentinel on either side, and an
        // unchanged value never flashes.
        if (!Enabled || oldValue == 0m || newValue == 0m || oldValue == newValue)
            return;

        cell.Flash(newValue > oldValue);
    }

    private void Flash(bool up)
    {
        // Theme-aware: the GainBrush/LossBrush tokens, with fixed green/red
        // when the theme does not provide them.
        var token = TryFindResource(up ? "GainBrush" : "LossBrush") as SolidColorBrush;
        var glowColor = token != null ? token.Color
            : up ? Color.FromRgb(63, 185, 80) : Color.FromRgb(229, 83, 75);
        // A new brush is created for each flash. Replacing Background drops the previous brush
        // together with its running animation, so rapid changes restart the fade instead of
        // stacking.
        var overlay = new SolidColorBrush(glowColor) { Opacity = 0 };
        Background = overlay;

        // The glow starts at 0.32 opacity and eases out to zero. Because the animation holds its
        // end value, the overlay stays transparent.
        var anim = new DoubleAnimation(0.32, 0, TimeSpan.FromMilliseconds(650))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };
        overlay.BeginAnimation(Brush.OpacityProperty, anim);
    }
}
}
