/*
 * Builds the plain-English tip shown for each line of an MmRiskPlan. Each builder takes the plan
 * and a symbol and returns a Tip: a title plus an "If ..., then ..." body. Prices are formatted
 * with MmRiskPlan.Money, dollar totals with Cash and percents with Pct. Direction words come from
 * IsLong, so for a short the text says "drops", "rises" and "buys back". TrailArm and
 * TrailDistance both end with TrailUpOrDown, which uses TrailFirstExit to say whether the trail's
 * first exit would be a gain or a loss.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Plain-English sentences about safety levels, aimed at a beginner reading the
    /// graph for the first time. No jargon, no numbers without words around them.
    /// </summary>
    public static class MmRiskTips
    {
        /// <summary>
        /// A null, blank or whitespace-only symbol falls back to "the stock", so every sentence
        /// still reads naturally.
        /// </summary>
        static string Stock(string symbol) => string.IsNullOrWhiteSpace(symbol) ? "the stock" : symbol;
        /// <summary>
        /// Up and Down name the trade's favourable and unfavourable direction, not the price's: for
        /// a short, Up says "drops" and Down says "rises".
        /// </summary>
        static string Up(MmRiskPlan p) => p.IsLong ? "climbs" : "drops";
        static string Down(MmRiskPlan p) => p.IsLong ? "falls" : "rises";

        /// <summary>
        /// The approximate dollar loss is added only when the plan has a positive share count; with
        /// zero shares the body ends after the general warning.
        /// </summary>
        public static Tip Stop(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "Safety net",
            Body = "If " + Stock(symbol) + " " + Down(p) + " to " + MmRiskPlan.Money(p.StopPrice) +
                   ", then the robot gets out of the whole trade right away. That way a small loss " +
                   "can't grow into a big one." +
                   (p.Shares > 0m ? " On this trade that's about " + MmRiskPlan.Cash(p.Risk) + "." : "")
        };

        public static Tip MaxLoss(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "Most you can lose",
            Body = "If this trade is ever down " + MmRiskPlan.Cash(p.MaxLossDollars) +
                   ", then the robot gets out - even if the safety net hasn't been hit yet. " +
                   "(A sudden jump overnight can still skip past it.)"
        };

        /// <summary>
        /// The pocket amount appears only when the leg sells a positive number of shares.
        /// SellPercent prints with up to two decimals, so 33.333 reads "33.33%".
        /// </summary>
        public static Tip Take(MmRiskPlan p, MmRiskPlan.Leg leg, string symbol) => new Tip
        {
            Title = "Cash in some winnings",
            Body = "If " + Stock(symbol) + " " + Up(p) + " to " + MmRiskPlan.Money(leg.Price) +
                   ", then the robot " + (p.IsLong ? "sells " : "buys back ") +
                   leg.SellPercent.ToString("0.##") + "% of the shares and lets the rest keep going." +
                   (leg.SharesSold > 0m ? " That puts about " + MmRiskPlan.Cash(leg.Profit) + " in your pocket." : "")
        };

        public static Tip Breakeven(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "No-lose line",
            Body = "If the first winnings get cashed in, then the robot moves the safety net to the " +
                   "price it paid. After that, the rest of the trade can't turn into a loss."
        };

        public static Tip TrailArm(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "Trailing stop wakes up",
            Body = "If " + Stock(symbol) + " " + Up(p) + " to " + MmRiskPlan.Money(p.TrailArmPrice) +
                   ", then a second safety net switches on. It follows the price " + (p.IsLong ? "up" : "down") +
                   " like a shadow and never moves back. " + TrailUpOrDown(p)
        };

        public static Tip TrailDistance(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "How close the shadow follows",
            Body = "If " + Stock(symbol) + " comes back " + MmRiskPlan.Money(p.TrailDistanceDollars) +
                   " from its best price, then the robot gets out. The shadow always stays that far behind. " +
                   TrailUpOrDown(p)
        };

        /// <summary>
        /// This line does not only protect a gain - it can still sit below or above the entry, so it is
        /// the trailing stop that decides whether the trade cashes in profit once it trades. Say so,
        /// because a beginner drawing it will quite reasonably read it as another safety net.
        /// </summary>
        public static string TrailUpOrDown(MmRiskPlan p)
        {
            // A plan without a trail has nothing to explain, so the arm and distance tips get an
            // empty tail.
            if (!p.Trails)
                return "";
            var first = TrailFirstExit(p);
            // This is the signed per-share result of the trail's first exit, where positive means
            // a gain for either a long or a short. For example, a long with entry 10, arm 11 and
            // distance 0.5 gives a first exit of 10.5 and perShare 0.5, so it reads "UP".
            var perShare = (p.IsLong ? 1m : -1m) * (first - p.Entry);
            var starts = "Right after it switches on, it would sell at " + MmRiskPlan.Money(first);
            // The per-trade figure is only added when the plan has shares; otherwise the sentence
            // stays per share.
            var perTrade = p.Shares > 0m ? " (about " + MmRiskPlan.Cash(perShare * p.Shares) + " on this trade)" : "";
            // Values within half a cent of zero either way fall through to the "about even"
            // sentence below.
            if (perShare > 0.005m)
                return starts + " - you'd still be UP " + MmRiskPlan.Money(perShare) + " a share" + perTrade +
                       ". The further it goes first, the more you keep.";
            if (perShare < -0.005m)
                return starts + " - that's DOWN " + MmRiskPlan.Money(-perShare) + " a share" + perTrade +
                       " from where the robot got in. It has to go further before the trail is keeping a gain.";
            return starts + " - about even with where the robot got in. "
                 + "Anything further and the trail is keeping a gain.";
        }

        /// <summary>
        /// Where the trail sells the moment it first wakes up: the arming price, less the trail distance
        /// in the trade's direction.
        /// </summary>
        public static decimal TrailFirstExit(MmRiskPlan p)
        {
            // For a short with arm 20 and distance 0.4, this gives 20 - (-1 × 0.4) = 20.40, which
            // is above the arming price, as a short's trail should be.
            return p.TrailArmPrice - (p.IsLong ? 1m : -1m) * p.TrailDistanceDollars;
        }

        public static Tip TimeDecay(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "Patience timer",
            Body = "If the trade hasn't gone anywhere after " + p.TimeDecayMinutes +
                   " minutes, then the robot gives up on it and frees the money for a better one."
        };

        public static Tip ReEntry(MmRiskPlan p, string symbol) => new Tip
        {
            Title = "Second chance",
            Body = "If " + Stock(symbol) + " keeps going after the robot gets out, and gets " +
                   MmRiskPlan.Pct(p.ReEntryPercent) + " past where it got out, then the robot can jump back in."
        };

        /// <summary>A short closing line that says whether the graph is automatic.</summary>
        public static string Footer(bool? auto, bool draggable)
        {
            // A null auto adds no ownership words, so only the drag sentence is returned.
            var who = auto == true ? "Auto - the robot fitted it for you. "
                    : auto == false ? "Yours - it stays where you put it. "
                    : "";
            // A line that can't be dragged is described as moving with the first winnings line
            // instead.
            return who + (draggable ? "Drag the line to move it, or tap it to type a number."
                                    : "It follows the first winnings line.");
        }

        /// <summary>
        /// Title and Body are plain public fields set by the builders above; nothing here checks
        /// them for null or empty text.
        /// </summary>
        public sealed class Tip
        {
            public string Title;
            public string Body;
        }
    }
}
