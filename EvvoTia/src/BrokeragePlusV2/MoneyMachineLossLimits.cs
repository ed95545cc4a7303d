using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2 {
	/// <summary>
	/// The stop a wave suggests, weighed against a stop the chart has set.
	/// </summary>
	public static class TradeWaveStop
	{
		/// <summary>
		/// When the chart has set a stop and the wave gives one too, the
		/// tighter of the two wins: for a long that is the higher, for a
		/// short the lower. Otherwise the wave's stop is used, else the
		/// existing one.
		/// </summary>
		public static double? NextStop(double? existing, bool chartSet, double? fromWave,
			bool isShort)
		{
			if (chartSet && existing.HasValue && fromWave.HasValue)
				return isShort ? Math.Min(fromWave.Value, existing.Value) : Math.Max(fromWave.Value, existing.Value);
			// Without a stop set by the chart, or with only one of the two known, the wave's stop
			// wins and a null wave leaves the existing stop.
			return fromWave ?? existing;
		}
	}

	public static class MoneyMachineLossLimits
	{
		/// <summary>
		/// The loss one share gives up between the price and its stop. When
		/// the stop is a ticker's own dollars, those dollars are capped at the
		/// percent cap first: a 50 dollars stop on a 4-dollar stock is 1250
		/// percent and far too much to lose. With no dollars in the column,
		/// the percent is used, lifted to the minimum dollars.
		/// </summary>
		public static decimal StopDistance(decimal price, decimal stopPercent,
			decimal minimumDollars, decimal? columnDollars, decimal maxStopPercent)
		{
			// A price of zero or below has no distance to take, and dividing by it below would
			// fail.
			if (price <= 0) return 0;
			if (columnDollars != null && columnDollars.Value > 0)
			{
				// The dollars are turned into a percent of the price, capped,
				// and turned back into dollars.
				var cappedPercent = MoneyMachineStops.CapStopPercent(
					columnDollars.Value / price * 100, maxStopPercent);
				// Example: 50 dollars on a 4-dollar stock is 1250 percent; capped to 10 percent
				// that is a 0.40 distance.
				return price * cappedPercent / 100;
			}
			// With no dollars in the column and no percent, there is no stop distance at all.
			if (stopPercent <= 0) return 0;
			var distance = price * stopPercent / 100;
			// A minimum at or above the whole price could never stop the
			// position: only a minimum below the price lifts the distance.
			if (minimumDollars > 0 && minimumDollars < price && distance < minimumDollars)
				distance = minimumDollars;
			return distance;
		}

		/// <summary>
		/// The most shares a max loss buys at the stop's distance, never more
		/// than the shares asked for. Fractional shares are floored away.
		/// </summary>
		public static decimal SharesWithinMaxLoss(decimal shares, decimal stopDistance,
			decimal maxLossDollars)
		{
			// Any limit at zero or below leaves the shares as asked, with no sizing done.
			if (maxLossDollars <= 0 || stopDistance <= 0 || shares <= 0)
				return shares;
			// Example: a 100-dollar max loss at a 0.30 distance affords 333.33, floored to 333
			// shares.
			var affordable = Math.Floor(maxLossDollars / stopDistance);
			return affordable < shares ? affordable : shares;
		}

		/// <summary>
		/// What the position has lost since the entry filled, in dollars -
		/// 0 while it is in the green or the price is unknown.
		/// </summary>
		public static decimal OpenLoss(double entryPrice, double lastPrice, decimal shares,
			bool isShort)
		{
			if (entryPrice <= 0 || lastPrice <= 0) return 0;
			// For a long the loss is the drop below the entry, for a short the rise above it.
			var perShare = (decimal) (isShort ? lastPrice - entryPrice : entryPrice - lastPrice);
			// The share count is taken as its size, so a negative count for a short still gives a
			// loss in dollars.
			var lost = perShare * Math.Abs(shares);
			return lost > 0 ? lost : 0;
		}

		/// <summary>
		/// Whether the live dollar loss has reached the trade's Max Loss
		/// (0 is off).
		/// </summary>
		public static bool MaxLossReached(double entryPrice, double lastPrice, decimal shares,
			bool isShort, decimal maxLossDollars)
		{
			return maxLossDollars > 0
				&& OpenLoss(entryPrice, lastPrice, shares, isShort) >= maxLossDollars;
		}

		/// <summary>
		/// How the session stands against its loss limits: the hard stop is
		/// checked first, then the loss at which to ask. A limit of 0 is off.
		/// </summary>
		public static DailyVerdict JudgeDay(decimal sessionProfit, decimal checkAtDollars,
			decimal hardStopDollars)
		{
			// The hard stop comes first, so a loss past both limits stops the day rather than
			// asking.
			if (hardStopDollars > 0 && sessionProfit <= -hardStopDollars)
				return DailyVerdict.HardStop;
			if (checkAtDollars > 0 && sessionProfit <= -checkAtDollars)
				return DailyVerdict.Ask;
			return DailyVerdict.Fine;
		}

		/// <summary>
		/// The saved trades, each one counted once (see <see cref="OnceEach{T}"/>).
		/// </summary>
		public static List<SavedTrade> DistinctTrades(IEnumerable<SavedTrade> saved)
		{
			// Rows are matched by symbol and exit time and ranked by entry, exit, side and reason.
			return OnceEach(saved, x => x.Symbol, x => x.In, x => x.Out, x => x.Short, x => x.Why);
		}

		/// <summary>
		/// Each trade once: rows of the same symbol that closed within five
		/// seconds of each other are one trade. A row whose entry is after its
		/// exit, or one only marked "at the broker", gives way to a plain one.
		/// A short marked "at the broker" that only mirrors the close of a
		/// long, with no real short closing beside it, is dropped. The result
		/// is in exit order.
		/// </summary>
		public static List<T> OnceEach<T>(IEnumerable<T> saved, Func<T, string> symbol,
			Func<T, DateTime> entered, Func<T, DateTime> exited, Func<T, bool> isShort,
			Func<T, string> why) where T : class
		{
			var rows = (saved ?? Enumerable.Empty<T>())
				.Where(x => x != null && !string.IsNullOrEmpty(symbol(x))).ToList();
			Func<T, T, bool> same = (a, b) =>
				string.Equals(symbol(a), symbol(b), StringComparison.OrdinalIgnoreCase);
			// A short marked "at the broker" whose entry falls within five seconds of a long's
			// exit mirrors that close, unless a plain short of the same symbol closed within five
			// seconds of it.
			Func<T, bool> phantom = t => isShort(t) && "at the broker" == why(t)
				&& rows.Any(o => same(o, t) && !isShort(o)
					&& Math.Abs((exited(o) - entered(t)).TotalSeconds) <= 5)
				&& !rows.Any(o => same(o, t) && isShort(o) && "at the broker" != why(o)
					&& Math.Abs((exited(o) - exited(t)).TotalSeconds) <= 5);
			var kept = new List<T>();
			// The sort puts plain rows first, so the first row kept within each five-second group
			// is the one preferred: an entry after its exit sorts last, then rows marked "at the
			// broker".
			var ordered = rows.Where(x => !phantom(x))
				.OrderBy(x => entered(x) > exited(x) ? 1 : 0)
				.ThenBy(x => "at the broker" == why(x) ? 1 : 0)
				.ThenBy(x => exited(x));
			foreach (var t in ordered)
			{
				// Rows are compared against those already kept, not a fixed anchor, so a chain of
				// closes each under five seconds apart can still keep several.
				if (!kept.Any(k => same(k, t) && Math.Abs((exited(k) - exited(t)).TotalSeconds) <= 5))
					kept.Add(t);
			}
			// The preference order served only the dedupe; the result is given back in exit order.
			return kept.OrderBy(x => exited(x)).ToList();
		}

		/// <summary>
		/// The symbol's latest exit among the distinct trades, or null.
		/// </summary>
		public static SavedTrade LastExit(IEnumerable<SavedTrade> distinct, string symbol)
		{
			return (distinct ?? Enumerable.Empty<SavedTrade>())
				.Where(t => string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
				.OrderBy(t => t.Out)
				.LastOrDefault();
		}

		/// <summary>
		/// How many times the symbol was traded again after a trade that was
		/// let go or closed out with a profit.
		/// </summary>
		public static int ComebacksUsed(IEnumerable<SavedTrade> distinct, string symbol)
		{
			var trades = (distinct ?? Enumerable.Empty<SavedTrade>())
				.Where(t => string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
				.OrderBy(t => t.Out)
				.ToList();
			var used = 0;
			// Counting starts at the second trade, since each comeback is judged by the reason of
			// the trade before it.
			for (var i = 1; i < trades.Count; i++)
			{
				var previousWhy = trades[i - 1].Why;
				if (previousWhy != null
					&& (previousWhy.StartsWith("let go", StringComparison.OrdinalIgnoreCase)
						|| previousWhy.StartsWith("out with a profit", StringComparison.OrdinalIgnoreCase)))
					used++;
			}
			return used;
		}

		/// <summary>
		/// The profit of the saved trades that are not already counted among
		/// the trades closed in memory (same symbol, exit within ten seconds).
		/// </summary>
		public static double BankedBefore(IEnumerable<SavedTrade> saved,
			IEnumerable<KeyValuePair<string, DateTime>> closedInMemory)
		{
			var held = (closedInMemory ?? Enumerable.Empty<KeyValuePair<string, DateTime>>()).ToList();
			// The ten-second window here is wider than the five seconds used to dedupe, so a saved
			// trade near a close still held in memory is left out.
			return DistinctTrades(saved)
				.Where(t => !held.Any(h => string.Equals(h.Key, t.Symbol, StringComparison.OrdinalIgnoreCase)
					&& Math.Abs((h.Value - t.Out).TotalSeconds) <= 10))
				.Sum(t => t.Profit);
		}

		/// <summary>
		/// Whether the settings run with NO stop at all: no percent against
		/// you, no Smart Stop and no max loss a trade.
		/// </summary>
		public static bool HasNoStop(MoneyMachineSettingsClass s)
		{
			// A null settings object counts as having a stop, so it never refuses a start on its
			// own.
			return s != null && s.ForcedPriceDropBufferPercent <= 0
				&& string.IsNullOrWhiteSpace(s.CustomStopFilterCode)
				&& s.MaxLossPerTradeDollars <= 0;
		}

		/// <summary>
		/// Whether the broker's code is a live one: any code but the paper
		/// account's. No code is not live.
		/// </summary>
		public static bool IsLive(string brokerInternalCode)
		{
			// An empty or null code counts as not live; only the paper code is set apart from the
			// rest.
			return !string.IsNullOrEmpty(brokerInternalCode) && "PAP" != brokerInternalCode;
		}

		/// <summary>
		/// When a live account cannot start because it has no stop, the words
		/// to show, else null.
		/// </summary>
		public static string RefuseStart(MoneyMachineSettingsClass s, string brokerInternalCode)
		{
			if (IsLive(brokerInternalCode) && HasNoStop(s))
				return "a LIVE account cannot run without a stop - set Move against"
					+ " you (%), a Smart Stop, or Never lose more than ($) a trade"
					+ " on the Money Machine panel";
			return null;
		}

		/// <summary>
		/// The next loss check: one and a half times the current check. When
		/// that would not be above the loss now, it is set a quarter above the
		/// loss plus one dollar, so the new check never lands at the loss
		/// itself.
		/// </summary>
		public static decimal NextCheck(decimal checkAtDollars, decimal lossNow)
		{
			// Example: a 200-dollar check gives 300 next.
			var next = Math.Round(checkAtDollars * 1.5M, 0, MidpointRounding.AwayFromZero);
			var now = Math.Abs(lossNow);
			// Example: a check of 200 with 350 lost gives 300, not above 350, so the next is 350
			// times 1.25, 437.5 rounded to 438, plus 1, which is 439.
			return next > now ? next : Math.Round(now * 1.25M, 0, MidpointRounding.AwayFromZero) + 1;
		}

		/// <summary>
		/// The name of the protective stop's own exit order, marked with what
		/// held it back: the capped percent, and the Max Loss reached as well.
		/// </summary>
		public static string ProtectiveExitName(bool maxLoss, decimal stopCappedAtPercent,
			bool alsoAtMaxLoss = false)
		{
			// A Max Loss exit takes its own name and drops every other mark.
			if (maxLoss) return "Max Loss";
			var marks = new List<string>();
			if (stopCappedAtPercent > 0)
				marks.Add("capped at " + stopCappedAtPercent.ToString("0.##") + "%");
			if (alsoAtMaxLoss) marks.Add("at the max loss too");
			// No marks, no empty parentheses - the order keeps its plain words.
			return "Protective Stop"
				+ (marks.Count > 0 ? " (" + string.Join(", ", marks) + ")" : "");
		}

		/// <summary>
		/// The line the sizing speaks aloud and writes: the stop's distance,
		/// the shares asked for, what they would risk, and the shares the max
		/// loss allows.
		/// </summary>
		public static string SizingText(string symbol, decimal stopDistance,
			decimal shares, decimal fit, decimal maxLossDollars,
			decimal stopCappedAtPercent)
		{
			var wouldRisk = (stopDistance * shares).ToString("C");
			// "(capped …)" only when the percent really held the stop.
			var capped = stopCappedAtPercent > 0
				? " (capped at " + stopCappedAtPercent.ToString("0.##") + "%)"
				: "";
			return symbol + ": a stop " + stopDistance.ToString("C") + " away" + capped
				+ " on " + shares + " share(s) would risk " + wouldRisk
				+ "; the max loss buys " + fit + " to keep the risk within "
				+ maxLossDollars.ToString("C") + ".";
		}

		/// <summary>
		/// One trade as it was saved.
		/// </summary>
		public sealed class SavedTrade
		{
			public string Symbol;
			public DateTime In;
			public DateTime Out;
			public double Profit;
			public bool Short;
			public double Exit;
			public string Why;
		}

		/// <summary>
		/// How the session stands against its loss limits.
		/// </summary>
		public enum DailyVerdict
		{
			Fine = 0,
			Ask = 1,
			HardStop = 2,
		}
	}

	public static class MoneyMachineLiveAccess
	{
		/// <summary>
		/// The words shown for a refused live account.
		/// </summary>
		public const string Refusal = "live accounts are not available to the"
			+ " Money Machine in this version - it runs on SIM accounts";

		/// <summary>
		/// Whether live accounts are allowed at all: only in development mode.
		/// The gates ask this, never the mode directly.
		/// </summary>
		public static bool LiveAllowed {
			// Every live gate reads this property, so the rule in Allowed changes them all at
			// once.
			get { return Allowed(CyleNia.TIProGUI.GuiEnvironment.DevelopmentMode); }
		}

		/// <summary>
		/// The one rule for whether LIVE is allowed at all.
		/// </summary>
		public static bool Allowed(bool developmentMode)
		{
			return developmentMode;
		}

		/// <summary>
		/// Whether a position on THIS account may run with the main toggle on.
		/// Liveness comes from the broker's own code alone
		/// (<see cref="MoneyMachineLossLimits.IsLive"/>), never from the
		/// account's name.
		/// </summary>
		public static bool Offer(string brokerInternalCode)
		{
			return Offer(brokerInternalCode, LiveAllowed);
		}

		/// <summary>
		/// True for a sim account, or for a live one when live is allowed.
		/// </summary>
		public static bool Offer(string brokerInternalCode, bool liveAllowed)
		{
			// With live allowed every account passes; otherwise only a code IsLive rejects,
			// including none at all.
			return liveAllowed || !MoneyMachineLossLimits.IsLive(brokerInternalCode);
		}

		/// <summary>
		/// Whether an account's own broker may run a position with the main
		/// toggle on.
		/// </summary>
		public static bool Offer(Account account) {return Offer(account?.Broker?.InternalCode()); }

		/// <summary>
		/// Null when the account is allowed, else the refusal words.
		/// </summary>
		public static string Refuse(string brokerInternalCode, bool liveAllowed)
		{
			return Offer(brokerInternalCode, liveAllowed) ? null : Refusal;
		}

		/// <summary>
		/// Checked when the main toggle is turned on: the words to show when a
		/// live account cannot start, else null.
		/// </summary>
		public static string Refuse(string brokerInternalCode) {return Refuse(brokerInternalCode, LiveAllowed); }
	}
}
