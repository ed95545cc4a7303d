using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The trade-wave workflow made simple: three presets, and a sentence that
    /// says what a wave will actually do.
    /// <para>
    /// Every setting lives on <see cref="MoneyMachineSettingsClass"/>, so this
    /// is a lens over data that is already there rather than a second model
    /// beside it.
    /// </para>
    /// </summary>
    public static class TradeWavePlan
    {
        /// <summary>
        /// The values of one preset.
        /// </summary>
        public sealed class Preset
        {
            public TradeWaveStyle Style;
            public string Candles;
            public int Cloud;
            public WaveBand EntryBand;
            public WaveBand ExitBand;
            public decimal TooLatePercent;
            public decimal MinBandGap;
            public int ReentryMinutes;
            public bool PreMarket;
            public bool PostMarket;
            public string Subtitle;
        }

        /// <summary>
        /// The preset for a style, or null for Custom.
        /// </summary>
        public static Preset For(TradeWaveStyle style)
        {
            switch (style)
            {
                case TradeWaveStyle.Fast:
                    return new Preset { Style = TradeWaveStyle.Fast,
                        Candles = "5m", Cloud = 2, EntryBand = WaveBand.Top, ExitBand = WaveBand.Bottom,
                        TooLatePercent = 3.0m, MinBandGap = 0.03m, ReentryMinutes = 15, PreMarket = false, PostMarket = false,
                        Subtitle = "5-minute candles" };
                case TradeWaveStyle.Slow:
                    return new Preset { Style = TradeWaveStyle.Slow,
                        Candles = "15m", Cloud = 2, EntryBand = WaveBand.Top, ExitBand = WaveBand.Bottom,
                        TooLatePercent = 2.0m, MinBandGap = 0.02m, ReentryMinutes = 30, PreMarket = false, PostMarket = false,
                        Subtitle = "15-minute candles" };
                case TradeWaveStyle.Normal:
                    return new Preset { Style = TradeWaveStyle.Normal,
                        Candles = "10m", Cloud = 2, EntryBand = WaveBand.Top, ExitBand = WaveBand.Bottom,
                        TooLatePercent = 2.0m, MinBandGap = 0.02m, ReentryMinutes = 15, PreMarket = false, PostMarket = false,
                        Subtitle = "10-minute candles" };
                default:
                    // Custom has no preset.
                    return null;
            }
        }

        // ---------------- reading ---------------------------------------

        /// <summary>The band an entry closes above, if the wave has exactly one.</summary>
        public static WaveBand? EntryBand(MoneyMachineSettingsClass s)
        {
            if (s == null) return null;
            // Exactly one of the two flags must be set. Both set or neither set both yield null.
            if (s.TradeWaveCloseAboveTop && !s.TradeWaveCloseAboveBottom) return WaveBand.Top;
            if (s.TradeWaveCloseAboveBottom && !s.TradeWaveCloseAboveTop) return WaveBand.Bottom;
            // Neither band or both: there is no single band to report.
            return null;
        }

        /// <summary>The band an exit closes below, if the wave has exactly one.</summary>
        public static WaveBand? ExitBand(MoneyMachineSettingsClass s)
        {
            if (s == null) return null;
            if (s.TradeWaveCloseBelowTop && !s.TradeWaveCloseBelowBottom) return WaveBand.Top;
            if (s.TradeWaveCloseBelowBottom && !s.TradeWaveCloseBelowTop) return WaveBand.Bottom;
            // Neither band or both: there is no single band to report.
            return null;
        }

        /// <summary>
        /// Whether the arrangement is one this simple view can show without
        /// overwriting any of it. Both rules must be single-direction.
        /// </summary>
        public static bool SimpleViewCanShow(MoneyMachineSettingsClass s)
        {
            // Both the entry and exit rules must name a single band. A null settings object also
            // fails this check.
            return EntryBand(s).HasValue && ExitBand(s).HasValue;
        }

        /// <summary>Whether anything ever opens a position.</summary>
        public static bool HasEntryRule(MoneyMachineSettingsClass s)
        {
            // Unlike EntryBand, this is true when both bands are set.
            return s != null && (s.TradeWaveCloseAboveTop || s.TradeWaveCloseAboveBottom);
        }

        /// <summary>Whether anything ever closes a position out — see <see cref="HasEntryRule"/>.</summary>
        public static bool HasExitRule(MoneyMachineSettingsClass s)
        {
            return s != null && (s.TradeWaveCloseBelowTop || s.TradeWaveCloseBelowBottom);
        }

        /// <summary>
        /// Which preset these settings already are — so a page can show its state
        /// without asking whoever last pressed anything.
        /// </summary>
        public static TradeWaveStyle StyleOf(MoneyMachineSettingsClass s)
        {
            if (s == null) return TradeWaveStyle.Custom;
            // Checked in this order, so if two presets ever became identical, Normal would win
            // over Fast, and Fast over Slow.
            foreach (var style in new[] { TradeWaveStyle.Normal, TradeWaveStyle.Fast, TradeWaveStyle.Slow })
                if (Matches(s, For(style))) return style;
            return TradeWaveStyle.Custom;
        }

        static bool Matches(MoneyMachineSettingsClass s, Preset p)
        {
            // The nullable comparison is false when the settings use both bands or neither, so
            // such settings always count as Custom.
            return EntryBand(s) == p.EntryBand && ExitBand(s) == p.ExitBand
                && string.Equals(s.TradeWaveTimeFrame, p.Candles, StringComparison.OrdinalIgnoreCase)
                && s.TradeWaveCloudNumber == p.Cloud
                && s.TradeWaveExcludeDistanceAboveTopPercent == p.TooLatePercent
                && s.TradeWaveExcludeDistanceBetweenBands == p.MinBandGap
                && s.TradeWaveReentryTimeoutMinutes == p.ReentryMinutes
                && s.TradeWavePreMarket == p.PreMarket
                && s.TradeWavePostMarket == p.PostMarket;
        }

        // ---------------- writing ---------------------------------------

        /// <summary>Impose a preset over settings. Custom leaves them exactly as they are.</summary>
        public static void Apply(TradeWaveStyle style, MoneyMachineSettingsClass s)
        {
            Preset p = For(style);
            // Custom, or any style without a preset, leaves the settings untouched.
            if (s == null || p == null) return;
            s.TradeWaveTimeFrame = p.Candles;
            s.TradeWaveCloudNumber = p.Cloud;
            SetEntryBand(s, p.EntryBand);
            SetExitBand(s, p.ExitBand);
            s.TradeWaveExcludeDistanceAboveTopPercent = p.TooLatePercent;
            s.TradeWaveExcludeDistanceBetweenBands = p.MinBandGap;
            s.TradeWaveReentryTimeoutMinutes = p.ReentryMinutes;
            s.TradeWavePreMarket = p.PreMarket;
            s.TradeWavePostMarket = p.PostMarket;
        }

        public static void SetEntryBand(MoneyMachineSettingsClass s, WaveBand band)
        {
            if (s == null) return;
            // The two assignments together leave exactly one flag true, which makes the settings
            // readable by EntryBand again.
            s.TradeWaveCloseAboveTop = band == WaveBand.Top;
            s.TradeWaveCloseAboveBottom = band == WaveBand.Bottom;
        }

        public static void SetExitBand(MoneyMachineSettingsClass s, WaveBand band)
        {
            if (s == null) return;
            s.TradeWaveCloseBelowTop = band == WaveBand.Top;
            s.TradeWaveCloseBelowBottom = band == WaveBand.Bottom;
        }

        // ---------------- the answer ------------------------------------

        /// <summary>
        /// What the wave will do, in one sentence, in the product's own words.
        /// </summary>
        public static string Sentence(MoneyMachineSettingsClass s)
        {
            if (s == null) return "";
            // Missing rules are checked before single-band status, because an absent rule would
            // otherwise be reported as "uses both edges".
            if (!HasEntryRule(s)) return "This wave has no entry rule, so it will never open a position.";
            if (!HasExitRule(s)) return "This wave has no exit rule, so it will never close a position by itself.";
            WaveBand? entry = EntryBand(s);
            WaveBand? exit = ExitBand(s);
            // The trailing space is added only when a time frame is set, so an empty one leaves no
            // double space in the sentence.
            string candles = string.IsNullOrWhiteSpace(s.TradeWaveTimeFrame) ? "" : s.TradeWaveTimeFrame + " ";

            if (!entry.HasValue || !exit.HasValue)
                return "This wave uses both edges for " + (!entry.HasValue ? "entries" : "exits") + ", so it cannot be put in one sentence. See Fine tune.";

            // The comparison is exact and case-sensitive. Any value other than "Short" or "Long",
            // including null, gets the direction-neutral wording.
            if ("Short" == s.TradeDirection)
                return "Shorts and covers on " + candles + "candles, read for the short side: entry on the " + Word(entry.Value) + ", exit on the " + Word(exit.Value) + ".";
            if ("Long" != s.TradeDirection)
                return "Enters on a " + candles + "candle close through the " + Word(entry.Value) + " of the wave and exits through the " + Word(exit.Value) + ". Which way it trades comes from the strategy's own configuration.";
            return "Buys when a " + candles + "candle closes above the " + Word(entry.Value) + " of the wave. Sells when one closes below the " + Word(exit.Value) + ".";
        }

        /// <summary>
        /// The arrangement as a short status line: the style, candles and
        /// cloud, and a warning when a rule is missing.
        /// </summary>
        public static string Summary(MoneyMachineSettingsClass s)
        {
            // A null settings object and a wave switched off both show the same "off".
            if (s == null || !s.UseTradeWave) return "off";
            string candles = string.IsNullOrWhiteSpace(s.TradeWaveTimeFrame) ? "" : s.TradeWaveTimeFrame + " · ";
            // A missing entry rule is reported in preference to a missing exit rule; only one
            // warning is ever shown.
            string attention = !HasEntryRule(s) ? " · NO ENTRY RULE" : (!HasExitRule(s) ? " · NO EXIT RULE" : "");
            // Produces lines such as "fast · 5m · cloud 2". The style name is lower-cased from the
            // enum name.
            return StyleOf(s).ToString().ToLowerInvariant() + " · " + candles
                + "cloud " + s.TradeWaveCloudNumber + attention;
        }

        static string Word(WaveBand band) { return band == WaveBand.Top ? "top" : "bottom"; }

        // -----------------------------------------------------------------
        // BEING AVAILABLE ISN'T BEING OPEN
        //
        // These hold the decisions so they can be proved without driving the strategy-editing panel.
        // -----------------------------------------------------------------
        #region TL-057

        /// <summary>
        /// Whether the trade-wave panel is put away by default.
        /// </summary>
        public static readonly bool PanelPutAway = true;

        /// <summary>
        /// The number a section shows: one less when it comes after a
        /// trade-wave section that is not shown.
        /// </summary>
        public static int SectionNumber(int builtAs, int waveBuiltAs, bool waveShown)
        {
            // A section numbered 5, following a hidden wave section numbered 3, shows as 4. A
            // waveBuiltAs of 0 or less means there is no wave section, so no number shifts.
            return !waveShown && waveBuiltAs > 0 && builtAs > waveBuiltAs ? builtAs - 1 : builtAs;
        }

        /// <summary>
        /// Whether the trade-wave panel shows, using <see cref="PanelPutAway"/>.
        /// </summary>
        public static bool PanelShows(MoneyMachineSettingsClass s, bool sectionOpen = false)
        {
            return PanelShows(PanelPutAway, s, sectionOpen);
        }

        /// <summary>
        /// The panel shows when it is not put away, when its section is open,
        /// or when the wave is on.
        /// </summary>
        public static bool PanelShows(bool putAway, MoneyMachineSettingsClass s, bool sectionOpen)
        {
            // && binds tighter than ||, so the wave-on test applies only when s is not null. A
            // wave that is on always shows its panel, even when put away.
            return !putAway || sectionOpen || s != null && s.UseTradeWave;
        }

        /// <summary>
        /// Turns the wave in <paramref name="s"/> off while the panel is put
        /// away; true when it did.
        /// </summary>
        public static bool SwitchOffWhilePutAway(MoneyMachineSettingsClass s)
        {
            return SwitchOffWhilePutAway(PanelPutAway, s);
        }

        /// <summary>By parameter for the same reason <see cref="PanelShows"/> has one.</summary>
        public static bool SwitchOffWhilePutAway(bool putAway, MoneyMachineSettingsClass s)
        {
            // Returns false without touching the settings when the panel is not put away or the
            // wave is already off.
            if (!putAway || s == null || !s.UseTradeWave) return false;
            s.UseTradeWave = false;
            return true;
        }

        #endregion TL-057
    }

    /// <summary>
    /// Caption strip colour for v2 in-place extension pages.
    /// Classic: #111F39. Dark: #18212C.
    /// </summary>
    public static class Ver2Caption
    {
        public static readonly System.Drawing.Color Classic = System.Drawing.Color.FromArgb(0x11, 0x1F, 0x39);
        public static readonly System.Drawing.Color Dark = System.Drawing.Color.FromArgb(0x18, 0x21, 0x2C);
        public static readonly System.Drawing.Color Light = System.Drawing.Color.FromArgb(0xCB, 0xD5, 0xE1);
        public static readonly System.Drawing.Color CoolDark = System.Drawing.Color.FromArgb(0x40, 0x48, 0x52);

        public static System.Drawing.Color For(ThemePalette palette)
        {
            if (palette == null) return Classic;
            // Names are compared exactly, with case and the space in "Cool Dark" both significant.
            // Any other theme takes its chrome brush.
            if (string.Equals(palette.Name, "Classic", StringComparison.Ordinal)) return Classic;
            if (string.Equals(palette.Name, "Dark", StringComparison.Ordinal)) return Dark;
            if (string.Equals(palette.Name, "Light", StringComparison.Ordinal)) return Light;
            if (string.Equals(palette.Name, "Cool Dark", StringComparison.Ordinal)) return CoolDark;
            return Gdi(palette["ChromeBrush"]);
        }

        public static System.Drawing.Color TextFor(ThemePalette palette)
        {
            return palette != null ? Gdi(palette["TextBrush"]) : System.Drawing.Color.White;
        }

        public static System.Drawing.Color BorderFor(ThemePalette palette)
        {
            // With no palette, the border uses the Classic caption colour rather than a separate
            // default.
            return palette != null ? Gdi(palette["LineBrush"]) : Classic;
        }

        /// <summary>
        /// Gradient or other non-solid brushes become black. Alpha is dropped, so the result is
        /// always opaque.
        /// </summary>
        public static System.Drawing.Color Gdi(System.Windows.Media.Brush brush)
        {
            var solid = brush as System.Windows.Media.SolidColorBrush;
            var c = solid != null ? solid.Color : System.Windows.Media.Colors.Black;
            return System.Drawing.Color.FromArgb(c.R, c.G, c.B);
        }
    }

    /// <summary>
    /// Corner geometry for the v2 logo.
    /// </summary>
    public static class Ver2Logo
    {
        public static readonly double Radius = 1.5;
        public static readonly System.Windows.CornerRadius Corner = new System.Windows.CornerRadius(1.5);
    }
}
