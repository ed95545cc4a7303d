/*
 * Holds one set of frozen WPF brushes per theme, keyed by token name, built either from an ARGB
 * table or by softening every color of another palette. Three static pair properties are shared by
 * all palettes. When any pair is set, PillBrushes builds recolored copies of only the tokens that
 * pair targets and caches them on each palette under a key made from the three pairs. The indexer
 * and ApplyTo both prefer a recolored brush and fall back to the theme's stock brush. Static
 * fields initialize in textual order, so Light exists before SoftLight is derived from it, and
 * Current starts as Dark.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Central theme-color palette. Widgets reference these brushes by key instead of hardcoding
    /// Brushes.* colors, so the whole view recolors at once when Current changes.
    ///
    /// A theme is just a dictionary of ARGB values; we convert to brushes and flip Current.
    /// </summary>
    public sealed class ThemePalette
    {
        /// <summary>Active up/down brush pair. null = that family keeps its CURRENT-theme brushes.</summary>
        public static CyleNia.TIProGUI.ModernTheme.UpDownPair UpDown { get; set; }

        /// <summary>Active buy/sell pair for the rapid long/short buttons.
        /// Shares its null = inherit-current semantics with UpDown.</summary>
        public static CyleNia.TIProGUI.ModernTheme.UpDownPair BuySell { get; set; }

        /// <summary>Active buy/sell pair for the buy/sell toggles and the ticket BUY/SELL buttons.</summary>
        public static CyleNia.TIProGUI.ModernTheme.UpDownPair BuySellDeep { get; set; }

        // Per-pair recolored snapshots of the tokens the pairs target.
        private readonly System.Collections.Generic.Dictionary<string,
            System.Collections.Generic.Dictionary<string, System.Windows.Media.Brush>> _upDownBuilt =
            new System.Collections.Generic.Dictionary<string,
                System.Collections.Generic.Dictionary<string, System.Windows.Media.Brush>>();

        /// <summary>
        /// Stock brushes of this theme, all frozen by the constructors; it is never changed after
        /// construction, so recolored output goes to the separate cache instead.
        /// </summary>
        private readonly Dictionary<string, Brush> _brushes = new Dictionary<string, Brush>();

        /// <summary>Recolored brushes for the active pairs: each token keeps its alpha (gradient
        /// stops too) and takes the pair's Up or Down hue. Cached per pair state; null when no
        /// pair is active.</summary>
        private System.Collections.Generic.Dictionary<string, System.Windows.Media.Brush> PillBrushes()
        {
            // The three statics are read once into locals so the cache key and the recoloring
            // below use the same pair values.
            var pair = UpDown;
            var pair2 = BuySell;
            var pair3 = BuySellDeep;
            // With no pair active there is nothing to override, and callers then use _brushes
            // unchanged.
            if (pair == null && pair2 == null && pair3 == null) return null;
            // A null pair adds nothing to the key, but the two separators stay, so positions
            // remain distinct. For example, only BuySell set gives "|" + BuySell.ToString() + "|".
            // Two pair states that print the same text share one cache entry.
            string key = (pair == null ? null : pair.ToString()) + "|" + (pair2 == null ? null : pair2.ToString()) + "|" + (pair3 == null ? null : pair3.ToString());
            System.Collections.Generic.Dictionary<string, System.Windows.Media.Brush> built;
            // The cache lives on each palette instance, because recoloring keeps each theme's own
            // alpha values and so gives different brushes per theme for the same pair state.
            if (_upDownBuilt.TryGetValue(key, out built)) return built;
            // Only tokens of the active families are added; any other key misses in this
            // dictionary and falls back to the stock brush.
            built = new System.Collections.Generic.Dictionary<string, System.Windows.Media.Brush>();
            // In the gain/loss family, GainBrush, GainSoftBrush and SparkGainFillBrush take Up,
            // and the three Loss tokens take Down. The second prefix test is needed because
            // "SparkGainFillBrush" does not start with "Gain".
            if (pair != null)
            {
                foreach (var t in UpDownTokens)
                    Recolor(built, t, (t.StartsWith("Gain", StringComparison.Ordinal) || t.StartsWith("SparkGain", StringComparison.Ordinal)) ? pair.Up : pair.Down);
            }
            // RapidLongBg/Line/Fg take the pair's Up hue; the three RapidShort tokens take Down.
            if (pair2 != null)
            {
                foreach (var t in BuySellTokens)
                    Recolor(built, t, t.StartsWith("RapidLong", StringComparison.Ordinal) ? pair2.Up : pair2.Down);
            }
            // BuyOnBrush and TicketBuyBrush contain "Buy" and take Up; SellOnBrush and
            // TicketSellBrush take Down.
            if (pair3 != null)
            {
                foreach (var t in BuySellDeepTokens)
                    Recolor(built, t, t.Contains("Buy") ? pair3.Up : pair3.Down);
            }
            // The dictionary is stored complete and is never written again, so later reads under
            // the same key return identical brush instances.
            _upDownBuilt[key] = built;
            return built;
        }

        /// <summary>
        /// Builds one recolored brush: the hue supplies only R, G and B, while alpha comes from the
        /// original brush. For example, Dark's GainSoftBrush 0x2422C55E with an Up hue of
        /// 0xFF112233 becomes 0x24112233, so soft tints stay translucent.
        /// </summary>
        private void Recolor(Dictionary<string, Brush> built, string token, System.Windows.Media.Color hue)
        {
            Brush orig;
            // A token the theme does not define is left out of built, and lookups for it keep
            // their usual fallback.
            if (!_brushes.TryGetValue(token, out orig)) return;
            Brush nb;
            // Gradients are checked first because the spark fill tokens are LinearGradientBrushes
            // from BuildSparkGradient, and each of their stops has its own alpha.
            var gb = orig as System.Windows.Media.GradientBrush;
            if (gb != null)
            {
                // The stock brush is frozen, so its stops can only be edited on a clone. Clone
                // gives a modifiable copy, including its stops.
                var g = gb.Clone();
                // Each stop keeps its own alpha. For example, Dark's gain fill stops at alpha 0x55
                // and 0x00 keep that fade in the new hue.
                foreach (var s in g.GradientStops)
                    s.Color = System.Windows.Media.Color.FromArgb(s.Color.A, hue.R, hue.G, hue.B);
                nb = g;
            }
            else
            {
                // A brush that is neither gradient nor solid gets full opacity (255), because it
                // has no single alpha to copy.
                var sc = orig as System.Windows.Media.SolidColorBrush;
                nb = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                    sc != null ? sc.Color.A : (byte)255, hue.R, hue.G, hue.B));
            }
            // Freezing makes the cached brush immutable, so it can be handed to every reader and
            // resource dictionary without copying.
            nb.Freeze();
            built[token] = nb;
        }

        // Buy/sell toggles and ticket buttons (Up = buy, Down = sell).
        public static readonly string[]
            BuySellDeepTokens = new string[] { "BuyOnBrush", "SellOnBrush", "TicketBuyBrush", "TicketSellBrush" };
        // Gain/loss family (Up = gain, Down = loss).
        public static readonly string[]
            UpDownTokens = new string[]
            {
                "GainBrush", "LossBrush",
                "GainSoftBrush", "LossSoftBrush",
                "SparkGainFillBrush", "SparkLossFillBrush"
            };
        /// <summary>
        /// Rapid long/short button tokens (Up = long, Down = short); PillBrushes sorts them by the
        /// "RapidLong" prefix.
        /// </summary>
        public static readonly string[]
            BuySellTokens = new string[]
            {
                "RapidLongBg", "RapidLongLine", "RapidLongFg",
                "RapidShortBg", "RapidShortLine", "RapidShortFg"
            };

        /// <summary>
        /// Display name given at construction, for example "Cool Dark" or "Soft Light"; nothing in
        /// this class looks palettes up by it.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Set explicitly for the table-built themes (only Light passes true) and copied from the
        /// basis by the softening constructor, so SoftLight is light as well.
        /// </summary>
        public bool IsLight { get; }

        /// <summary>
        /// Live brush for a key, honoring the active pairs; Transparent for an unknown key.
        /// </summary>
        public System.Windows.Media.Brush this[string key]
        {
            get
            {
                // The pair state is re-read on every lookup. Changing a pair therefore affects the
                // next read, and the cache keeps repeated reads from rebuilding brushes.
                Dictionary<string, System.Windows.Media.Brush> pill = PillBrushes();
                System.Windows.Media.Brush recolored;
                // A recolored brush wins over the stock one for the same key.
                if (pill != null && pill.TryGetValue(key, out recolored)) return recolored;
                Brush stock;
                // An unknown key yields Brushes.Transparent rather than null or an exception, so a
                // misspelled token renders invisibly.
                return _brushes.TryGetValue(key, out stock) ? stock : Brushes.Transparent;
            }
        }

        /// <summary>Writes every brush of this theme into the resources, recolored by the active pairs.</summary>
        public void ApplyTo(ResourceDictionary resources)
        {
            // The recolor set is fetched once for the whole loop, so every written brush reflects
            // the same pair state.
            Dictionary<string, Brush> pill = PillBrushes();
            // Only keys this theme defines are written; other entries already in resources are
            // left as they are. Resource references bound to these keys, such as the chart ink
            // properties in UpDownRepaint, pick up the new values.
            foreach (var kv in _brushes)
            {
                Brush recolored;
                // Same precedence as the indexer: recolored if the active pairs cover the key,
                // otherwise the stock brush.
                resources[kv.Key] = pill != null && pill.TryGetValue(kv.Key, out recolored) ? recolored : kv.Value;
            }
        }

        /// <summary>Identifies the active pair state.</summary>
        public static string PillState
        {
            // Builds the same text as the cache key in PillBrushes (a null pair adds nothing,
            // separators always present), so equal PillState values mean the same cache entry.
            get { return UpDown?.ToString() + "|" + BuySell?.ToString() + "|" + BuySellDeep?.ToString(); }
        }

        /// <summary>
        /// Table-driven themes: each uint is read as 0xAARRGGBB. For example, 0x5522C55E gives
        /// A=0x55, R=0x22, G=0xC5, B=0x5E.
        /// </summary>
        private ThemePalette(string name, bool isLight, Dictionary<string, uint> tokens)
        {
            Name = name;
            IsLight = isLight;
            foreach (var kv in tokens)
            {
                uint argb = kv.Value;
                // Shifting and truncating to byte picks each 8-bit channel from high to low:
                // alpha, red, green, blue.
                var color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                Brush brush;
                // The two spark fill tokens become vertical gradients from their color, and every
                // other token becomes a solid brush of that exact color.
                if (kv.Key == "SparkGainFillBrush") brush = BuildSparkGradient(color, true);
                else if (kv.Key == "SparkLossFillBrush") brush = BuildSparkGradient(color, false);
                else brush = new SolidColorBrush(color);
                // Freezing here is what lets PillBrushes and ApplyTo share these instances and
                // forces Recolor and the softening constructor to clone before editing.
                brush.Freeze();
                // The indexer assignment lets a later duplicate key replace an earlier one instead
                // of throwing.
                _brushes[kv.Key] = brush;
            }
        }

        /// <summary>A theme derived from another theme by softening every color
        /// (ModernPalette.Soften). Same keys as the basis.</summary>
        private ThemePalette(string name, ThemePalette basis)
        {
            Name = name;
            // The softened theme stays on the same light/dark side as its basis.
            IsLight = basis.IsLight;
            // The basis must already be constructed; SoftLight is declared after Light, so static
            // initialization order keeps basis non-null.
            foreach (var pair in basis._brushes)
            {
                Brush b;
                var sb = pair.Value as SolidColorBrush;
                // Solid colors pass through Soften whole, alpha included, so how translucency
                // changes depends on that method.
                if (sb != null) b = new SolidColorBrush(CyleNia.TIProGUI.ModernTheme.ModernPalette.Soften(sb.Color));
                else
                {
                    var gb = pair.Value as GradientBrush;
                    if (gb != null)
                    {
                        // The basis brush is frozen, so stops are softened on a modifiable clone.
                        // This keeps the spark fills' gradient shape and softens each stop.
                        var g = gb.Clone();
                        foreach (var stop in g.GradientStops)
                            stop.Color = CyleNia.TIProGUI.ModernTheme.ModernPalette.Soften(stop.Color);
                        b = g;
                    }
                    else b = pair.Value.Clone();
                }
                // Every derived brush is frozen, like the table-built ones, so the sharing rules
                // of the other constructor hold here too.
                b.Freeze();
                _brushes[pair.Key] = b;
            }
        }

        /// <summary>
        /// Builds a vertical fill for the area under a spark line. For gain, the full color sits at
        /// the top and fades to transparent at the bottom; for loss, the direction is reversed. For
        /// example, Dark's gain fill runs from 0x5522C55E at the top to 0x0022C55E at the bottom.
        /// </summary>
        private static LinearGradientBrush BuildSparkGradient(Color solidColor, bool gain)
        {
            // Transparent twin keeps the same hue so the stop fade interpolates hue-pure.
            Color zero = Color.FromArgb(0x00, solidColor.R, solidColor.G, solidColor.B);
            // RelativeToBoundingBox with points (0,0) and (0,1) stretches the fade over the height
            // of whatever shape is filled, whatever its pixel size.
            return new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                GradientStops =
                {
                    new GradientStop(gain ? solidColor : zero, 0),
                    new GradientStop(gain ? zero : solidColor, 1)
                }
            };
        }

        // =================================================================== DARK
        public static readonly ThemePalette Dark = new ThemePalette("Dark", false, new Dictionary<string, uint>
        {
            // surfaces
            { "BgBrush", 0xFF05080B }, { "PaneBrush", 0xFF05080B }, { "AltRowBrush", 0xFF0A0E13 },
            { "SurfaceBrush", 0xFF0A0E13 }, { "ChromeBrush", 0xFF0E141B }, { "TitleBarBrush", 0xFF0E141B },
            { "TabActiveBrush", 0xFF18212C }, { "InsetBrush", 0xFF0B1116 }, { "ClosedVeilBrush", 0x30000000 },
            { "TileStripBrush", 0xFF101922 },
            // chart decorations
            { "TrendBrush", 0xFFEFC64E }, { "PremarketShadeBrush", 0xFFE0913A }, { "PostmarketShadeBrush", 0xFF9B8BD6 },
            { "RiskTrailBrush", 0xFFE8A838 }, { "RiskBreakevenBrush", 0xFF5AA6E0 }, { "RiskDecayBrush", 0xFFB48CFF },
            { "RiskReEntryBrush", 0xFF4FD1C5 }, { "RiskMaxLossBrush", 0xFFD64545 }, { "CustomLockBrush", 0xFFFFD27A },
            { "LastPriceBrush", 0xFF9CDCFE },
            // chrome
            { "LineBrush", 0xFF1E2833 }, { "LineHoverBrush", 0xFF27343F }, { "CardLineBrush", 0x4C1E2833 },
            { "TextBrush", 0xFFE8EDF3 }, { "LogoChipBrush", 0xFFE8EDF3 }, { "SymbolPlusBgBrush", 0xFF18263A },
            { "TextMutedBrush", 0xFF8A97A6 }, { "TextDimBrush", 0xFF5C6B7A },
            { "ButtonFillBrush", 0xFF18212C }, { "GridLineBrush", 0x2AFFFFFF },
            { "ScrollTrackBrush", 0xFF05080B }, { "ScrollThumbBrush", 0xFF27343F }, { "ScrollThumbHoverBrush", 0xFF33445A }, { "ScrollThumbDraggingBrush", 0xFF4A5F7A },
            // quant / data
            { "SparkZeroBrush", 0x5A8A97A6 }, { "GainBrush", 0xFF22C55E }, { "LossBrush", 0xFFEF4444 },
            { "FlatBrush", 0xFF8A97A6 }, { "GainSoftBrush", 0x2422C55E }, { "LossSoftBrush", 0x24EF4444 },
            { "FlatSoftBrush", 0x248A97A6 },
            { "SparkGainFillBrush", 0x5522C55E }, { "SparkLossFillBrush", 0x50EF4444 },
            { "ChartBadgeFgBrush", 0xFFE8EDF3 },
            // sim/live labels
            { "SimBgBrush", 0x2EC47A2C }, { "SimLineBrush", 0x59C47A2C }, { "SimTextBrush", 0xFFE0A05A },
            { "LiveBgBrush", 0x294EC9B0 }, { "LiveLineBrush", 0x594EC9B0 }, { "LiveTextBrush", 0xFF4EC9B0 },
            { "ConnectedBrush", 0xFF4EC9B0 }, { "DisconnectedBrush", 0xFF6E6E6E },
            // order state accents
            { "RejectedBrush", 0xFFC586C0 }, { "WorkingBrush", 0xFF6CB6FF },
            { "BuyOnBrush", 0xFF2A9F66 }, { "SellOnBrush", 0xFFC03939 },
            { "ToggleOffBrush", 0xFF1E2833 },
            // status pills
            { "OrderWorkingFg", 0xFF6CB6FF }, { "OrderWorkingBg", 0xFF1E2C3A },
            { "OrderPartialFg", 0xFFE0A05A }, { "OrderPartialBg", 0xFF352A1C },
            { "OrderFilledFg", 0xFF5FC98A }, { "OrderFilledBg", 0xFF1D3328 },
            { "OrderCanceledFg", 0xFFC79AA2 }, { "OrderCanceledBg", 0xFF33262B },
            { "OrderRejectedFg", 0xFFF2706A }, { "OrderRejectedBg", 0xFF3D2222 },
            { "OrderRejectedTileBg", 0xFF2E2224 }, { "OrderRejectedTileLine", 0xFF5A3333 },
            { "RapidFlattenBg", 0x38E8A838 }, { "RapidFlattenLine", 0x73E8A838 }, { "RapidFlattenFg", 0xFFF0C674 },
            { "RapidHalfBg", 0x249D9D9D }, { "RapidHalfLine", 0x599D9D9D }, { "RapidHalfFg", 0xFFD0D0D0 },
            { "RapidDoubleBg", 0x38007ACC }, { "RapidDoubleLine", 0x731C97EA }, { "RapidDoubleFg", 0xFF6CB6FF },
            { "RapidReverseBg", 0x33C586C0 }, { "RapidReverseLine", 0x73C586C0 }, { "RapidReverseFg", 0xFFD7A6D2 },
            { "RapidLimitOutBg", 0x47B8860B }, { "RapidLimitOutLine", 0x80DAA520 }, { "RapidLimitOutFg", 0xFFE8C547 },
            { "RapidAllBg", 0xD93F3F46 }, { "RapidAllLine", 0xFF55555C }, { "RapidAllFg", 0xFFE6E6E6 },
            { "RapidLongBg", 0x52228A52 }, { "RapidLongLine", 0x733DD68C }, { "RapidLongFg", 0xFF7DDEA8 },
            { "RapidShortBg", 0x52A33A3A }, { "RapidShortLine", 0x73F14C4C }, { "RapidShortFg", 0xFFF09898 },
            { "RapidStopBg", 0x24E5484D }, { "RapidStopLine", 0x5CE5484D }, { "RapidStopFg", 0xFFF0A3A6 },
            { "RapidStopIcon", 0xFFC62828 },
            // buy/sell ticket
            { "TicketBuyBrush", 0xFF228A52 }, { "TicketSellBrush", 0xFFA33A3A },
            { "TicketCancelBrush", 0xFFB8860B }, { "TicketCancelFgBrush", 0xFF1A1200 },
            { "TicketLimitBrush", 0xFFB8860B }, { "TicketLimitFgBrush", 0xFF1A1200 }
        });

        // =================================================================== CLASSIC
        public static readonly ThemePalette Classic = new ThemePalette("Classic", false, new Dictionary<string, uint>
        {
            { "BgBrush", 0xFF000000 }, { "PaneBrush", 0xFF0A1A33 }, { "AltRowBrush", 0xFF0A0A0A },
            { "SurfaceBrush", 0xFF13233F }, { "ChromeBrush", 0xFF16233E }, { "TitleBarBrush", 0xFF16233E },
            { "TabActiveBrush", 0xFF223763 }, { "InsetBrush", 0xFF06122E }, { "ClosedVeilBrush", 0x3D000000 },
            { "TileStripBrush", 0xFF23364D },
            { "TrendBrush", 0xFFEFC64E }, { "PremarketShadeBrush", 0xFFE0913A }, { "PostmarketShadeBrush", 0xFF9B8BD6 },
            { "RiskTrailBrush", 0xFFE8A838 }, { "RiskBreakevenBrush", 0xFF5AA6E0 }, { "RiskDecayBrush", 0xFFB48CFF },
            { "RiskReEntryBrush", 0xFF4FD1C5 }, { "RiskMaxLossBrush", 0xFFE0453C }, { "CustomLockBrush", 0xFFFFD27A },
            { "LastPriceBrush", 0xFF9CDCFE },
            { "LineBrush", 0xFF2A3B5C }, { "LineHoverBrush", 0xFF3D5480 }, { "CardLineBrush", 0x4C2A3B5C },
            { "TextBrush", 0xFFF2F2F2 }, { "LogoChipBrush", 0xFFF2F2F2 }, { "SymbolPlusBgBrush", 0xFF1C3866 },
            { "TextMutedBrush", 0xFFA9B2C3 }, { "TextDimBrush", 0xFF7A8296 },
            { "ButtonFillBrush", 0xFF223763 }, { "GridLineBrush", 0x1EFFFFFF },
            { "ScrollTrackBrush", 0xFF000000 }, { "ScrollThumbBrush", 0xFF2A3B5C }, { "ScrollThumbHoverBrush", 0xFF3D5480 }, { "ScrollThumbDraggingBrush", 0xFF4E699A },
            { "SparkZeroBrush", 0x5AA9B2C3 }, { "GainBrush", 0xFF33CC33 }, { "LossBrush", 0xFFFF3B30 },
            { "FlatBrush", 0xFFA9B2C3 }, { "GainSoftBrush", 0x2833CC33 }, { "LossSoftBrush", 0x28FF3B30 },
            { "FlatSoftBrush", 0x24A9B2C3 },
            { "SparkGainFillBrush", 0x6033CC33 }, { "SparkLossFillBrush", 0x5AFF3B30 },
            { "ChartBadgeFgBrush", 0xFFFFFFFF },
            { "SimBgBrush", 0x2EC47A2C }, { "SimLineBrush", 0x59C47A2C }, { "SimTextBrush", 0xFFE0A05A },
            { "LiveBgBrush", 0x294EC9B0 }, { "LiveLineBrush", 0x594EC9B0 }, { "LiveTextBrush", 0xFF4EC9B0 },
            { "ConnectedBrush", 0xFF33CC33 }, { "DisconnectedBrush", 0xFF7A8296 },
            { "RejectedBrush", 0xFFC586C0 }, { "WorkingBrush", 0xFF6CB6FF },
            { "BuyOnBrush", 0xFF1E9E4A }, { "SellOnBrush", 0xFFD1352B },
            { "ToggleOffBrush", 0xFF2A3B5C },
            { "OrderWorkingFg", 0xFF8FC1F0 }, { "OrderWorkingBg", 0xFF1F3350 },
            { "OrderPartialFg", 0xFFE3B268 }, { "OrderPartialBg", 0xFF3A3122 },
            { "OrderFilledFg", 0xFF79C99A }, { "OrderFilledBg", 0xFF1C3A2B },
            { "OrderCanceledFg", 0xFFC798A0 }, { "OrderCanceledBg", 0xFF382B38 },
            { "OrderRejectedFg", 0xFFF2736C }, { "OrderRejectedBg", 0xFF4A262A },
            { "OrderRejectedTileBg", 0xFF2D263E }, { "OrderRejectedTileLine", 0xFF5C3A44 },
            { "RapidFlattenBg", 0x38E8A838 }, { "RapidFlattenLine", 0x73E8A838 }, { "RapidFlattenFg", 0xFFF0C674 },
            { "RapidHalfBg", 0x24A9B2C3 }, { "RapidHalfLine", 0x59A9B2C3 }, { "RapidHalfFg", 0xFFD0D0D0 },
            { "RapidDoubleBg", 0x38007ACC }, { "RapidDoubleLine", 0x731C97EA }, { "RapidDoubleFg", 0xFF6CB6FF },
            { "RapidReverseBg", 0x33C586C0 }, { "RapidReverseLine", 0x73C586C0 }, { "RapidReverseFg", 0xFFD7A6D2 },
            { "RapidLimitOutBg", 0x47B8860B }, { "RapidLimitOutLine", 0x80DAA520 }, { "RapidLimitOutFg", 0xFFE8C547 },
            { "RapidAllBg", 0xD9223763 }, { "RapidAllLine", 0xFF3D5480 }, { "RapidAllFg", 0xFFE6E6E6 },
            { "RapidLongBg", 0x5233CC33 }, { "RapidLongLine", 0x7333CC33 }, { "RapidLongFg", 0xFF7DDEA8 },
            { "RapidShortBg", 0x52FF3B30 }, { "RapidShortLine", 0x73FF3B30 }, { "RapidShortFg", 0xFFF09898 },
            { "RapidStopBg", 0x24FF453A }, { "RapidStopLine", 0x5CFF453A }, { "RapidStopFg", 0xFFF0A3A6 },
            { "RapidStopIcon", 0xFFC62828 },
            { "TicketBuyBrush", 0xFF228A52 }, { "TicketSellBrush", 0xFFA33A3A },
            { "TicketCancelBrush", 0xFFB8860B }, { "TicketCancelFgBrush", 0xFF1A1200 },
            { "TicketLimitBrush", 0xFFB8860B }, { "TicketLimitFgBrush", 0xFF1A1200 }
        });

        // =================================================================== LIGHT
        public static readonly ThemePalette Light = new ThemePalette("Light", true, new Dictionary<string, uint>
        {
            { "BgBrush", 0xFFF8FAFC }, { "PaneBrush", 0xFFF8FAFC }, { "AltRowBrush", 0xFFF8FAFC },
            { "SurfaceBrush", 0xFFFFFFFF }, { "ChromeBrush", 0xFFF1F5F9 }, { "TitleBarBrush", 0xFFF1F5F9 },
            { "TabActiveBrush", 0xFFFFFFFF }, { "InsetBrush", 0xFFF1F5F9 }, { "ClosedVeilBrush", 0x12000000 },
            { "TileStripBrush", 0xFFE2E8F0 },
            { "TrendBrush", 0xFFA9761B }, { "PremarketShadeBrush", 0xFFB86A12 }, { "PostmarketShadeBrush", 0xFF6B5AB8 },
            { "RiskTrailBrush", 0xFFB45309 }, { "RiskBreakevenBrush", 0xFF1D6FB8 }, { "RiskDecayBrush", 0xFF7C3AED },
            { "RiskReEntryBrush", 0xFF0F8A80 }, { "RiskMaxLossBrush", 0xFF991B1B }, { "CustomLockBrush", 0xFF8A5A00 },
            { "LastPriceBrush", 0xFF0369A1 },
            { "LineBrush", 0xFFE2E8F0 }, { "LineHoverBrush", 0xFFCBD5E1 }, { "CardLineBrush", 0xFFE2E8F0 },
            { "TextBrush", 0xFF1E293B }, { "LogoChipBrush", 0xFFFFFFFF }, { "SymbolPlusBgBrush", 0xFFDAE6F5 },
            { "TextMutedBrush", 0xFF64748B }, { "TextDimBrush", 0xFF94A3B8 },
            { "ButtonFillBrush", 0xFFE2E8F0 }, { "GridLineBrush", 0x14000000 },
            { "ScrollTrackBrush", 0xFFF1F5F9 }, { "ScrollThumbBrush", 0xFFCBD5E1 }, { "ScrollThumbHoverBrush", 0xFF94A3B8 }, { "ScrollThumbDraggingBrush", 0xFF64748B },
            { "SparkZeroBrush", 0x5564748B }, { "GainBrush", 0xFF16A34A }, { "LossBrush", 0xFFDC2626 },
            { "FlatBrush", 0xFF64748B }, { "GainSoftBrush", 0x2416A34A }, { "LossSoftBrush", 0x24DC2626 },
            { "FlatSoftBrush", 0x1F64748B },
            { "SparkGainFillBrush", 0x3816A34A }, { "SparkLossFillBrush", 0x36DC2626 },
            { "ChartBadgeFgBrush", 0xFF1E293B },
            { "SimBgBrush", 0x29C47A2C }, { "SimLineBrush", 0x80C47A2C }, { "SimTextBrush", 0xFF9A5A12 },
            { "LiveBgBrush", 0x262A9D86 }, { "LiveLineBrush", 0x802A9D86 }, { "LiveTextBrush", 0xFF16796A },
            { "ConnectedBrush", 0xFF1F9C84 }, { "DisconnectedBrush", 0xFFA1A1AA },
            { "RejectedBrush", 0xFF9B4F96 }, { "WorkingBrush", 0xFF0A5FA8 },
            { "BuyOnBrush", 0xFF1E8A55 }, { "SellOnBrush", 0xFFC62F2F },
            { "ToggleOffBrush", 0xFF8E8E96 },
            { "OrderWorkingFg", 0xFF0A5FA8 }, { "OrderWorkingBg", 0xFFE2EDF8 },
            { "OrderPartialFg", 0xFF8A5A00 }, { "OrderPartialBg", 0xFFF7EEDC },
            { "OrderFilledFg", 0xFF157042 }, { "OrderFilledBg", 0xFFE3F2E9 },
            { "OrderCanceledFg", 0xFF8E5A66 }, { "OrderCanceledBg", 0xFFF3E9EC },
            { "OrderRejectedFg", 0xFFC0332C }, { "OrderRejectedBg", 0xFFFBE4E2 },
            { "OrderRejectedTileBg", 0xFFFDF1EF }, { "OrderRejectedTileLine", 0xFFE8B6B0 },
            { "RapidFlattenBg", 0x29D08A10 }, { "RapidFlattenLine", 0x80C98612 }, { "RapidFlattenFg", 0xFF8A5A00 },
            { "RapidHalfBg", 0x1F6B6B72 }, { "RapidHalfLine", 0x806B6B72 }, { "RapidHalfFg", 0xFF45454C },
            { "RapidDoubleBg", 0x1F007ACC }, { "RapidDoubleLine", 0x80007ACC }, { "RapidDoubleFg", 0xFF0A5FA8 },
            { "RapidReverseBg", 0x1F9B4F96 }, { "RapidReverseLine", 0x809B4F96 }, { "RapidReverseFg", 0xFF7C3A78 },
            { "RapidLimitOutBg", 0x26B8860B }, { "RapidLimitOutLine", 0x99B8860B }, { "RapidLimitOutFg", 0xFF7A5A00 },
            { "RapidAllBg", 0xFFE4E4E7 }, { "RapidAllLine", 0xFFBDBDC4 }, { "RapidAllFg", 0xFF2A2A30 },
            { "RapidLongBg", 0x1F16804A }, { "RapidLongLine", 0x8016804A }, { "RapidLongFg", 0xFF12663B },
            { "RapidShortBg", 0x1FC8302C }, { "RapidShortLine", 0x80C8302C }, { "RapidShortFg", 0xFF9E2420 },
            { "RapidStopBg", 0x12C8302C }, { "RapidStopLine", 0x59C8302C }, { "RapidStopFg", 0xFFB0352F },
            { "RapidStopIcon", 0xFFB71C1C },
            { "TicketBuyBrush", 0xFF228A52 }, { "TicketSellBrush", 0xFFA33A3A },
            { "TicketCancelBrush", 0xFFB8860B }, { "TicketCancelFgBrush", 0xFF1A1200 },
            { "TicketLimitBrush", 0xFFB8860B }, { "TicketLimitFgBrush", 0xFF1A1200 }
        });

        // =================================================================== COOL DARK
        public static readonly ThemePalette CoolDark = new ThemePalette("Cool Dark", false, new Dictionary<string, uint>
        {
            { "BgBrush", 0xFF191C20 }, { "PaneBrush", 0xFF191C20 }, { "AltRowBrush", 0xFF1E2227 },
            { "SurfaceBrush", 0xFF1E2227 }, { "ChromeBrush", 0xFF252A30 }, { "TitleBarBrush", 0xFF252A30 },
            { "TabActiveBrush", 0xFF343C46 }, { "InsetBrush", 0xFF1A1E23 }, { "ClosedVeilBrush", 0x30000000 },
            { "TileStripBrush", 0xFF293744 },
            { "TrendBrush", 0xFFEFC64E }, { "PremarketShadeBrush", 0xFFE0913A }, { "PostmarketShadeBrush", 0xFF9B8BD6 },
            { "RiskTrailBrush", 0xFFE0A44A }, { "RiskBreakevenBrush", 0xFF6AAEE0 }, { "RiskDecayBrush", 0xFFB79CF2 },
            { "RiskReEntryBrush", 0xFF5CCDBF }, { "RiskMaxLossBrush", 0xFFD9535B }, { "CustomLockBrush", 0xFFF2CF86 },
            { "LastPriceBrush", 0xFF9CDCFE },
            { "LineBrush", 0xFF363D46 }, { "LineHoverBrush", 0xFF4A535F }, { "CardLineBrush", 0x4C363D46 },
            { "TextBrush", 0xFFE3E8EF }, { "LogoChipBrush", 0xFFE3E8EF }, { "SymbolPlusBgBrush", 0xFF2A3A50 },
            { "TextMutedBrush", 0xFFA0ACBA }, { "TextDimBrush", 0xFF76808D },
            { "ButtonFillBrush", 0xFF343C46 }, { "GridLineBrush", 0x2AFFFFFF },
            { "ScrollTrackBrush", 0xFF191C20 }, { "ScrollThumbBrush", 0xFF454E59 }, { "ScrollThumbHoverBrush", 0xFF565F6B }, { "ScrollThumbDraggingBrush", 0xFF6B7482 },
            { "SparkZeroBrush", 0x5AA0ACBA }, { "GainBrush", 0xFF42D69A }, { "LossBrush", 0xFFF0737B },
            { "FlatBrush", 0xFFA0ACBA }, { "GainSoftBrush", 0x2442D69A }, { "LossSoftBrush", 0x24F0737B },
            { "FlatSoftBrush", 0x24A0ACBA },
            { "SparkGainFillBrush", 0x5542D69A }, { "SparkLossFillBrush", 0x50F0737B },
            { "ChartBadgeFgBrush", 0xFFE3E8EF },
            { "SimBgBrush", 0x2EC47A2C }, { "SimLineBrush", 0x59C47A2C }, { "SimTextBrush", 0xFFE0A05A },
            { "LiveBgBrush", 0x2948C5B0 }, { "LiveLineBrush", 0x5948C5B0 }, { "LiveTextBrush", 0xFF48C5B0 },
            { "ConnectedBrush", 0xFF48C5B0 }, { "DisconnectedBrush", 0xFF76808D },
            { "RejectedBrush", 0xFFC586C0 }, { "WorkingBrush", 0xFF6CB6FF },
            { "BuyOnBrush", 0xFF2A9F66 }, { "SellOnBrush", 0xFFC03939 },
            { "ToggleOffBrush", 0xFF343C46 },
            { "OrderWorkingFg", 0xFF6CB6FF }, { "OrderWorkingBg", 0xFF1F2B38 },
            { "OrderPartialFg", 0xFFE4C38D }, { "OrderPartialBg", 0xFF332C20 },
            { "OrderFilledFg", 0xFF57C79A }, { "OrderFilledBg", 0xFF1D3330 },
            { "OrderCanceledFg", 0xFFC79DA6 }, { "OrderCanceledBg", 0xFF33272D },
            { "OrderRejectedFg", 0xFFF0737B }, { "OrderRejectedBg", 0xFF3B2429 },
            { "OrderRejectedTileBg", 0xFF2C2229 }, { "OrderRejectedTileLine", 0xFF57373E },
            { "RapidFlattenBg", 0x473A3328 }, { "RapidFlattenLine", 0x80786340 }, { "RapidFlattenFg", 0xFFE4C38D },
            { "RapidHalfBg", 0x249D9D9D }, { "RapidHalfLine", 0x599D9D9D }, { "RapidHalfFg", 0xFFD3D9E0 },
            { "RapidDoubleBg", 0x38007ACC }, { "RapidDoubleLine", 0x731C97EA }, { "RapidDoubleFg", 0xFF6CB6FF },
            { "RapidReverseBg", 0x33C586C0 }, { "RapidReverseLine", 0x73C586C0 }, { "RapidReverseFg", 0xFFD7A6D2 },
            { "RapidLimitOutBg", 0x47B8860B }, { "RapidLimitOutLine", 0x80DAA520 }, { "RapidLimitOutFg", 0xFFE8C547 },
            { "RapidAllBg", 0xD9343C46 }, { "RapidAllLine", 0xFF4A535F }, { "RapidAllFg", 0xFFE3E8EF },
            { "RapidLongBg", 0x3342D69A }, { "RapidLongLine", 0x6042D69A }, { "RapidLongFg", 0xFF7FDFB8 },
            { "RapidShortBg", 0x33F0737B }, { "RapidShortLine", 0x60F0737B }, { "RapidShortFg", 0xFFF4A2A8 },
            { "RapidStopBg", 0x1FF0737B }, { "RapidStopLine", 0x4DF0737B }, { "RapidStopFg", 0xFFF4A2A8 },
            { "RapidStopIcon", 0xFFC83A40 },
            { "TicketBuyBrush", 0xFF28664E }, { "TicketSellBrush", 0xFF87434B },
            { "TicketCancelBrush", 0xFF443A28 }, { "TicketCancelFgBrush", 0xFFE4C38D },
            { "TicketLimitBrush", 0xFF252A30 }, { "TicketLimitFgBrush", 0xFFE3E8EF }
        });

        // ==================== SOFT LIGHT
        // Derived from Light through the softening constructor above.
        public static readonly ThemePalette SoftLight = new ThemePalette("Soft Light", Light);

        /// <summary>
        /// Starts as Dark; that initializer runs after Dark is built because it comes later in the
        /// class. The setter only stores the reference, and brushes reach the UI through ApplyTo or
        /// the indexer.
        /// </summary>
        public static ThemePalette Current { get; set; } = Dark;
    }
}
