/*
 * Holds one day's shortlist of trading strategies and turns it into per-strategy settings plans. A
 * lineup comes from Bundled, or from Parse, which checks the JSON field by field through
 * ReadStrategy and the private token readers and returns null rather than a partly bad lineup;
 * PicksFor builds single-ticker strategies from text lines. ForMode narrows a lineup to one signal
 * mode, then LeadPlan turns the first strategy into a plan and ArmPlans turns the rest, each
 * stamped with RecipeHidden. RuleNameOf and NameOfRule map between strategy names and rule names,
 * and Names, Chip and Origin build display text.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>One day's shortlist: a few strategies, each running alongside the others in its own slot.
    /// It comes from the server or a saved file; with neither, the built-in one.</summary>
    public sealed class TimoLineup
    {
        /// <summary>
        /// Highest schema number Parse accepts; a missing, zero or larger schema value rejects the
        /// whole document.
        /// </summary>
        public const int Schema = 1;

        /// <summary>
        /// Parse rejects a lineup without a version; the built-in lineup uses "bundled".
        /// </summary>
        public string Version;

        /// <summary>yyyy-MM-dd.</summary>
        public DateTime? TradingDay;

        public DateTime? BuiltAt;

        /// <summary>
        /// Parse overwrites this with the source its caller passes in.
        /// </summary>
        public From Source = From.Bundled;

        /// <summary>
        /// Order matters: the first entry is the lead (Lead, LeadPlan) and every later one becomes
        /// an arm plan.
        /// </summary>
        public List<Strategy> Strategies = new List<Strategy>();

        public enum From { Bundled, Saved, Server }

        public sealed class Strategy
        {
            /// <summary>
            /// Parse keeps Id unique within a lineup, ignoring case.
            /// </summary>
            public string Id;
            public int Rev;
            public string Name;
            /// <summary>
            /// Set only when the JSON side is "short"; PlanFor turns it into the trade direction
            /// and switches the hedge off.
            /// </summary>
            public bool Short;

            /// <summary>
            /// Copied unchanged into the plan's Config; Parse rejects configs containing a carriage
            /// return or line feed.
            /// </summary>
            public string Config;

            /// <summary>The column the rows are ranked by ("PUp15"); needed when the config sorts by [FILTER_CODE].</summary>
            public string Rank;

            public string Why;
            public Score Score;

            /// <summary>Signal the strategy is armed to: patient, steady, or excitement. Null arms it to every one.</summary>
            public MmEntryMode? Mode;

            /// <summary>Share of the full position size, 0.25 to 1.</summary>
            public double Size = 1d;

            /// <summary>
            /// MemberwiseClone is shallow, so the copy shares the same Score object with the
            /// original.
            /// </summary>
            public Strategy Copy() { return (Strategy)MemberwiseClone(); }
        }

        /// <summary>
        /// Filled only when the JSON carries a score object; any missing or non-numeric number
        /// reads as 0.
        /// </summary>
        public sealed class Score
        {
            public int Trades;
            public double WinRate;
            public double ProfitFactor;
            public double Weighted;
            public DateTime? TestedThrough;
        }

        /// <summary>Rule name prefix of the lineup's strategies.</summary>
        public const string RulePrefix = "TIGmo Full Auto: ";

        /// <summary>
        /// Parse stops adding strategies once eight are accepted and rejects names longer than
        /// MaxNameLength.
        /// </summary>
        public const int MaxStrategies = 8;
        public const int MaxNameLength = 40;

        public const string BigCapPlayersConfig = "form=1&sort=Max[FILTER_CODE]&count=100&MinFCP=0.05&MaxFCP=-0.05&X_NYSE=on&X_ARCA=on&X_AMEX=on&XN=on&SL_1_119=on&WN=Big+Cap+Players&show0=D_Symbol&show1=Price&show2=FCD&show3=FCP&show4=TV&show5=PV&show6=RV&show7=RD&show8=FOP&show9=&col_ver=1&omh=1";

        /// <summary>Big Cap's long books: rank by % change since the open.</summary>
        public const string BigCapPlayersRank = "FOP";

        public const string StrongMoversConfig = "form=1&sort=Max[FILTER_CODE]&MinFCP=4&MaxFCP=15&MinRV=1.5&MinTV=2000000&MinPrice=5&MaxPrice=200&XN=on&X_NYSE=on&X_AMEX=on&X_ARCA=on&WN=TIGmo+-+Strong+movers&show0=D_Symbol&show1=Price&show2=FCP&show3=PUp15&show4=TV&show5=RV&show6=&col_ver=1&count=25";

        /// <summary>The button chip's room, before " +N".</summary>
        public const int ChipNameLength = 18;

        /// <summary>
        /// Null when the list is empty; Chip then falls back to its placeholder text.
        /// </summary>
        public Strategy Lead
        {
            get { return Strategies.FirstOrDefault(); }
        }

        /// <summary>
        /// Each of the three built-in strategies is armed to a different mode, so ForMode keeps
        /// exactly one of them for each mode, for example only Momentum for Black.
        /// </summary>
        public static TimoLineup Bundled()
        {
            return new TimoLineup
            {
                Version = "bundled",
                Source = From.Bundled,
                Strategies = { new Strategy {
                    Id = "momentum-fcp10", Rev = 1, Name = "Momentum", Mode = MmEntryMode.Black,
                    Config = "form=1&sort=Max[FILTER_CODE]&MinFCP=5&MinRV=1.5&MinTV=500000&MinPrice=1&MaxPrice=50&XN=on&X_NYSE=on&X_AMEX=on&X_ARCA=on&WN=TIGmo+Full+Auto+-+Momentum&show0=D_Symbol&show1=Price&show2=FCP&show3=PUp15&show4=TV&show5=RV&show6=&col_ver=1&count=25",
                    Rank = "PUp15",
                    Why = "Up 5% or more today on 1.5x volume - the momentum names."
                },
                    new Strategy {
                    Id = "strong-movers-fcp4-15", Rev = 1, Name = "Strong movers", Mode = MmEntryMode.Blue,
                    Config = StrongMoversConfig, Rank = "PUp15",
                    Why = "Up 4% to 15% today on 1.5x volume, $5 and up - moving, not ripping."
                },
                new Strategy {
                    Id = "big-cap-players", Rev = 1, Name = "Big Cap Players", Mode = MmEntryMode.Green,
                    Config = BigCapPlayersConfig, Rank = BigCapPlayersRank,
                    Why = "Big-cap names from Northwind Scans' list, moving today. Long the ones up most since the open, short the ones down most when the market turns."
                } }
            };
        }

        /// <summary>Your own shortlist: one single-name strategy per ticker, bought with the button's signal mode.</summary>
        public static List<Strategy> PicksFor(IEnumerable<string> lines, MmEntryMode mode = MmEntryMode.Black)
        {
            // Upper-cased codes are tracked case-insensitively, so "xyz" and "XYZ" on separate
            // lines yield a single strategy.
            var result = new List<Strategy>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in lines ?? Enumerable.Empty<string>())
            {
                // Drops anything after '#' as a note, so "xyz # watch" becomes "XYZ" with Id
                // "pick-xyz".
                var code = (raw ?? "").Split('#')[0].Trim().ToUpperInvariant();
                // Kept only if one to six characters, each a letter or a dot, and not already
                // seen; "ABCDEFG" is skipped.
                if (code.Length == 0 || code.Length > 6 || !code.All(c => char.IsLetter(c) || '.' == c) || !seen.Add(code)) continue;
                // The WN label follows the mode: Black and Blue get their own labels, and any
                // other mode gets the Green one.
                result.Add(new Strategy
                {
                    Id = "pick-" + code.ToLowerInvariant(), Rev = 1, Name = code + " (your pick)", Mode = mode, Rank = "PUp15",
                    Config = "form=1&sort=Max[FILTER_CODE]&count=1&EntireUniverse=3&SingleSymbol=" + code
                        + "&XN=on&X_NYSE=on&X_AMEX=on&X_ARCA=on&WN=" + (MmEntryMode.Black == mode ? "Black+Diamond" : MmEntryMode.Blue == mode ? "Blue+Square" : "Green+Circle") + "+-+" + code + "&show0=D_Symbol&show1=Price&show2=FCP&show3=PUp15&show4=TV&show5=RV&show6=&col_ver=1",
                    Why = code + " - your pick, on this list whatever it's doing today."
                });
            }
            return result;
        }

        /// <summary>The strategies armed to this signal. Null when none are.</summary>
        public TimoLineup ForMode(MmEntryMode mode)
        {
            // A strategy with no mode matches every mode.
            var kept = Strategies.Where(s => !s.Mode.HasValue || s.Mode.Value == mode).ToList();
            if (kept.Count == 0) return null;
            // The copy keeps the lineup's metadata, including RecipeHidden; the list is new but
            // the Strategy objects are shared.
            return new TimoLineup { Version = Version, TradingDay = TradingDay, BuiltAt = BuiltAt, Source = Source, RecipeHidden = RecipeHidden, Strategies = kept };
        }

        public static MmEntryMode DefaultMode(bool live)
        {
            return live ? MmEntryMode.Green : MmEntryMode.Black;
        }

        /// <summary>
        /// Returns true with a null mode for empty or null text, meaning armed to every mode;
        /// colour and signal words both match, ignoring case and surrounding spaces, and anything
        /// else returns false.
        /// </summary>
        public static bool TryMode(string text, out MmEntryMode? mode)
        {
            mode = null;
            switch ((text ?? "").Trim().ToLowerInvariant())
            {
                case "": return true;
                case "green":
                case "patient":
                    mode = MmEntryMode.Green; return true;
                case "blue":
                case "steady":
                    mode = MmEntryMode.Blue; return true;
                case "black":
                case "excitement":
                    mode = MmEntryMode.Black; return true;
                default:
                    return false;
            }
        }

        /// <summary>null when the shortlist is wrong, so a bad one never reaches the buttons.</summary>
        public static TimoLineup Parse(string json, From source)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            JObject o;
            try { o = JObject.Parse(json); }
            catch (Exception ex) { ex.ToString(); return null; }

            // Read through AsLong, so 1.4 rounds to 1 and passes, while a string or missing value
            // becomes 0 and fails.
            var schema = (int?)AsLong(o["schema"]) ?? 0;
            if (schema < 1 || schema > Schema) return null;

            var lineup = new TimoLineup
            {
                Version = Text(o["version"]),
                TradingDay = Day(o["tradingDay"]),
                BuiltAt = When(o["builtAt"]),
                Source = source
            };
            if (string.IsNullOrEmpty(lineup.Version)) return null;

            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A missing or non-array strategies value reads as empty, which leaves the lineup null
            // at the end.
            foreach (var item in o["strategies"] as JArray ?? new JArray())
            {
                var one = ReadStrategy(item as JObject);
                // The first entry with a given id or name wins; because the id is recorded before
                // the name check, an entry dropped for a repeated name still claims its id.
                if (one == null || !ids.Add(one.Id) || !names.Add(one.Name)) continue;
                lineup.Strategies.Add(one);
                if (lineup.Strategies.Count >= MaxStrategies) break;
            }
            // A lineup with no valid strategy is null, never an empty lineup.
            return lineup.Strategies.Count > 0 ? lineup : null;
        }

        /// <summary>
        /// Returns null when any field is invalid, which drops only that entry from Parse.
        /// </summary>
        private static Strategy ReadStrategy(JObject o)
        {
            if (o == null) return null;
            var one = new Strategy
            {
                Id = Text(o["id"]),
                Rev = (int?)AsLong(o["rev"]) ?? 1,
                Name = Text(o["name"]),
                Config = Text(o["config"]),
                Rank = Text(o["rank"]) ?? "",
                Why = Text(o["why"])
            };

            // Side defaults to long, ignores case, and any value other than long or short rejects
            // the entry.
            var side = (Text(o["side"]) ?? "long").ToLowerInvariant();
            if ("short" == side) one.Short = true;
            else if ("long" != side) return null;

            // The out argument writes the parsed mode straight into the field; an unknown mode
            // word rejects the entry.
            if (!TryMode(Text(o["mode"]), out one.Mode)) return null;
            if (string.IsNullOrEmpty(one.Id) || string.IsNullOrEmpty(one.Name) || string.IsNullOrEmpty(one.Config)) return null;
            if (one.Name.Length > MaxNameLength || one.Config.IndexOfAny(new[] { '\r', '\n' }) >= 0) return null;
            // Takes the row the query sorted first, so that query has to have filtered on the list it ranks by.
            if (one.Config.Contains("[FILTER_CODE]") && string.IsNullOrEmpty(one.Rank)) return null;

            // Size is clamped into 0.25 to 1: 0.1 becomes 0.25, 3 becomes 1, and a missing or
            // non-numeric size becomes 1.
            var size = AsDouble(o["size"]);
            one.Size = size.HasValue ? Math.Max(0.25d, Math.Min(1d, size.Value)) : 1d;

            if (o["score"] is JObject s)
                one.Score = new Score
                {
                    Trades = (int?)AsLong(s["trades"]) ?? 0,
                    WinRate = AsDouble(s["winRate"]) ?? 0,
                    ProfitFactor = AsDouble(s["profitFactor"]) ?? 0,
                    Weighted = AsDouble(s["weighted"]) ?? 0,
                    TestedThrough = Day(s["testedThrough"])
                };
            return one;
        }

        public static string RuleNameOf(Strategy s) { return RulePrefix + s.Name; }

        /// <summary>The strategy's name back out of one of its rule names, tag and all.</summary>
        public static string NameOfRule(string ruleName)
        {
            // The prefix match is ordinal and case-sensitive; anything else is not one of the
            // lineup's rules.
            if (string.IsNullOrEmpty(ruleName) || !ruleName.StartsWith(TimoLineup.RulePrefix, StringComparison.Ordinal)) return null;
            var name = ruleName.Substring(TimoLineup.RulePrefix.Length);
            // Removes the tag and what follows it, so "TIGmo Full Auto: Momentum [FAKE STRATEGY]"
            // gives "Momentum"; the tag is cut only when some text comes before it.
            var cut = name.IndexOf("[FAKE STRATEGY]", StringComparison.Ordinal);
            if (cut > 0) name = name.Substring(0, cut);
            name = name.Trim();
            return name.Length > 0 ? name : null;
        }

        public static bool IsTimoRule(string ruleName) { return null != NameOfRule(ruleName); }

        /// <summary>
        /// Starts from the momentum plan for the style and overrides the strategy-specific fields.
        /// </summary>
        public static MoneyMachineSettingsClass PlanFor(Strategy s, TimoStyle style, bool lead)
        {
            var plan = TimoFullAuto.MomentumPlan(style);
            plan.RuleName = RuleNameOf(s);
            plan.Config = s.Config;
            plan.FilterCode = s.Rank ?? "";
            plan.TradeDirection = s.Short ? "Short" : "Long";
            // Size scales a base of 1000 with a floor of 1: Size 0.25 gives 250, Size 0.5 gives
            // 500.
            plan.PositionSize = Math.Max(1, (int)Math.Round(1000d * s.Size));
            // The hedge stays as the momentum plan set it only for a long lead; arms and short
            // strategies never hedge.
            if (!lead || s.Short) plan.TimoHedge = false;
            return plan;
        }

        public MoneyMachineSettingsClass LeadPlan(TimoStyle style)
        {
            return Marked(PlanFor(Lead, style, true));
        }

        public List<MoneyMachineSettingsClass> ArmPlans(TimoStyle style)
        {
            // Skips the lead, which LeadPlan covers, so the two together give one plan per
            // strategy.
            return Strategies.Skip(1).Select(s => Marked(PlanFor(s, style, false))).ToList();
        }

        private MoneyMachineSettingsClass Marked(MoneyMachineSettingsClass plan)
        {
            plan.RecipeHidden = RecipeHidden;
            return plan;
        }

        /// <summary>
        /// Copied onto every plan through Marked and carried into ForMode copies.
        /// </summary>
        public bool RecipeHidden;

        /// <summary>
        /// One name gives "A", three give "A, B and C", five give "A, B and 3 more", and none gives
        /// an empty string.
        /// </summary>
        public string Names()
        {
            var names = Strategies.Select(s => s.Name).ToList();
            if (names.Count <= 1) return names.FirstOrDefault() ?? "";
            if (names.Count <= 3) return string.Join(", ", names.Take(names.Count - 1)) + " and " + names.Last();
            return names[0] + ", " + names[1] + " and " + (names.Count - 2) + " more";
        }

        /// <summary>The buttons' chip: the right column's width, ellipsized, with the rest noted.</summary>
        public string Chip()
        {
            var first = Lead?.Name ?? "momentum names";
            // A 25-character name keeps its first 17 characters, minus trailing spaces, plus the
            // ellipsis, so it never exceeds 18; the result reads like "Lineup: Momentum + 2".
            if (first.Length > ChipNameLength) first = first.Substring(0, ChipNameLength - 1).TrimEnd() + "…";
            var more = Math.Max(0, Strategies.Count - 1);
            return "Lineup: " + first + (more > 0 ? " + " + more : "");
        }

        /// <summary>Where today's lineup came from, for the List panel: "from the server", "your saved lineup", or "built in".</summary>
        public string Origin(DateTime today)
        {
            // Null when there is no trading day, which drops the day from every text below.
            var day = TradingDay?.ToString("MMM d", CultureInfo.InvariantCulture);
            switch (Source)
            {
                case From.Server:
                    // Compares calendar dates only, ignoring the time of day.
                    return TradingDay?.Date == today.Date ? "Today's lineup from Northwind Scans" : "Lineup from Northwind Scans" + (day != null ? " (" + day + ")" : "");
                case From.Saved: return "Saved lineup" + (day != null ? " from " + day : "");
                default: return "Built-in lineup";
            }
        }

        private static string Text(JToken t)
        {
            // Non-string tokens such as numbers are not converted, and whitespace-only text counts
            // as absent.
            if (null == t || JTokenType.String != t.Type) return null;
            var text = ((string)t).Trim();
            return text.Length > 0 ? text : null;
        }

        private static long? AsLong(JToken t)
        {
            if (null == t || (JTokenType.Integer != t.Type && JTokenType.Float != t.Type)) return null;
            // Accepts integer or float tokens only, so "3" as a string is null; Math.Round rounds
            // halves to even, so 2.5 gives 2.
            return (long)Math.Round((double)t);
        }

        private static double? AsDouble(JToken t)
        {
            if (null == t || (JTokenType.Integer != t.Type && JTokenType.Float != t.Type)) return null;
            return (double)t;
        }

        private static DateTime? Day(JToken t)
        {
            var text = Text(t);
            DateTime d;
            // The format must match exactly, so a month or day written without its leading zero is
            // rejected.
            return null != text && DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        private static DateTime? When(JToken t)
        {
            // Json.NET can hand over dates already parsed as Date tokens; those are converted to
            // UTC, while text without an offset is read as UTC.
            if (null != t && JTokenType.Date == t.Type) return ((DateTime)t).ToUniversalTime();
            var text = Text(t);
            DateTime d;
            return null != text && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d : (DateTime?)null;
        }
    }
}
