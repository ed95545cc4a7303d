using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvvoTia.BrokeragePlusV2 {
    /// <summary>
    /// Maps a broker name to its embedded logo image by keyword; each image is decoded,
    /// frozen and cached on first use.
    /// </summary>
    public class BrokerLogoConverter : IValueConverter {
        /// <summary>
        /// Lookup is substring-based and takes the first matching keyword in dictionary order, so a
        /// name containing two keywords maps to whichever enumerates first.
        /// </summary>
        internal static readonly Dictionary<string, string> ResourceFileByKeyword =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                ["Alpaca"] = "alpaca.jpg",
                ["MibeVio"] = "mibevio.png",
                ["Interactive"] = "ib.png",
                ["QuadaRo"] = "quadaro.png",
                ["CyleNia"] = "cylenia.jpg",
            };

        private static readonly Dictionary<string, ImageSource> Cache = new Dictionary<string, ImageSource>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var brokerName = value as string;
            var resource = ResourceFileFor(brokerName);
            if (resource == null) {
                return null;
            }
            if (Cache.TryGetValue(resource, out var bitmap)) {
                return bitmap;
            }
            var loaded = LoadEmbeddedImage(resource);
            // A null load result is cached too, so a missing resource is looked up only once per
            // file name.
            Cache[resource] = loaded;
            return loaded;
        }

        internal static string ResourceFileFor(string brokerName) {
            if (string.IsNullOrEmpty(brokerName)) {
                return null;
            }
            foreach (var entry in ResourceFileByKeyword) {
                if (brokerName.IndexOf(entry.Key, StringComparison.OrdinalIgnoreCase) >= 0) {
                    return entry.Value;
                }
            }
            return null;
        }

        private static ImageSource LoadEmbeddedImage(string fileNameContains) {
            var asm = Assembly.GetExecutingAssembly();
            // Resource names are matched by substring because manifest names carry the namespace
            // and folder prefix.
            var match = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.IndexOf(fileNameContains, StringComparison.OrdinalIgnoreCase) >= 0);
            if (match == null) {
                return null;
            }
            using (var stream = asm.GetManifestResourceStream(match)) {
                if (stream == null) {
                    return null;
                }
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, which is required because the
                // stream is disposed when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // Frozen so the cached image can be shared across threads and bindings.
                image.Freeze();
                return image;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Loads a company logo for a ticker symbol (trimmed and upper-cased) from the logo host.
    /// Any miss (download or decode error) is recorded and otherwise fails silently.
    /// </summary>
    public class SymbolLogoConverter : IValueConverter {
        private static readonly Dictionary<string, BitmapImage> Cache = new Dictionary<string, BitmapImage>();

        // Symbols whose logo failed to download or decode; never cleared.
        private static readonly HashSet<string> MissingLogos = new HashSet<string>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return For(value as string);
        }

        internal static bool IsMissing(string symbol) {
            if (string.IsNullOrEmpty(symbol)) {
                return false;
            }
            lock (MissingLogos) {
                return MissingLogos.Contains(symbol);
            }
        }

        private static void NoteMissing(string symbol) {
            if (string.IsNullOrEmpty(symbol)) {
                return;
            }
            lock (MissingLogos) {
                MissingLogos.Add(symbol);
            }
        }

        // Shared with SymbolLogoBrushConverter so both hit the same per-symbol
        // BitmapImage cache.
        internal static BitmapImage For(string raw) {
            // Trimmed and upper-cased so " aapl" and "AAPL" share one cache entry and one URL.
            var symbol = raw?.Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(symbol)) {
                return null;
            }
            if (Cache.TryGetValue(symbol, out var cached)) {
                return cached;
            }
            try {
                var image = new BitmapImage();
                // Handlers are attached before EndInit so failures raised during the download are
                // recorded.
                image.DownloadFailed += (s, e) => NoteMissing(symbol);
                image.DecodeFailed += (s, e) => NoteMissing(symbol);
                image.BeginInit();
                image.UriSource = new Uri("https://static.logos.example/CompanyLogos/" + symbol + ".png", UriKind.Absolute);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.EndInit();
                // The image is cached while still downloading; a later failure leaves it in the
                // cache and only marks the symbol missing.
                Cache[symbol] = image;
                return image;
            } catch {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The per-symbol logo <see cref="SymbolLogoConverter"/> resolves, rendered as a frozen,
    /// cached <see cref="ImageBrush"/>. Reuses <see cref="SymbolLogoConverter.For"/>'s cache
    /// rather than loading the image a second time.
    /// </summary>
    public class SymbolLogoBrushConverter : IValueConverter {
        private static readonly Dictionary<string, ImageBrush> Cache = new Dictionary<string, ImageBrush>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Normalised the same way as SymbolLogoConverter.For so both caches use the same keys.
            var symbol = (value as string)?.Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(symbol)) {
                return null;
            }
            if (Cache.TryGetValue(symbol, out var cached)) {
                return cached;
            }
            var image = SymbolLogoConverter.For(symbol);
            if (image == null) {
                return null;
            }
            var brush = new ImageBrush(image) {
                Stretch = Stretch.UniformToFill,
            };
            // A brush over an image still downloading may not be freezable, so freezing is
            // conditional.
            if (brush.CanFreeze) {
                brush.Freeze();
            }
            Cache[symbol] = brush;
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    public class MoneyConverter : IValueConverter {
        // Cents toggle. Static because IValueConverter has no instance state to bind a
        // shared setting to, so every MoneyConverter XAML site reads this one field instead.
        public static bool ShowCents = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var d = ToDouble(value);
            // Zero gets no sign, so it renders as "$0.00"; negative values show "-$" before the
            // absolute amount.
            var sign = d > 0 ? "+" : (d < 0 ? "-" : "");
            var currency = "$";
            // Formatted with the invariant culture.
            return sign + currency + Math.Abs(d).ToString(ShowCents ? "N2" : "N0", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        internal static double ToDouble(object value) {
            if (value is decimal dec) {
                return (double)dec;
            }
            if (value is double db) {
                return db;
            }
            if (value is float f) {
                return f;
            }
            // Any other type, including int, long or null, formats as zero.
            return 0d;
        }
    }

    /// <summary>
    /// Background wash for change values: the sign picks GainBrush or LossBrush, and the
    /// magnitude between <see cref="Floor"/> and <see cref="Cap"/> sets the alpha.
    /// </summary>
    public class ChangeHeatBrushConverter : IValueConverter {
        #region Magnitude scale
        internal const double DayFloor = 1d;
        internal const double DayCap = 12d;
        private const double DarkMaxAlpha = 0.85;
        private const double LightMaxAlpha = 0.45;
        #endregion

        public double Floor { get; set; } = DayFloor;
        public double Cap { get; set; } = DayCap;

        internal double Intensity(object value) {
            return Intensity(value, Floor, Cap);
        }

        internal static double Intensity(object value, double floor, double cap) {
            var magnitude = Math.Abs(MoneyConverter.ToDouble(value));
            // At or below the floor no tint is drawn; a cap not above the floor also disables
            // tinting instead of dividing by zero or a negative span.
            if (magnitude <= floor || cap <= floor) {
                return 0d;
            }
            // Example with the day scale: a change of 6.5 gives (6.5 - 1) / 11 = 0.5; 12 or more
            // saturates at 1.
            return Math.Min(1d, (magnitude - floor) / (cap - floor));
        }

        /// <summary>
        /// A matching brush/foreground converter pair whose floor and cap are the day values
        /// scaled by the square root of the elapsed minutes over a 390-minute session
        /// (at least one minute), rounded to two decimals.
        /// </summary>
        public static (ChangeHeatBrushConverter Brush, ChangeHeatForegroundConverter Foreground) ChangeHeatOver(double minutes) {
            // Example: after 97.5 minutes the scale is sqrt(0.25) = 0.5, giving floor 0.5 and cap
            // 6; anything under one minute is treated as one.
            var scale = Math.Sqrt(Math.Max(1d, minutes) / 390d);
            var floor = Math.Round(DayFloor * scale, 2);
            var cap = Math.Round(DayCap * scale, 2);
            return (new ChangeHeatBrushConverter { Floor = floor, Cap = cap },
                new ChangeHeatForegroundConverter { Floor = floor, Cap = cap });
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var intensity = Intensity(value);
            if (intensity <= 0d) {
                return Brushes.Transparent;
            }

            // Sign decides hue (GainBrush/LossBrush); alpha alone carries the magnitude.
            var d = MoneyConverter.ToDouble(value);
            // Unreachable for a positive intensity, but keeps the sign test below from choosing
            // LossBrush for zero.
            if (d == 0d) {
                return Brushes.Transparent;
            }

            var pal = ThemePalette.Current;
            if (!(pal[d > 0 ? "GainBrush" : "LossBrush"] is SolidColorBrush baseBrush)) {
                return Brushes.Transparent;
            }
            var color = baseBrush.Color;
            // Example: intensity 0.5 on a dark palette gives alpha 255 × 0.5 × 0.85 ≈ 108.
            color.A = (byte)(255 * intensity * (pal.IsLight ? LightMaxAlpha : DarkMaxAlpha));
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Paired with <see cref="ChangeHeatBrushConverter"/>: below the switch intensity the
    /// text keeps the usual sign coloring (<see cref="PnLBrushConverter"/>); at or above it
    /// the text flips to a contrasting neutral (BgBrush on light palettes, TextBrush on dark).
    /// </summary>
    public class ChangeHeatForegroundConverter : IValueConverter {
        // Intensity at or above which the text switches to the contrasting neutral.
        private const double Switch = 0.4;

        public double Floor { get; set; } = ChangeHeatBrushConverter.DayFloor;
        public double Cap { get; set; } = ChangeHeatBrushConverter.DayCap;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Shares the brush converter's scale so the text flips exactly where the wash becomes
            // strong; both come as a pair from ChangeHeatOver.
            if (ChangeHeatBrushConverter.Intensity(value, Floor, Cap) < Switch) {
                return new PnLBrushConverter().Convert(value, targetType, parameter, culture);
            }
            var pal = ThemePalette.Current;
            return pal[pal.IsLight ? "BgBrush" : "TextBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
