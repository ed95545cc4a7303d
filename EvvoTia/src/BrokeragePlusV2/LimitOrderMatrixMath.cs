using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The geometry and wording behind the Limit Order Matrix, kept free of WinForms so it
    /// can be read, checked and adjusted apart from the drawing: how far an order's limit
    /// stands from the price (up and down), how long it has waited (across), and how large
    /// it is drawn.
    /// </summary>
    public static class LimitOrderMatrixMath
    {
        /// <summary>Smallest and largest radius a order may be drawn at, in pixels.</summary>
        public const double MinRadius = 12.0, MaxRadius = 30.0;

        /// <summary>Dollars a order may be worth its full radius at, at the outermost.</summary>
        public const double FullDollars = 100000.0;

        /// <summary>How far through the quote a Fill Now goes, in percent.</summary>
        public const double FillNowThroughPercent = 0.5;

        // The wrong-way extent, as a percent of the price - scales to how far the worst order is.
        public static readonly double[] PercentSteps = { 0.5, 1, 2, 3, 5, 10, 20, 50 };

        // The time spans the figure's axis steps through as the oldest order ages.
        public static readonly TimeSpan[] TimeWindows =
        {
            TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30), TimeSpan.FromHours(1),
            TimeSpan.FromHours(2), TimeSpan.FromHours(4), TimeSpan.FromHours(8),
            TimeSpan.FromDays(1), TimeSpan.FromDays(3), TimeSpan.FromDays(7)
        };

        /// <summary>
        /// Stored values are fixed; HeldByTimo is numbered last, though the badge and name switches
        /// test it first.
        /// </summary>
        public enum OrderOrigin
        {
            Manual = 0,
            MoneyMachine = 1,
            Strategy = 2,
            Unknown = 3,
            HeldByTimo = 4,
        }

        /// <summary>The figure's percent scale for this set of orders: the next step up that fits the largest.</summary>
        public static double PercentScale(double current, double largest)
        {
            // A negative distance counts as far as a positive one, since the axis spans both ways
            // from the middle.
            largest = Math.Abs(largest);
            double pick = PercentSteps[PercentSteps.Length - 1];
            foreach (double step in PercentSteps)
            {
                if (largest <= step) { pick = step; break; }
            }
            // Widening is immediate: if the fitting step is at or above the current scale, it is
            // taken at once.
            if (pick >= current) return pick;

            // Widening only when needed; shrinking again once the need is gone, with
            // room under the step below so it does not flap on a step's edge.
            foreach (double step in PercentSteps)
            {
                // Shrinking needs the largest to sit under 80% of a smaller step; with current 5
                // and largest 1.7, step 2 allows up to 1.6, so it stays at 3 via the Min.
                if (largest <= step * 0.8) return Math.Min(step, current);
            }
            return current;
        }

        /// <summary>
        /// Vertical position: percent over scale, clamped to ±1, so an order beyond the scale pins
        /// to the top or bottom edge; a zero or negative scale puts everything on the middle line.
        /// </summary>
        public static double Y(double percent, double scale, double midY, double halfHeight)
        {
            if (scale <= 0) return midY;
            double clamped = Math.Max(-1.0, Math.Min(1.0, percent / scale));
            return midY - clamped * halfHeight;
        }

        /// <summary>
        /// Smallest window that holds the oldest age; anything older than seven days still gets the
        /// seven-day window, and orders past it pin to the left edge in TimeX.
        /// </summary>
        public static TimeSpan TimeWindow(TimeSpan oldestAge)
        {
            foreach (TimeSpan candidate in TimeWindows)
                if (oldestAge <= candidate) return candidate;
            return TimeWindows[TimeWindows.Length - 1];
        }

        /// <summary>Where across the figure a order stands: just placed at the right edge, a full window old at the left.</summary>
        public static double TimeX(DateTime placed, DateTime now, TimeSpan window, double left, double right)
        {
            // A placement time in the future, such as from clock skew, counts as age zero and sits
            // at the right edge.
            double age = Math.Max(0, (now - placed).TotalSeconds);
            double frac = window.TotalSeconds > 0 ? Math.Min(1, age / window.TotalSeconds) : 0;
            return right - frac * (right - left);
        }

        /// <summary>How far apart the clock's ticks and its labels stand.</summary>
        public static TimeSpan TickStep(TimeSpan window)
        {
            if (window <= TimeSpan.FromMinutes(15)) return TimeSpan.FromMinutes(5);
            if (window <= TimeSpan.FromMinutes(30)) return TimeSpan.FromMinutes(10);
            if (window <= TimeSpan.FromHours(1)) return TimeSpan.FromMinutes(15);
            if (window <= TimeSpan.FromHours(2)) return TimeSpan.FromMinutes(30);
            if (window <= TimeSpan.FromHours(4)) return TimeSpan.FromHours(1);
            if (window <= TimeSpan.FromHours(8)) return TimeSpan.FromHours(2);
            if (window <= TimeSpan.FromDays(1)) return TimeSpan.FromHours(6);
            return TimeSpan.FromDays(1);
        }

        /// <summary>
        /// Axis label for a span, rounded to whole minutes: 90 gives "1h30m", 120 gives "2h", 2880
        /// gives "2d"; a single day stays "24h" because days start at 2880.
        /// </summary>
        public static string ShortSpan(TimeSpan span)
        {
            int m = (int)Math.Round(span.TotalMinutes);
            if (m < 60) return m + "m";
            // Days show only from two days up and only on whole days, so 1440 minutes reads "24h"
            // and 4320 reads "3d".
            if (m >= 2880 && m % 1440 == 0) return (m / 1440) + "d";
            if (m % 60 == 0) return (m / 60) + "h";
            return (m / 60) + "h" + (m % 60) + "m";
        }

        public static string AgeText(TimeSpan age)
        {
            // Minutes and hours are truncated, not rounded: 59.9 minutes reads "59 min ago".
            if (age < TimeSpan.FromMinutes(1)) return "just now";
            if (age < TimeSpan.FromHours(1)) return ((int)age.TotalMinutes) + " min ago";
            if (age < TimeSpan.FromDays(1))
            {
                int h = (int)age.TotalHours, m = age.Minutes;
                return h + " h" + (m > 0 ? " " + m + " min" : "") + " ago";
            }
            int d = (int)age.TotalDays;
            return d + (1 == d ? " day ago" : " days ago");
        }

        public static string PriceText(decimal price)
        {
            // Prices under 1.00 get four decimals to match the sub-penny tick.
            return price.ToString(price < 1 ? "N4" : "N2", CultureInfo.InvariantCulture);
        }

        public static string DollarsText(decimal dollars)
        {
            return "$" + Math.Round(dollars).ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Which occurrence of a symbol in a hover line the figure names - matched
        /// whole, so AA is not found inside AAPL - or -1 when none is.
        /// </summary>
        public static int SymbolAt(string head, string symbol)
        {
            // Returns the index of the first whole-word match, where space or the line's ends
            // bound the symbol; the search moves one character on, so overlapping hits are still
            // tried.
            if (string.IsNullOrEmpty(head) || string.IsNullOrWhiteSpace(symbol)) return -1;
            for (int i = head.IndexOf(symbol, StringComparison.Ordinal); i >= 0;
                i = head.IndexOf(symbol, i + 1, StringComparison.Ordinal))
            {
                int end = i + symbol.Length;
                if (i == 0 || ' ' == head[i - 1])
                    if (end == head.Length || ' ' == head[end]) return i;
            }
            return -1;
        }

        public static string TooltipHead(bool isBuy, decimal shares, string symbol,
            decimal limit)
        {
            return (isBuy ? "Buy " : "Sell ") + shares.ToString("N0", CultureInfo.InvariantCulture)
                + " " + symbol + " at " + PriceText(limit);
        }

        public static string TooltipBody(bool isBuy, decimal shares, decimal limit,
            decimal? last, DateTime placed, DateTime now, bool placedKnown = true)
        {
            // A null last price, or a non-positive limit or last, gives no distance and reads as
            // "no live price yet".
            double? distance = last.HasValue ? DistancePercent(isBuy, limit, last.Value) : null;
            string away;
            if (!distance.HasValue) away = "no live price yet";
            else if (Math.Abs(distance.Value) < 0.05) away = "price is at the limit";
            else
            {
                string amount = Math.Abs(distance.Value).ToString("0.0", CultureInfo.InvariantCulture) + "%";
                // For a buy a positive distance means the price is above the limit; for a sell the
                // sense flips, so "above" or "below" stays true of the real price.
                bool further = distance.Value > 0 == isBuy;
                away = "price is " + amount + (further ? " above" : " below")
                    + (distance.Value > 0 ? ", waiting" : " - it went through the limit, check it");
            }
            // placedKnown false covers orders whose placement time predates this connection;
            // placed is then ignored.
            string placement = placedKnown ? "placed " + AgeText(now - placed) : "placed before this connection";
            return away + " · " + placement + " · " + DollarsText(shares * limit);
        }

        public static string Tooltip(bool isBuy, decimal shares, string symbol, decimal limit,
            decimal? last, DateTime placed, DateTime now)
        {
            return TooltipHead(isBuy, shares, symbol, limit) + " - "
                + TooltipBody(isBuy, shares, limit, last, placed, now);
        }

        public static decimal Tick(decimal price)
        {
            // The tick switches at exactly 1.00, the same cut RoundToTick and PriceText use.
            return price < 1 ? 0.0001m : 0.01m;
        }

        /// <summary>
        /// Snap a price onto the tick: four decimals under 1.00, where the sub-penny tick
        /// applies, two decimals from 1.00 up.
        /// </summary>
        public static decimal RoundToTick(decimal price)
        {
            return price < 1 ? Math.Round(price, 4, MidpointRounding.AwayFromZero)
                : Math.Round(price, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>The nudge step, in dollars: about 0.3% of the price on the tick grid,
        /// never less than one tick.</summary>
        public static decimal NudgeStep(decimal price)
        {
            // A non-positive price still yields a one-cent step rather than zero.
            if (price <= 0) return 0.01m;
            decimal tick = Tick(price);
            // 0.3% snapped to the tick: at 50.00 that is 0.15; at 0.50 it is 0.0015; at 2.00 it
            // gives 0.006, which rounds to 0.01.
            decimal stepped = Math.Round(price * 0.003m / tick, MidpointRounding.AwayFromZero) * tick;
            return Math.Max(tick, stepped);
        }

        /// <summary>
        /// A limit one step toward (<paramref name="closer"/>) or away from the last price,
        /// or null where the move cannot be made (no last price, already at the price, or
        /// pinned to the price in the wrong direction). Moving closer never passes the price.
        /// </summary>
        public static decimal? Nudge(bool isBuy, decimal limit, decimal? last, bool closer)
        {
            // Orders with no positive limit cannot be nudged.
            if (limit <= 0) return null;
            decimal step = NudgeStep(limit);
            // where is +1 when the last price is above the limit, -1 when below, 0 when it is
            // missing, non-positive or equal.
            int where = !last.HasValue || last.Value <= 0 ? 0
                : last.Value > limit ? 1 : last.Value < limit ? -1 : 0; // above, below, inside
            int dir;
            if (closer)
            {
                if (where == 0) return null;
                decimal stepped = limit + where * step;
                // The step toward the price is capped at the last price, so moving closer never
                // crosses it.
                stepped = where > 0 ? Math.Min(stepped, last.Value) : Math.Max(stepped, last.Value);
                return RoundToTick(stepped);
            }
            // Further moves away from the last price; with no usable price it moves a buy down and
            // a sell up.
            dir = where != 0 ? -where : (isBuy ? -1 : 1);
            decimal next = RoundToTick(limit + dir * step);
            // A move that would reach zero or below yields null.
            return next > 0 ? next : (decimal?)null;
        }

        /// <summary>
        /// The marketable limit a Fill Now sends: a buy goes the given percent over the ask,
        /// a sell the same under the bid (the last price where there is no quote), rounded
        /// outward onto the tick.
        /// </summary>
        public static decimal? MarketableLimit(bool isBuy, decimal? bid, decimal? ask,
            decimal? last, double throughPercent = FillNowThroughPercent)
        {
            decimal? reference = isBuy ? ask : bid;
            // The bid or ask is used only when positive; otherwise the last price; with neither,
            // no limit is sent.
            decimal anchor = reference.HasValue && reference.Value > 0 ? reference.Value : last ?? 0;
            if (anchor <= 0) return null;
            decimal factor = 1 + (isBuy ? 1 : -1) * (decimal)throughPercent / 100m;
            decimal through = anchor * factor;
            decimal tick = Tick(through);
            // Rounds away from the anchor, up for a buy and down for a sell, so the order stays at
            // least the given percent through; ask 20.00 at 0.5% gives 20.10.
            decimal outward = (isBuy ? Math.Ceiling(through / tick) : Math.Floor(through / tick)) * tick;
            return outward > 0 ? outward : (decimal?)null;
        }

        /// <summary>
        /// The limit a hold on the Matrix sends, or null where it names none: Fill Now a
        /// marketable limit, Closer one step toward the price, Further one step away.
        /// </summary>
        public static decimal? HoldTarget(OrdersHeaderText.MatrixAction action, bool isBuy,
            decimal limit, decimal? bid, decimal? ask, decimal? last)
        {
            // Cancel sends no price, so there is no target.
            if (action == OrdersHeaderText.MatrixAction.Cancel) return null;
            decimal? target = action == OrdersHeaderText.MatrixAction.FillNow
                ? MarketableLimit(isBuy, bid, ask, last)
                : Nudge(isBuy, limit, last, action == OrdersHeaderText.MatrixAction.Closer);
            // A target equal to the current limit is no change and yields null.
            if (!target.HasValue || target.Value == limit) return null;
            if (action == OrdersHeaderText.MatrixAction.FillNow)
                // A Fill Now never moves a buy down or a sell up.
                if (isBuy ? target.Value < limit : target.Value > limit) return null;
            return target;
        }

        public static double? DistancePercent(bool isBuy, decimal limit, decimal last)
        {
            if (limit <= 0 || last <= 0) return null;
            // Signed percent of the last price from the limit, relative to the limit; limit 100,
            // last 102 gives +2 for a buy and -2 for a sell.
            double raw = (double)((last - limit) / limit) * 100.0;
            return isBuy ? raw : -raw; // a buy's wrong way is below the price, a sell's is above it
        }

        /// <summary>Circle size from the dollars at stake, square-rooted so the area follows the dollars.</summary>
        public static double Radius(decimal dollars)
        {
            if (dollars <= 0) return MinRadius;
            // The radius follows the square root of the dollars, so area tracks value: 25,000
            // gives 15, 100,000 or more caps at 30, and small orders hold at 12.
            double raw = MaxRadius * Math.Sqrt((double)dollars / FullDollars);
            return Math.Max(MinRadius, Math.Min(MaxRadius, raw));
        }

        /// <summary>How far the price stands from the limit, in dollars and percent, and what that means for the order.</summary>
        public static string AwayText(bool isBuy, decimal limit, decimal? last)
        {
            double? distance = last.HasValue ? DistancePercent(isBuy, limit, last.Value) : null;
            if (!distance.HasValue) return "No live price yet";
            decimal gap = Math.Abs(last.Value - limit);
            // Gaps under a dollar show two to four decimals so sub-penny gaps stay visible.
            string dollars = "$" + gap.ToString(gap < 1 ? "0.00##" : "N2", CultureInfo.InvariantCulture);
            string percent = Math.Abs(distance.Value).ToString("0.0", CultureInfo.InvariantCulture) + "%";
            // Within 0.05% counts as at the limit, the same band TooltipBody uses.
            if (Math.Abs(distance.Value) < 0.05) return "The price is at the limit - it may fill any moment";
            if (distance.Value <= 0)
                return "The price went through it by " + dollars + " (" + percent + ") - check it";
            return dollars + " away (" + percent + ") - waiting for the price to come "
                + (isBuy ? "down" : "up") + " to it";
        }

        public static string SpanText(TimeSpan span)
        {
            if (span < TimeSpan.FromMinutes(1)) return "under a minute";
            if (span < TimeSpan.FromHours(1)) return ((int)span.TotalMinutes) + " min";
            if (span < TimeSpan.FromDays(1))
                return ((int)span.TotalHours) + " h" + (span.Minutes > 0 ? " " + span.Minutes + " min" : "");
            int d = (int)span.TotalDays;
            return d + (1 == d ? " day" : " days");
        }

        public static string LifeText(string timeInForce, bool outsideRth, DateTime? goodUntil,
            DateTime now, DateTime? marketNow = null)
        {
            // A null or blank time in force is read as a day order.
            string code = (timeInForce ?? "").Trim().ToUpperInvariant();
            if (code == "GTC") return "Good till canceled - it stays open until you cancel it";
            // GTD without a date falls through to the bare "Time in force: GTD" text.
            if (code == "GTD" && goodUntil.HasValue)
            {
                if (goodUntil.Value <= now) return "Its good-till date has passed";
                string when = goodUntil.Value.ToString(goodUntil.Value.Date == now.Date
                    ? "h:mm tt" : "MMM d h:mm tt", CultureInfo.InvariantCulture);
                return "Open until " + when + " - " + SpanText(goodUntil.Value - now) + " left";
            }
            if (code == "DAY" || code == "")
            {
                DateTime etNow = marketNow ?? now;
                // The session ends at 16:00, or 20:00 with outside-RTH, on the market clock; the
                // closing time shown is moved back onto the local clock by adding the remaining
                // span to now.
                DateTime sessionEnd = etNow.Date.AddHours(outsideRth ? 20 : 16);
                if (sessionEnd <= etNow) return "A day order - today's " + (outsideRth ? "after-hours session" : "session") + " is over";
                return "Open until " + (now + (sessionEnd - etNow)).ToString("h:mm tt", CultureInfo.InvariantCulture)
                    + " today - " + SpanText(sessionEnd - etNow) + " left";
            }
            if (code == "IOC" || code == "FOK") return "Fills at once or not at all";
            return "Time in force: " + code;
        }

        /// <summary>
        /// Where an order came from: a Money Machine mark wins, then a strategy mark, then -
        /// when the broker said nothing at all - Unknown; otherwise it was placed by hand.
        /// </summary>
        public static OrderOrigin OriginOf(bool moneyMachineMarked, bool strategyMarked, bool brokerSaidNothing)
        {
            if (moneyMachineMarked) return OrderOrigin.MoneyMachine;
            if (strategyMarked) return OrderOrigin.Strategy;
            return brokerSaidNothing ? OrderOrigin.Unknown : OrderOrigin.Manual;
        }

        /// <summary>Whether a broker origin code is one of the Money Machine's own marks.</summary>
        public static bool BrokerMarksMoneyMachine(string brokerCode)
        {
            // Ordinal, case-sensitive match against the three codes; null matches none.
            return "PAP" == brokerCode || "TSS" == brokerCode || "TSL" == brokerCode;
        }

        /// <summary>The one-letter badge drawn for each origin, empty for an order placed by hand.</summary>
        public static string OriginBadge(OrderOrigin origin)
        {
            switch (origin)
            {
                case OrderOrigin.HeldByTimo: return "T";
                case OrderOrigin.MoneyMachine: return "M";
                case OrderOrigin.Strategy: return "S";
                case OrderOrigin.Unknown: return "?";
            }
            return "";
        }

        public static string OriginName(OrderOrigin origin)
        {
            switch (origin)
            {
                case OrderOrigin.HeldByTimo: return "Held by TIGmo";
                case OrderOrigin.MoneyMachine: return "Money Machine";
                case OrderOrigin.Strategy: return "Strategies";
                case OrderOrigin.Unknown: return "Unknown origin";
            }
            return "By hand";
        }

        /// <summary>
        /// Where a order came from, in words: the origin's name, with the strategy's own
        /// name where one is known, or the position's strategy for an order of unknown origin.
        /// </summary>
        public static string OriginText(OrderOrigin origin, string strategyName, string positionStrategy)
        {
            // A blank strategy name counts as none, so Strategy falls back to "alert strategy".
            string named = string.IsNullOrWhiteSpace(strategyName) ? null : strategyName.Trim();
            switch (origin)
            {
                case OrderOrigin.MoneyMachine:
                    return "Money Machine" + (named != null ? "  ·  " + named : "");
                case OrderOrigin.Strategy:
                    return "Strategy: " + (named ?? "alert strategy");
                case OrderOrigin.Unknown:
                    return string.IsNullOrWhiteSpace(positionStrategy)
                        ? "Origin unknown - the broker did not say"
                        : "Origin unknown - its position's strategy is " + positionStrategy.Trim();
                default:
                    return "Placed by hand";
            }
        }

        public static string StrategyText(string own, string positionStrategy)
        {
            if (!string.IsNullOrWhiteSpace(own)) return "From strategy: " + own.Trim();
            if (!string.IsNullOrWhiteSpace(positionStrategy)) return "Position's strategy: " + positionStrategy.Trim();
            return "Placed by hand - no strategy";
        }

        /// <summary>
        /// The other side of an order, where there is one: the same symbol and account
        /// working the opposite way, picked as the one placed nearest in time.
        /// -1 where the order is alone on its side.
        /// </summary>
        public static int PartnerIndex<T>(IList<T> orders, int index, Func<T, string> symbol,
            Func<T, object> account, Func<T, bool> isBuy, Func<T, bool> working, Func<T, DateTime> placed)
        {
            // A bad index, a null list or an order that is not working has no partner.
            if (orders == null || index < 0 || index >= orders.Count) return -1;
            T mine = orders[index];
            if (!working(mine)) return -1;
            int best = -1;
            TimeSpan bestApart = TimeSpan.MaxValue;
            for (int other = 0; other < orders.Count; other++)
            {
                if (other == index) continue;
                T candidate = orders[other];
                // The partner must be working, on the opposite side and on the same symbol
                // ignoring case; accounts compare with object.Equals.
                if (!working(candidate) || isBuy(candidate) == isBuy(mine)) continue;
                if (!string.Equals(symbol(candidate), symbol(mine), StringComparison.OrdinalIgnoreCase)) continue;
                if (!object.Equals(account(candidate), account(mine))) continue;
                TimeSpan apart = (placed(candidate) - placed(mine)).Duration();
                // Strict less-than keeps the earliest-listed of equally near candidates.
                if (apart < bestApart) { best = other; bestApart = apart; }
            }
            return best;
        }
    }
}
