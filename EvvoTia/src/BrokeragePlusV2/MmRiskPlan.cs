using System;
using System.Collections.Generic;
using System.Globalization;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What the Money Machine will actually do, in dollars, for one settings set.
    /// Pure arithmetic with no UI and no settings wrappers: the drawing, the
    /// sample trade, and anything else that needs the same answer all ask this
    /// one class, so the card can't disagree with itself.
    /// </summary>
    public sealed class MmRiskPlan
    {
        public decimal Entry;
        public bool IsLong;
        public decimal Shares;
        public decimal SharesBeforeMaxLoss;
        public bool HasStop;
        public decimal StopDistance;
        public decimal StopPercent;
        public decimal StopPrice;
        public decimal Risk;

        public bool UsesSmartStop;
        public bool SmartStopMissing;   // picked, value not published yet
        public bool FloorBit;
        public bool Capped;

        public decimal MaxLossDollars;
        public decimal MaxLossPrice;    // where the max-loss cut lands, per share
        public bool Trails;
        public bool TrailFromStop;
        public decimal TrailArmValue;      // fixed %  ·  x the stop
        public decimal TrailDistanceValue;
        public decimal TrailArmPrice;      // where the sentence's "arms at $x" lands
        public decimal TrailDistanceDollars;

        public int TimeDecayMinutes;
        public decimal ReEntryPercent;
        /// <summary>Where the abandoned exit sits, so re-entry has a number
        /// to sit above. First take leg when there is one.</summary>
        public decimal ReEntryPrice;

        /// <summary>The computer takes at most three gain levels, in order.
        /// Exit leg one is where the sentence's "sell x at $y" lands; the
        /// share cap is split the same way the engine splits it.</summary>
        public readonly List<Leg> Legs = new List<Leg>();
        public decimal ExitPrice;

        public decimal Bid;
        public decimal Ask;
        public decimal MaxSpread;

        public sealed class Leg
        {
            public int Number;
            public decimal GainPercent;
            /// <summary>After the stock floor.</summary>
            public decimal EffectivePercent;
            public decimal Price;
            public decimal SellPercent;
            public decimal SharesSold;
            public decimal Profit;
            public bool FloorBit;
        }

        private int Sign => IsLong ? 1 : -1;

        /// <param name="smartStopDollars">The published $ value when the
        /// stop type is a Smart Stop and its indicator has a value now;
        /// null means the $ floor.</param>
        public static MmRiskPlan For(MoneyMachineSettingsClass s, decimal price, bool isLong,
            decimal? smartStopDollars, decimal capPercent,
            decimal spread = 0m, decimal maxSpreadDollars = 0m, decimal maxSpreadPercent = 0m)
        {
            var plan = new MmRiskPlan { Entry = price, IsLong = isLong };
            // A null settings set or a non-positive price returns a plan with only Entry and
            // IsLong filled in, so every amount reads zero, HasStop is false and there are no
            // legs.
            if (s == null || price <= 0m) return plan;

            bool wantsSmart = MmRiskAuto.IsSmartStop(s.CustomStopFilterCode);
            bool namedStop = !string.IsNullOrWhiteSpace(s.CustomStopFilterCode);
            // The published value counts only when a stop code is named, that code is a Smart
            // Stop, and the value is above zero; in every other case the $ floor rules.
            decimal? usedSmart = (namedStop && wantsSmart && smartStopDollars.HasValue
                                  && smartStopDollars.Value > 0m)
                ? smartStopDollars : null;

            plan.UsesSmartStop = usedSmart.HasValue;
            // A Smart Stop that was picked but has no usable value yet still falls back to the
            // floor, and this flag lets the sentence say so.
            plan.SmartStopMissing = wantsSmart && !usedSmart.HasValue;

            plan.StopDistance = MoneyMachineLossLimits.StopDistance(
                price, s.ForcedPriceDropBufferPercent, s.ForcedPriceDropMinimumDollars,
                usedSmart, capPercent);
            plan.HasStop = plan.StopDistance > 0m;
            if (plan.HasStop)
            {
                plan.StopPercent = plan.StopDistance / price * 100m;
                // Sign puts the stop below the entry on a long and above it on a short: entry 48
                // with a 0.96 distance gives 47.04 long and 48.96 short.
                plan.StopPrice = price - plan.Sign * plan.StopDistance;
                if (usedSmart.HasValue)
                {
                    plan.Capped = MoneyMachineStops.WasCapped(
                        usedSmart.Value / price * 100m, capPercent);
                }
                else
                {
                    // Not a Smart Stop: the $ floor is the only rule that
                    // widens the stop, and only when it wins the max.
                    plan.FloorBit = (price * s.ForcedPriceDropBufferPercent / 100m)
                                    < plan.StopDistance;
                }
            }

            // Shares mode takes the size as a count; otherwise it is dollars
            // over the price.
            decimal wanted = GuiEnvironment.MMPositionSizing.Shares == s.PositionSizingMode
                ? (decimal)s.PositionSize
                : Math.Floor((decimal)s.PositionSize / price);
            // Negative sizes are clamped to zero here, so SharesBeforeMaxLoss is never below zero.
            plan.SharesBeforeMaxLoss = Math.Max(0m, wanted);
            plan.Shares = MoneyMachineLossLimits.SharesWithinMaxLoss(
                plan.SharesBeforeMaxLoss, plan.StopDistance, s.MaxLossPerTradeDollars);
            // Risk is the loss if the stop hits at the size after the max-loss cut, not at the
            // size that was asked for.
            plan.Risk = plan.Shares * plan.StopDistance;
            plan.MaxLossDollars = s.MaxLossPerTradeDollars;
            if (plan.MaxLossDollars > 0m && plan.Shares > 0m)
                plan.MaxLossPrice = price - plan.Sign
                    * (plan.MaxLossDollars / plan.Shares);

            decimal[] gains = MmRiskAuto.Gains(s);
            decimal[] sells = MmRiskAuto.Sells(s);
            decimal[] floors = MmRiskAuto.Floors(s);
            // Only the three take levels are read; a level that is not configured is skipped, so a
            // leg's Number can jump, for example 1 then 3.
            for (int i = 0; i < 3; i++)
            {
                if (!MoneyMachineTakeLevels.IsConfigured(gains[i], sells[i])) continue;

                decimal distance = price * gains[i] / 100m;
                // A stock floor is used only when it is below the price; a floor at or above the
                // price is ignored for this leg.
                decimal atFloor = floors[i] < price ? floors[i] : 0m;
                // The leg's distance is whichever is larger, the percent gain or the stock floor.
                // At $4.20 with a 2% gain (0.084) and a 0.10 floor, the leg sits at +0.10, about
                // 2.38%.
                decimal effective = Math.Max(distance, atFloor);
                decimal sold = MoneyMachineTakeLevels.PlannedShares(plan.Shares, sells[i]);
                plan.Legs.Add(new Leg
                {
                    Number = i + 1,
                    GainPercent = gains[i],
                    EffectivePercent = effective / price * 100m,
                    Price = price + plan.Sign * effective,
                    SellPercent = sells[i],
                    SharesSold = sold,
                    Profit = sold * effective,
                    FloorBit = effective > distance
                });
            }

            plan.Trails = s.UseTrailingStop;
            plan.TrailFromStop = s.TrailingStopFromStop;
            if (plan.Trails)
            {
                if (plan.TrailFromStop)
                {
                    // Arming distance is a multiple of the stop, so a stop
                    // the floor pushed out arms the trail later.
                    plan.TrailArmValue = s.TrailingStopActivationMultiple;
                    plan.TrailDistanceValue = s.TrailingStopTrailMultiple;
                    // Here the arm value is a multiple of the stop distance: 1.5 times a 0.96 stop
                    // arms the trail 1.44 past the entry.
                    plan.TrailArmPrice = price + plan.Sign * plan.TrailArmValue * plan.StopDistance;
                    plan.TrailDistanceDollars = plan.TrailDistanceValue * plan.StopDistance;
                }
                else
                {
                    // Percent settings: the distance follows the arm price.
                    plan.TrailArmValue = s.TrailingStopPriceIncreaseActivationPercent;
                    plan.TrailDistanceValue = s.TrailingStopInitialPercent;
                    plan.TrailArmPrice = price * (1m + plan.Sign * plan.TrailArmValue / 100m);
                    // The trail distance is a percent of the arm price, not of the entry: arming
                    // at 49.44 with 1% trails by 0.4944.
                    plan.TrailDistanceDollars = plan.TrailArmPrice
                                                * plan.TrailDistanceValue / 100m;
                }

                // No room between the arm and the entry, or no distance to
                // trail by: there is no trail to describe.
                if (plan.TrailArmPrice == price || plan.TrailDistanceDollars <= 0m)
                    plan.Trails = false;
            }

            // 0 is off the way the worker reads it; never show a negative.
            plan.TimeDecayMinutes = Math.Max(0, s.TimeDecayExitAfterMinutes);
            plan.ReEntryPercent = Math.Max(0m, s.ReEntryAboveExitPricePercent);
            // The exit a give-up happens at: the first take, then the trail
            // arm, then the entry itself.
            plan.ExitPrice = plan.Legs.Count > 0 ? plan.Legs[0].Price
                : plan.Trails ? plan.TrailArmPrice
                : price;
            // Re-entry sits past the exit in the trade's direction: above the exit on a long,
            // below it on a short.
            plan.ReEntryPrice = plan.ExitPrice * (1m + plan.Sign * plan.ReEntryPercent / 100m);

            // Bid and Ask stay zero when there is no spread, which makes SpreadLabel come out
            // empty.
            if (spread > 0m)
            {
                plan.Bid = price - spread / 2m;
                plan.Ask = price + spread / 2m;
            }
            plan.MaxSpread = SmartEntryPricing.MaxSpread(
                price, maxSpreadDollars, maxSpreadPercent);
            return plan;
        }

        /// <summary>
        /// "(max loss)" appears only when the max-loss cap cut the share count.
        /// </summary>
        public string EntryLabel => "entry " + Money(Entry) + " · " + Shares.ToString("#,0")
                                    + " sh" + (Shares < SharesBeforeMaxLoss ? " (max loss)" : "");

        public string StopLabel
        {
            get
            {
                if (!HasStop) return "no stop";
                string p = IsLong ? "-" : "+";
                // The risk carries a minus sign written in front of it, because Cash always prints
                // the absolute value.
                return "stop " + Money(StopPrice) + " · " + p + Pct(StopPercent)
                       + " · -" + Cash(Risk) + (FloorBit ? " · min" : "")
                       + (Capped ? " · capped" : "");
            }
        }

        public string MaxLossLabel => "max loss " + Cash(MaxLossDollars);

        public static string LegLabel(Leg leg, bool isLong)
            => "sell " + leg.SellPercent.ToString("0.##") + "% · " + Money(leg.Price)
               + " · " + (isLong ? "+" : "-") + Pct(leg.EffectivePercent)
               + " · +" + Cash(leg.Profit) + (leg.FloorBit ? " · min" : "");

        public string TrailArmLabel
            => "trail arms at " + Money(TrailArmPrice) + " · "
               + (TrailFromStop ? TrailArmValue.ToString("0.##") + "x the stop"
                                : Pct(TrailArmValue));

        public string TrailDistanceLabel
            => "trails " + (TrailFromStop ? TrailDistanceValue.ToString("0.##") + "x the stop"
                                          : Pct(TrailDistanceValue))
               + " · " + Money(TrailDistanceDollars);

        public string TimeDecayLabel => "give up if flat · " + TimeDecayMinutes + " min";
        public string ReEntryLabel => "re-entry " + Pct(ReEntryPercent) + " past exit";

        public const string BreakevenLabel = "stop moves to entry here";

        public string SpreadLabel
            => Ask > Bid
               ? "spread " + Cents(Ask - Bid)
                 + (Ask - Bid <= MaxSpread ? " ≤ " + Cents(MaxSpread) + " · buys at the ask"
                                            : " > " + Cents(MaxSpread) + " · joins the bid")
               : "";

        /// <summary>
        /// This is true only when a positive max, a real stop, and a cut in shares all hold
        /// together.
        /// </summary>
        public bool MaxLossBinds => MaxLossDollars > 0m && HasStop
                                    && Shares < SharesBeforeMaxLoss;

        /// <summary>The lighter line under a size field or stop summary, so
        /// the number typed in and the cap those same shares buy can be read
        /// together at the moment choosing a stop changes one and not the
        /// other. Three states, because nobody should have to infer which
        /// one they are in: no cap, a cap that leaves the size alone, and a
        /// cap that cut it down. Zero shares reads as its own line rather
        /// than "0 sh", so a too-tight cap can't pass for a valid setting.</summary>
        public string RiskSubline()
        {
            // Zero shares gets its own wording: a cap too tight to buy even one share reads
            // differently from a size that was never set.
            if (Shares <= 0m)
                return SharesBeforeMaxLoss > 0m && MaxLossDollars > 0m
                    ? "your " + Cash(MaxLossDollars) + " max allows no shares"
                    : "set a size";

            string shares = Shares.ToString("#,0", CultureInfo.CurrentCulture) + " sh";
            if (MaxLossDollars <= 0m) return shares + " · if the stop hits";
            if (MaxLossBinds)
                return shares + " · cut from "
                       + SharesBeforeMaxLoss.ToString("#,0", CultureInfo.CurrentCulture)
                       + " to fit your " + Cash(MaxLossDollars) + " max";
            return shares + " · under your " + Cash(MaxLossDollars) + " max";
        }

        public string MaxLossSaid()
        {
            if (MaxLossDollars <= 0m)
                return "No max per trade. Each trade risks " + Cash(Risk) + " if the stop hits.";
            // With no stop, or with no size asked for, there is no per-trade risk to quote, so
            // only the max is stated.
            if (!HasStop || (Shares <= 0m && SharesBeforeMaxLoss <= 0m))
                return "Never more than " + Cash(MaxLossDollars) + " a trade.";
            if (Shares <= 0m)
                return "Never more than " + Cash(MaxLossDollars) + " a trade - at this stop that's"
                       + " less than one share, so I wouldn't buy.";
            if (MaxLossBinds)
                return "Never more than " + Cash(MaxLossDollars) + " a trade: I'll buy "
                       + Shares.ToString("#,0", CultureInfo.CurrentCulture) + " shares instead of "
                       + SharesBeforeMaxLoss.ToString("#,0", CultureInfo.CurrentCulture)
                       + ", so a stop-out costs " + Cash(Risk) + ".";
            return "Never more than " + Cash(MaxLossDollars) + " a trade. This one risks "
                   + Cash(Risk) + " at the stop, so the max isn't reached - it cuts in only when"
                   + " a trade would risk more.";
        }

        public string SizeSaid(string sizeWords)
        {
            if (Shares <= 0m) return sizeWords + ": that's less than one share of this stock.";
            return sizeWords + ": " + Shares.ToString("#,0", CultureInfo.CurrentCulture) + " shares"
                   + (HasStop ? ", " + Cash(Risk) + " at risk if the stop hits" : "")
                   + (MaxLossBinds ? " (cut to fit your " + Cash(MaxLossDollars) + " max)" : "")
                   + ".";
        }

        // ------------------------------------------------------------ units

        public static string Money(decimal value)
            => "$" + value.ToString(value >= 1000m ? "#,0.00" : "0.00",
                                    CultureInfo.CurrentCulture);

        /// <summary>
        /// Cash drops the sign and the cents from $10 upward: -12.4 prints as "$12" and 9.5 prints
        /// as "$9.50".
        /// </summary>
        public static string Cash(decimal value)
            => "$" + Math.Abs(value).ToString(Math.Abs(value) >= 10m ? "#,0" : "0.00",
                                              CultureInfo.CurrentCulture);

        public static string Pct(decimal value)
            => value.ToString(value >= 10m ? "0.#" : "0.##", CultureInfo.CurrentCulture) + "%";

        /// <summary>Spread and rules quote cents: "2.9¢", "$1.25".</summary>
        public static string Cents(decimal dollars)
            => dollars < 1m
                ? (Math.Round(dollars * 100m, 1)).ToString("0.#", CultureInfo.CurrentCulture) + "¢"
                : Money(dollars);
    }
}
