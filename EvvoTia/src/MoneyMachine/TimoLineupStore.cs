using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleNia.TIProGUI;
using ModernConfig = CyleNia.TIProGUI.ModernConfig;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    // TIGmo's trading lineup, carried from the picks feed into the tab. Every
    // read below falls back to the bundled lineup on any error.

    internal static class TimoLineupStore
    {
        private static string _payload;
        private static bool _answered;
        private static bool _hidden;
        private static TimoLineup _lineup;

        /// <summary>
        /// The trading lineup TIGmo last sent, falling back to the bundled one.
        /// Re-parsed only when what the feed delivered changes, so Matrix reads
        /// do not stack parses on the picks' own reads.
        /// </summary>
        public static TimoLineup Current()
        {
            // The pick that is live today in market time decides the lineup, so the day boundary
            // follows the market rather than the local clock.
            try
            {
                // No pick means not hidden.
                var pick = ModernConfig.StrategyPicks.FirstLive(
                    ModernConfig.StrategyPicksFeed.Current, "timo.lineup",
                    GuiEnvironment.GetNowInMarketTimeZone().Date);
                var payload = pick?.Payload;
                var answered = ModernConfig.StrategyPicksFeed.Answered;
                var hidden = pick?.IsRecipeHidden ?? false;
                lock (Gate)
                {
                    // The cache is reused only when the payload, whether the feed answered and the
                    // hidden flag all match; any one of these changing forces a re-parse.
                    if (_lineup != null && payload == _payload && answered == _answered
                        && hidden == _hidden) return _lineup;
                    var parsed = payload == null ? null
                        : TimoLineup.Parse(payload, answered ? TimoLineup.From.Server : TimoLineup.From.Saved);
                    if (parsed != null) parsed.RecipeHidden = hidden;
                    _payload = payload;
                    _answered = answered;
                    _hidden = hidden;
                    // A payload that is missing or fails to parse caches the bundled lineup, and
                    // later calls return it until the inputs change.
                    return _lineup = parsed ?? TimoLineup.Bundled();
                }
            }
            catch (Exception e) { e.ToString(); }
            return TimoLineup.Bundled();
        }

        /// <summary>
        /// The lineup for a lane: the current one's, else the bundled one's,
        /// else the bundled lineup - with the picks filed for that lane added.
        /// </summary>
        public static TimoLineup For(MmEntryMode mode)
        {
            // Falls back from the current lineup for this mode to the bundled one for the mode,
            // then to the whole bundled lineup, so a lineup always exists to add picks to.
            var lineup = Current().ForMode(mode) ?? TimoLineup.Bundled().ForMode(mode) ?? TimoLineup.Bundled();
            try
            {
                var file = Path.Combine(TimoPlayLog.Folder(), PicksFile(mode));
                if (File.Exists(file))
                    lineup.Strategies.AddRange(TimoLineup.PicksFor(File.ReadAllLines(file), mode));
            }
            catch (Exception e) { e.ToString(); }
            return lineup;
        }

        /// <summary>The file a lane's picks are filed under.</summary>
        public static string PicksFile(MmEntryMode mode)
            => mode == MmEntryMode.Black ? "black-diamond-symbols.txt"
                : mode == MmEntryMode.Blue ? "blue-square-symbols.txt"
                : "green-circle-symbols.txt";

        // - read by the status line's lineup chip ------------------------------

        /// <summary>The lineup the running session drives.</summary>
        public static TimoLineup Driving { get; set; }

        public static string Chip()
        {
            try
            {
                // The running session's lineup is shown only while a session exists; otherwise the
                // chip describes the saved mode, or the default mode when the setting does not
                // parse.
                if (Driving != null && BrokeragePlusV2View.TimoSession() != null) return Driving.Chip();
                var mode = Enum.TryParse(BrokeragePlusV2Settings.Instance.TimoDrivingMode, out MmEntryMode parsed)
                    ? parsed : TimoLineup.DefaultMode(false);
                return For(mode).Chip();
            }
            catch (Exception e) { e.ToString(); return Current().Chip(); }
        }

        private static readonly object Gate = new object();
    }
}
