using System;
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
	/// <summary>
	/// The status screen, reasoned in one place.
	///
	/// Everything here is pure - the numbers come in, the words and decisions come out.
	/// </summary>
	public static class TimoStatus
	{
		/// <summary>
		/// Past this many seconds since the last scan, the momentum list counts as stale.
		/// </summary>
		public const int StaleSeconds = 30;

		/// <summary>
		/// One position read the way every screen reads it: nothing when the ticket is NOT one
		/// to read (no symbol, no shares, no entry, no price), otherwise the long or the
		/// short, its entry, last price and the dollars.
		/// </summary>
		public static Rider PersonRider(string symbol, double shares, double averageCost, double last)
		{
			// The negated comparisons also reject NaN, since NaN > 0 is false; a plain <= 0 test
			// would let NaN through.
			if (string.IsNullOrEmpty(symbol) || 0 == shares || !(averageCost > 0) || !(last > 0))
				return null;
			// Shares is stored unsigned with Short carrying the sign, but Profit uses the signed
			// shares so a short gains when price falls: -100 shares, entry 10, last 9 gives +100.
			return new Rider { Symbol = symbol, Shares = Math.Abs(shares), Entry = averageCost, Last = last, Short = shares < 0,
				FromPerson = true, Profit = (last - averageCost) * shares };
		}

		/// <summary>
		/// Which symbol the blue price line should follow this instant, or null to leave it be.
		/// The line stays on what is SHOWN when a rider holds it, or when the operator picked
		/// it; otherwise it follows the most in-profit rider.
		/// </summary>
		public static string ChartSymbol(string shown, string picked, IEnumerable<Rider> riders)
		{
			// Ties keep the earlier rider, since the comparison is strictly greater.
			Rider best = null;
			foreach (Rider r in riders ?? new Rider[0])
			{
				if (r == null || string.IsNullOrEmpty(r.Symbol))
					continue;
				// A rider on the shown symbol wins at once, before the scan finishes; the
				// best-profit pick only matters when none holds it.
				if (string.Equals(r.Symbol, shown, StringComparison.OrdinalIgnoreCase))
					return shown;
				if (best == null || r.Profit > best.Profit)
					best = r;
			}

			// The operator's pick keeps the line only when nothing holds it; an empty shown never
			// counts as picked.
			if (!string.IsNullOrEmpty(shown) && string.Equals(shown, picked, StringComparison.OrdinalIgnoreCase))
				return shown;
			return best == null ? null : best.Symbol;
		}

		/// <summary>The whole situation in one English sentence - the words the operator reads first.</summary>
		public static string Headline(State s)
		{
			if (s == null || !s.Running)
				return "TIGmo is off.";
			if (s.Paused)
				return "Paused - no new trades. I'm still guarding " + (s.Held > 0 ? Count(s.Held, "position") : "the account") + " and calling the game.";
			if (!s.MarketOpen)
				return "The market is closed - I'll start working in the moment it opens.";
			if (s.LastScan == null)
				return "Starting up - loading the momentum list...";
			// Staleness is checked before the working orders, so a stale list hides orders in
			// flight.
			if ((s.Now - s.LastScan.Value).TotalSeconds > StaleSeconds)
				return "Waiting for the momentum list - last heard " + (int)(s.Now - s.LastScan.Value).TotalSeconds + " seconds ago.";
			if (s.Working > 0)
				return "Getting in: " + Count(s.Working, "order") + " working.";
			if (s.NamesOnList <= 0)
				return s.Held > 0
					? "Driving " + Count(s.Held, "position") + " - nothing new on the list right now."
					: "Nothing up 5% on 1.5x volume yet - still looking.";
			// A cap of zero means no cap, so this line never fires then.
			if (s.Held >= s.Cap && s.Cap > 0)
				return "All " + s.Cap + " positions are full - managing them.";
			// NewNames starts at -1, meaning unknown; only an explicit zero reads as every name
			// already held.
			if (s.NewNames == 0)
				return "Driving " + Count(s.Held, "position") + " - every name on the list is already mine.";
			return string.IsNullOrEmpty(s.WaitingWhy)
				? "Watching " + Count(s.NamesOnList, "name") + " - ready for the next entry."
				: "Watching " + Count(s.NamesOnList, "name") + " - " + s.WaitingWhy + (s.NextChance != null ? "; next entry " + s.NextChance.Value.ToString("h:mm tt") : "") + ".";
		}

		/// <summary>The counting line: what is on the list, what is open against the cap, what is working.</summary>
		public static string Numbers(State s)
		{
			return s == null ? "" :
				"On the list " + s.NamesOnList + "  ·  Open " + s.Held + " of " + s.Cap + "  ·  Working " + s.Working;
		}

		static string Count(int n, string what)
		{
			// Only exactly one takes the singular, so zero and negatives read plural.
			return n + " " + what + (1 == n ? "" : "s");
		}

		/// <summary>Everything the sentences need, gathered in one place.</summary>
		public sealed class State
		{
			public bool Running, MarketOpen, Paused;
			public DateTime Now;
			public DateTime? LastScan;
			public int NamesOnList, Held, Working, Cap,
				NewNames = -1;
			public string WaitingWhy;
			public DateTime? NextChance;
		}

		/// <summary>One rider: symbol, size, entry, last price, direction and its dollars.</summary>
		public sealed class Rider
		{
			public string Symbol, Strategy;
			public double Shares, Entry, Last;
			public bool Short, FromPerson = false;
			public double Profit;
			public DateTime? EnteredAt;

			/// <summary>How far the stock moved since entry, in percent, long positive and
			/// short inverted. Zero when there is no entry or no price.</summary>
			public double MovePercent
			{
				// The sign flips for shorts, so entry 10 and last 9 gives +10 for a short and -10
				// for a long.
				get { return !(Entry > 0) || !(Last > 0) ? 0 : (Short ? -1 : 1) * (Last - Entry) / Entry * 100.0; }
			}
		}
	}
}
