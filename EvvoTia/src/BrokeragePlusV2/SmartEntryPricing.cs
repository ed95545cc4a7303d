using System;

namespace EvvoTia.BrokeragePlusV2 {
	/// <summary>
	/// The limit prices of smart entries, worked from the bid, ask and last.
	/// </summary>
	public static class SmartEntryPricing
	{
		/// <summary>
		/// The share of the spread a passive price steps inside the quote.
		/// </summary>
		public const decimal PassiveStepOfSpread = 0.10M;

		/// <summary>
		/// The widest spread allowed: the larger of the dollars and the
		/// percent of the price.
		/// </summary>
		public static decimal MaxSpread(decimal price, decimal maxSpreadDollars,
			decimal maxSpreadPercent)
		{
			var byPercent = maxSpreadPercent > 0 && price > 0
				? price * maxSpreadPercent / 100 : 0M;
			return Math.Max(Math.Max(0M, maxSpreadDollars), byPercent);
		}

		/// <summary>
		/// The limit price from the quote. With a two-sided quote whose spread
		/// is within the maximum, the price crosses one tick past the far
		/// side; with a wider spread it joins the near side. Without a
		/// two-sided quote the price is the last, else the bid for a buy or
		/// the ask for a sell; null when none of them is known.
		/// </summary>
		public static Quote Price(bool buy, decimal? bid, decimal? ask, decimal? last,
			decimal maxSpreadDollars, decimal maxSpreadPercent, decimal tick)
		{
			// A tick of zero or below falls back to a cent, so the divisions in Round stay
			// defined.
			if (tick <= 0) tick = 0.01M;
			// A crossed quote, with the ask under the bid, is treated as no two-sided quote.
			if (bid != null && ask != null && bid.Value > 0 && ask.Value > 0
				&& ask.Value >= bid.Value)
			{
				var spread = ask.Value - bid.Value;
				// The spread limit is taken against the midpoint of the quote.
				var max = MaxSpread((ask.Value + bid.Value) / 2, maxSpreadDollars,
					maxSpreadPercent);
				if (spread <= max)
					return new Quote {
						Price = Round(buy ? ask.Value + tick : bid.Value - tick, tick),
						Mode = Mode.Cross,
						Spread = spread, MaxSpread = max,
					};
				// Too wide: a buy joins the bid, a sell joins the ask.
				return new Quote {
					Price = Round(buy ? bid.Value : ask.Value, tick), Mode = Mode.Join,
					Spread = spread, MaxSpread = max,
				};
			}
			// The last wins over either side; a buy falls back to the bid and a sell to the ask.
			var basis = last != null && last.Value > 0 ? last
				: buy ? (bid != null && bid.Value > 0 ? bid : null)
				: (ask != null && ask.Value > 0 ? ask : null);
			if (basis == null)
				return null;
			return new Quote { Price = Round(basis.Value, tick),
				Mode = Mode.NoQuote };
		}

		/// <summary>
		/// The passive pricing: inside the spread from the near side. A buy
		/// starts at the bid plus a step and a sell at the ask minus a step;
		/// the step is a tenth of the spread in ticks (at least one), only
		/// for spreads of three ticks or more, and always leaves the worked
		/// price short of the middle. Without a two-sided quote it is the
		/// plain price with no spread limit.
		/// </summary>
		public static Quote Passive(bool buy, decimal? bid, decimal? ask,
			decimal? last, decimal tick)
		{
			if (tick <= 0) tick = 0.01M;
			if (bid != null && ask != null && bid.Value > 0 && ask.Value > 0
				&& ask.Value >= bid.Value)
			{
				var spread = ask.Value - bid.Value;
				var whole = (int) Math.Round(spread / tick, 0,
					MidpointRounding.AwayFromZero);
				var step = 0;
				if (whole >= 3)
				{
					// Example: a spread of 25 ticks gives a step of 2; 3 to 19 ticks give the
					// floor of 1.
					step = Math.Max(1, (int) Math.Floor(whole * PassiveStepOfSpread));
					// The step is held under half the spread: 3 ticks allow at most 1, so a buy at
					// bid plus one stays short of the middle.
					step = Math.Min(step, (whole - 1) / 2);
				}
				var raw = buy ? bid.Value + step * tick : ask.Value - step * tick;
				return new Quote { Price = Round(raw, tick), Mode = Mode.Passive,
					Spread = spread };
			}
			// Passing zero dollars and zero percent makes the maximum spread zero, which only
			// matters with a two-sided quote; here Price always takes its no-quote path.
			return Price(buy, bid, ask, last, 0, 0, tick);
		}

		/// <summary>
		/// The reach: worked from the bid for a buy and the ask for a sell
		/// (the last when that side is unknown), a buy reach percent below it
		/// rounded down to the tick, a sell that much above rounded up. Null
		/// when no price is known.
		/// </summary>
		public static Quote Reach(bool buy, decimal? bid, decimal? ask,
			decimal? last, decimal tick, decimal reachPercent)
		{
			if (tick <= 0) tick = 0.01M;
			var basis = buy ? (bid != null && bid.Value > 0 ? bid : last)
				: (ask != null && ask.Value > 0 ? ask : last);
			if (basis == null || basis.Value <= 0)
				return null;
			var now = basis.Value;
			var dollars = now * Math.Max(0, reachPercent) / 100;
			// Example: a bid of 10.00 and 2 percent reach gives 9.80 for a buy; floored to the
			// tick it stays 9.80.
			var step = (buy ? now - dollars : now + dollars) / tick;
			// A buy rounds down and a sell rounds up, so the limit never reaches nearer the market
			// than the reach asks.
			var limit = (buy ? Math.Floor(step) : Math.Ceiling(step)) * tick;
			var spread = bid != null && ask != null && bid.Value > 0 && ask.Value > 0
				&& ask.Value >= bid.Value ? ask.Value - bid.Value : 0;
			return new Quote { Price = limit, Mode = Mode.Passive,
				Spread = spread };
		}

		/// <summary>
		/// Whether a working limit should be moved: when the wanted price has
		/// moved at least a tick toward the market (up for a buy, down for a
		/// sell), or a tick away from it when following both ways.
		/// </summary>
		public static bool ShouldMove(bool buy, decimal working, decimal wanted,
			decimal tick, bool followAway)
		{
			if (tick <= 0) tick = 0.01M;
			var movedAway = buy ? wanted - working : working - wanted;
			// The move toward the market is checked first; moving away is tested only when
			// following both ways.
			if (movedAway >= tick) return true;
			return followAway && -movedAway >= tick;
		}

		/// <summary>
		/// Whether the order has wandered too far from the signal's own price
		/// to be followed at all. False when the cap is off or the signal's
		/// price is unknown.
		/// </summary>
		public static bool ChasedTooFar(bool buy, decimal signalPrice, decimal wanted,
			decimal maxChasePercent)
		{
			if (maxChasePercent <= 0 || signalPrice <= 0)
				return false;
			var chasedAway = buy ? wanted - signalPrice : signalPrice - wanted;
			// Example: signal 10.00, wanted 10.25 on a buy is 2.5 percent; with a 2 percent cap it
			// has chased too far.
			return chasedAway / signalPrice * 100 > maxChasePercent;
		}

		/// <summary>
		/// The limit of an offset order: the basis less the offset for a buy,
		/// plus it for a sell, kept on the near side of a two-sided quote.
		/// Null when the basis or the result is not above zero.
		/// </summary>
		public static decimal? OffsetLimit(bool buy, decimal? bid, decimal? ask,
			decimal basis, decimal offset, decimal tick)
		{
			if (tick <= 0) tick = 0.01M;
			if (basis <= 0)
				return null;
			var wanted = buy ? basis - offset : basis + offset;
			// Only a quote with the ask strictly above the bid clamps the limit; a locked quote
			// leaves it as worked.
			if (bid != null && ask != null && bid.Value > 0 && ask.Value > bid.Value)
				wanted = buy ? Math.Max(wanted, bid.Value)
					: Math.Min(wanted, ask.Value);
			return wanted <= 0 ? (decimal?) null : Round(wanted, tick);
		}

		/// <summary>
		/// What one round of the wait does once a cancel stands: wait while
		/// the order is still working, keep the fill when part of the order
		/// filled, release once giving up with nothing got, else resend a
		/// fresh limit.
		/// </summary>
		public static AfterCancelStep AfterCancel(bool orderStillWorking, bool hasShares,
			bool givingUp)
		{
			// While the order is still working its fill is not yet final, so nothing else is
			// decided.
			if (orderStillWorking) return AfterCancelStep.Wait;
			if (hasShares) return AfterCancelStep.KeepTheFill;
			return givingUp ? AfterCancelStep.Release : AfterCancelStep.Resend;
		}

		/// <summary>
		/// The price rounded to the nearest tick, halves away from zero.
		/// </summary>
		private static decimal Round(decimal price, decimal tick)
		{
			return Math.Round(price / tick, 0, MidpointRounding.AwayFromZero) * tick;
		}

		/// <summary>
		/// Copies the entry order choices into the settings. "Smart" and
		/// "Limit" both use limit entries; a smart entry stays active for the
		/// follow minutes (at least one).
		/// </summary>
		public static void ApplyVer2(MoneyMachineSettingsClass s, string orderType,
			decimal offset, bool offsetIsPercent, int activeSeconds, bool prePostWanted,
			decimal maxSpreadDollars, decimal maxSpreadPercent, int followMinutes,
			decimal maxChasePercent, bool followDown)
		{
			var smart = "Smart" == orderType;
			var limit = smart || "Limit" == orderType;
			s.UseLimitEntries = limit;
			s.SmartEntries = smart;
			s.EntryLimitOffset = offset;
			s.EntryLimitOffsetIsPercent = offsetIsPercent;
			// Example: 3 follow minutes give 180 active seconds; zero or below become 60.
			s.EntryLimitActiveSeconds = smart ? Math.Max(1, followMinutes) * 60 : activeSeconds;
			// Pre and post market fills are allowed only with limit entries.
			s.FillPrePostMarket = limit && prePostWanted;
			s.EntryMaxSpreadDollars = maxSpreadDollars;
			s.EntryMaxSpreadPercent = maxSpreadPercent;
			s.EntryMaxChasePercent = maxChasePercent;
			s.EntryFollowDown = followDown;
			// This is always cleared here, whatever the choices given.
			s.EntryPassiveOffHours = false;
		}

		internal static void ApplyVer2(MoneyMachineSettingsClass s, BrokeragePlusV2Settings v)
		{
			ApplyVer2(s, v.MmEntryOrderType, v.MmEntryLimitOffset, v.MmEntryLimitOffsetIsPercent,
				v.MmEntryLimitActiveSeconds, v.MmFillPrePostMarket, v.MmEntryMaxSpreadDollars,
				v.MmEntryMaxSpreadPercent, v.MmEntryFollowMinutes, v.MmEntryMaxChasePercent,
				v.MmEntryFollowDown);
			s.TimoPacing = v.MmTimoPacing;
		}

		/// <summary>
		/// A worked price and how it was reached.
		/// </summary>
		public sealed class Quote
		{
			public decimal Price;
			public Mode Mode;
			public decimal Spread;
			public decimal MaxSpread;
		}

		public enum AfterCancelStep
		{
			Wait = 0,
			KeepTheFill = 1,
			Release = 2,
			Resend = 3,
		}

		public enum Mode
		{
			Cross = 0,
			Join = 1,
			NoQuote = 2,
			Passive = 3,
		}
	}
}
