using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The Money Machine's rules as one sentence a person reads once, instead
    /// of sixty-odd labelled boxes to assemble into a sentence themselves.
    /// Each word's tone says what it is: a value, a gain, a loss, an accent,
    /// or muted wording.
    ///
    /// Says nothing that isn't also set somewhere just below, so reading
    /// this can never mean reading a number that isn't in force.
    /// </summary>
    public static class MmRiskSentence
    {
        public enum Tone { Plain, Value, Gain, Loss, Accent, Muted }

        public sealed class Part
        {
            public string Text;
            public Tone Tone;
            /// <summary>Which input a word stands for and opens on click, or
            /// null for wording that is just wording.</summary>
            public string Target;
            /// <summary>The level this word stands for, or null when it
            /// stands for none.</summary>
            public MmLevel? Pill;
        }

        public sealed class Context
        {
            public string AccountName;
            public bool AccountIsLive;
            /// <summary>Limit / Market / Smart / a pinned report, exactly
            /// as Settings.OrderType reads.</summary>
            public string OrderType = "Smart";
            public decimal MaxSpreadDollars = 0.06m;
            public decimal MaxSpreadPercent = 0.5m;
            public int FollowMinutes = 10;
            public string TimeInForce = "DAY";
            /// <summary>Which knobs auto-setup last wrote and have not been
            /// touched since, so the readout words those and nothing else.
            /// Empty in the standalone window.</summary>
            public MmFieldSourceMap Sources = MmFieldSourceMap.Empty();
        }

        public static List<Part> Build(MoneyMachineSettingsClass s, MmRiskPlan plan,
            Context c)
        {
            var parts = new List<Part>();
            // Any missing input gives an empty list, never a partial sentence.
            if (s == null || plan == null || c == null) return parts;

            string direction = string.IsNullOrWhiteSpace(s.TradeDirection)
                ? "Long" : s.TradeDirection;
            Add("MM will trade ");
            Pull("Strategy" == direction ? "the strategy's side" : direction,
                "direction", "Short" == direction ? Tone.Loss
                           : "Long" == direction ? Tone.Gain : Tone.Accent);
            // The rules below apply to whichever account is chosen here.
            Add(" in ");
            Pull(string.IsNullOrWhiteSpace(c.AccountName) ? "no account yet"
                    : c.AccountName + " · " + (c.AccountIsLive ? "LIVE" : "SIM"),
                "account", c.AccountIsLive ? Tone.Loss : Tone.Value);
            Add(", up to ");
            Pull(s.MaxSymbolPositions + " of the top " + s.EntrySymbolPositions,
                "caps", Tone.Value);
            Add(", ");
            Pull(GuiEnvironment.MMPositionSizing.Shares == s.PositionSizingMode
                    ? s.PositionSize.ToString("#,0") + " shares"
                    : "$" + s.PositionSize.ToString("#,0"),
                "size", Tone.Value);
            Add(" each, ");
            // Any order type other than Limit or Market, such as a pinned report, is shown as
            // "Smart".
            string order = c.OrderType == "Limit" || c.OrderType == "Market"
                ? c.OrderType : "Smart";
            Pull(order, "entry", Tone.Accent);
            if (order == "Smart")
            {
                // The spread rule as a sentence, its numbers typeable right
                // where this reads.
                Add(" (");
                Pull(SpreadRule(c), "spread", Tone.Value);
                Add(")");
            }
            Add(", ");
            // Time in force is a part with no target, so it is shown but cannot be clicked.
            parts.Add(new Part { Text = c.TimeInForce, Tone = Tone.Muted });
            Add(", ");
            Pull(Hours(s), "hours", Tone.Value);
            Add(".");

            // TI Wave is the exit philosophy: when on, the wave IS the exit
            // rule and the take ladder/trail/decay/stop don't fire, so the
            // sentence says that instead of narrating rules that won't run.
            if (s.UseTradeWave)
            {
                Add("  Exits: ");
                Pull("TI Wave", "wave", Tone.Accent);
                Add(" (" + TradeWavePlan.Summary(s) + ")");
                // The safety stop as a pill, so it is findable next to the
                // wave line.
                if (plan.HasStop)
                {
                    Add(" + safety stop ");
                    Pull(StopText(plan, s), "stop", Tone.Loss, MmLevel.Stop);
                }
                else Add(" with no safety stop");
                Add(".");
            }
            else
            {
                Add("  Stop: ");
                // A stop that is on for auto-setup still gets its pill even when this plan has no
                // stop distance.
                if (plan.HasStop || MmRiskAuto.IsOn(MmLevel.Stop, s))
                    // Named the way the box below names it, so the number
                    // chased to there is the one explained here.
                    Pull(StopText(plan, s), "stop", Tone.Loss, MmLevel.Stop);
                else Pull("none", "stop", Tone.Loss);
                if (plan.Trails)
                {
                    Add(" · trail arms at ");
                    Pull(plan.TrailFromStop ? plan.TrailArmValue.ToString("0.##") + "x"
                                            : MmRiskPlan.Pct(plan.TrailArmValue),
                        "trailArm", Tone.Value, MmLevel.TrailArm);
                    Add(", trails at ");
                    Pull(plan.TrailFromStop
                            ? plan.TrailDistanceValue.ToString("0.##") + "x"
                            : MmRiskPlan.Pct(plan.TrailDistanceValue),
                        "trailDistance", Tone.Value, MmLevel.TrailDistance);
                }
                foreach (var leg in plan.Legs)
                {
                    Add(leg.Number == 1 ? " · sell " : ", then ");
                    Pull(leg.SellPercent.ToString("0.##") + "%", "take" + leg.Number,
                        Tone.Value);
                    Add(" at ");
                    Pull((plan.IsLong ? "+" : "-") + MmRiskPlan.Pct(leg.GainPercent),
                        "take" + leg.Number, Tone.Gain, MmRiskFields.TakeLevel(leg.Number));
                    // After the first take the stop moves up to entry.
                    if (leg.Number == 1) Add(", the stop moves to entry");
                }
                if (s.TimeDecayExitAfterMinutes > 0)
                {
                    Add(" · gives up if flat after ");
                    // A pill, not a tinted word: the number behind it is a
                    // chip, and the words around it already say what happens.
                    Pull(s.TimeDecayExitAfterMinutes + " min", "decay", Tone.Value, MmLevel.TimeDecay);
                }
                if (s.ReEntryAboveExitPricePercent > 0m)
                {
                    Add(" · re-enters ");
                    Pull(MmRiskPlan.Pct(s.ReEntryAboveExitPricePercent), "reentry", Tone.Value, MmLevel.ReEntry);
                    Add(" past the exit");
                }
                Add(".");
            }

            // Size and risk, with the arithmetic inline so the numbers on
            // the boxes and this sentence can't drift apart.
            Add("  ");
            Pull(plan.Shares.ToString("#,0") + " sh", "size", Tone.Value);
            if (plan.HasStop)
            {
                Add(", risk ");
                parts.Add(new Part { Text = MmRiskPlan.Cash(plan.Risk), Tone = Tone.Loss });
            }
            // The word that wins when they disagree, and the bit a trader
            // typed expecting it was cap AND risk and got neither alone.
            if (s.MaxLossPerTradeDollars > 0m)
            {
                Add(", never more than ");
                Pull(MmRiskPlan.Cash(s.MaxLossPerTradeDollars), "maxloss", Tone.Loss);
                // The cut in shares is shown only when a max is set, which matches MaxLossBinds
                // except that this check ignores HasStop.
                if (plan.Shares < plan.SharesBeforeMaxLoss)
                    Add(" (sized down from " + plan.SharesBeforeMaxLoss.ToString("#,0") + ")");
            }
            else
            {
                Add(" · ");
                Pull("no max loss", "maxloss", Tone.Muted);
            }
            Add(" · ");
            if (s.DailyLossCheckDollars > 0m)
            {
                Add("checks with you at ");
                Pull("-" + MmRiskPlan.Cash(s.DailyLossCheckDollars), "dailyloss", Tone.Loss);
                Add(" today");
                if (s.DailyLossHardStopDollars > 0m)
                    Add(", stops all at -" + MmRiskPlan.Cash(s.DailyLossHardStopDollars));
            }
            else Pull("no daily loss check", "dailyloss", Tone.Muted);
            Add(". Example, not a forecast.");
            return parts;

            // Add appends plain wording with no target and no pill.
            void Add(string text)
                => parts.Add(new Part { Text = text, Tone = Tone.Plain });

            // Pull appends a word that opens an input; it uses Tone.Value unless a tone is given.
            void Pull(string text, string target, Tone tone = Tone.Value, MmLevel? pill = null)
                => parts.Add(new Part { Text = text, Target = target, Tone = tone, Pill = pill });
        }

        public static string StopText(MmRiskPlan plan, MoneyMachineSettingsClass s)
        {
            if (!plan.HasStop) return "none";
            string size = MmRiskPlan.Money(plan.StopDistance) + ", "
                          + (plan.IsLong ? "-" : "+") + MmRiskPlan.Pct(plan.StopPercent);
            if (MmRiskAuto.IsSmartStop(s.CustomStopFilterCode))
                return plan.SmartStopMissing
                    ? "Smart Stop (no value yet: " + size + " fallback)"
                    : "Smart Stop " + size;
            if (!string.IsNullOrWhiteSpace(s.CustomStopFilterCode))
                return s.CustomStopFilterCode + " " + size;
            return size + (plan.FloorBit ? " (the $ floor)" : "");
        }

        public static string SpreadRule(Context c)
        {
            // The spread it will pay at the ask, and how long it follows the
            // bid otherwise.
            string bound = MmRiskPlan.Cents(c.MaxSpreadDollars)
                + (c.MaxSpreadPercent > 0m
                    ? " or " + c.MaxSpreadPercent.ToString("0.##") + "%" : "");
            return "buys at the ask if the spread is ≤ " + bound
                + ", otherwise follows the bid up to " + Math.Max(1, c.FollowMinutes) + " min";
        }

        public static string Hours(MoneyMachineSettingsClass s)
            => (s.StartTime.HasValue ? s.StartTime.Value.ToString("H:mm", CultureInfo.CurrentCulture) : "the open")
               + "–"
               + (s.EntryCutoffTime.HasValue ? s.EntryCutoffTime.Value.ToString("H:mm", CultureInfo.CurrentCulture) : "no cut-off");

        /// <summary>The sentence with the colour stripped, for the line that
        /// is handed to the Money Advisor: prose in the prompt and HTML is
        /// neither.</summary>
        public static string Plain(IEnumerable<Part> parts)
            => string.Concat(parts?.Select(p => p.Text) ?? Enumerable.Empty<string>());
    }
}
