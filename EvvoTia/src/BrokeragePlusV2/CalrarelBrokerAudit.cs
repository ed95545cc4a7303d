/*
 * Compares the positions shown on our cards with the broker's share counts for one account, and
 * turns each disagreement into a Fix with a journal sentence. Answered and NoAnswer decide whether
 * a broker reply for the account can be used at all. OnlyShown and Compare match symbols through
 * Key, so that spellings differing only in dots, slashes, dashes, spaces or case count as one
 * seat. Confirmed keeps only the findings that the previous round also produced, and Line,
 * StartLine and CouldNotLine turn results into text. Every member is static and keeps no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public static class CalrarelBrokerAudit
    {
        /// <summary>
        /// Half a minute. StartLine ("twice a minute") and CouldNotLine ("half a minute") spell the
        /// period out as literal text, so their wording does not follow a change to this value.
        /// </summary>
        public const double EveryMinutes = 0.5;

        public const double RecheckSeconds = 10.0;

        /// <summary>
        /// An entering card that the broker does not hold becomes EntryNeverFilled only once its
        /// AgeSeconds reaches this value; a younger one is passed over without a finding.
        /// </summary>
        public const double EntryGraceSeconds = 60.0;

        /// <summary>
        /// Returns true only when the account's rows (account matched ignoring case) include a row
        /// with a symbol and no row is flagged NotAnswered. A null or empty input gives false, so
        /// this method and NoAnswer can both be false for the same input.
        /// </summary>
        public static bool Answered(IEnumerable<AuditedHolding> found, string account)
        {
            if (found == null)
            {
                return false;
            }
            List<AuditedHolding> rows = found.Where(h => h != null && string.Equals(h.Account, account, StringComparison.OrdinalIgnoreCase)).ToList();
            return rows.Any(h => !string.IsNullOrEmpty(h.Symbol)) && !rows.Any(h => h.NotAnswered);
        }

        public static bool NoAnswer(IEnumerable<AuditedHolding> found, string account)
        {
            // A null input counts as no answer. Rows for other accounts and null rows are ignored.
            return found == null || found.Any(h => h != null && h.NotAnswered && string.Equals(h.Account, account, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A broker's account line carries dots and slashes we do not ($, MFC.TO,
        /// YM06); both sides of the comparison are reduced to the same letters first, and a
        /// mismatch is always printed with the broker's OWN spelling.</summary>
        public static string Key(string symbol)
        {
            // A null symbol becomes "". For example, "mfc.to" becomes "MFCTO" and "BRK/B" becomes
            // "BRKB", so differently punctuated spellings compare as equal.
            return new string((symbol ?? "").Where(c => '.' != c && '/' != c && '-' != c && ' ' != c).ToArray()).ToUpperInvariant();
        }

        /// <summary>The broker's picture, narrowed to the symbols our cards itemise.</summary>
        public static Dictionary<string, int> OnlyShown(IDictionary<string, int> broker, IEnumerable<Shown> shown)
        {
            // The set holds only normalised keys, and null cards are skipped.
            HashSet<string> seen = new HashSet<string>((shown ?? Enumerable.Empty<Shown>()).Where(s => s != null).Select(s => Key(s.Symbol)));
            Dictionary<string, int> kept = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // The broker's own spelling stays as the dictionary key. The dictionary ignores case,
            // so "abc" and "ABC" fold into one entry and the later value wins. Zero counts are
            // kept here, unlike in Compare.
            foreach (KeyValuePair<string, int> seat in broker ?? new Dictionary<string, int>())
            {
                if (seen.Contains(Key(seat.Key)))
                {
                    kept[seat.Key] = seat.Value;
                }
            }
            return kept;
        }

        /// <returns>Every seat where our belief and the broker's disagree, broker spelling in text.</returns>
        public static List<Fix> Compare(IEnumerable<Shown> shown, IDictionary<string, int> broker)
        {
            List<Fix> fixes = new List<Fix>();
            // Seats with an empty symbol or zero shares are dropped, so a broker row showing 0
            // counts as not held. If two broker spellings reduce to the same key, the later one
            // replaces both the count and the name.
            Dictionary<string, int> held = new Dictionary<string, int>();
            Dictionary<string, string> name = new Dictionary<string, string>();
            foreach (KeyValuePair<string, int> seat in broker ?? new Dictionary<string, int>())
            {
                if (!string.IsNullOrEmpty(seat.Key) && 0 != seat.Value)
                {
                    held[Key(seat.Key)] = seat.Value;
                    name[Key(seat.Key)] = seat.Key;
                }
            }
            HashSet<string> reported = new HashSet<string>();
            foreach (Shown card in shown ?? Enumerable.Empty<Shown>())
            {
                // The first card for each key wins and later duplicates are skipped. Adding the
                // key here also keeps a skipped working-order card out of the NotShown pass below.
                if (card == null || string.IsNullOrEmpty(card.Symbol) || !reported.Add(Key(card.Symbol)))
                {
                    continue;
                }
                int broke = held.TryGetValue(Key(card.Symbol), out int was) ? was : 0;
                if (card.OrderWorking)
                {
                    continue;
                }
                // An entering card can only yield EntryNeverFilled. If the broker already holds
                // shares, no count or side check runs.
                if (card.Entering)
                {
                    if (0 == broke && card.AgeSeconds >= EntryGraceSeconds)
                    {
                        fixes.Add(new Fix { Symbol = card.Symbol, Kind = Kind.EntryNeverFilled, ShownShares = card.Shares, BrokerShares = 0 });
                    }
                    continue;
                }
                if (0 == broke)
                {
                    // A card that shows 0 shares, or one flagged JustFilled, is not reported when
                    // the broker holds nothing.
                    if (0 != card.Shares && !card.JustFilled)
                    {
                        fixes.Add(new Fix { Symbol = card.Symbol, Kind = Kind.NotAtBroker, ShownShares = card.Shares, BrokerShares = 0 });
                    }
                }
                else if (card.Shares != broke && !card.JustFilled)
                {
                    // Relational operators bind tighter than !=, so this compares the two signs.
                    // Shown 100 and broker -100 gives SideDiffers. Shown 100 and broker 60 gives
                    // SharesDiffer, and so does shown 0 with broker 50.
                    if (0 != card.Shares && broke < 0 != card.Shares < 0)
                    {
                        fixes.Add(new Fix { Symbol = card.Symbol, Kind = Kind.SideDiffers, ShownShares = card.Shares, BrokerShares = broke });
                    }
                    else
                    {
                        fixes.Add(new Fix { Symbol = card.Symbol, Kind = Kind.SharesDiffer, ShownShares = card.Shares, BrokerShares = broke });
                    }
                }
            }
            // Any broker seat whose key no card claimed becomes NotShown, written with the
            // broker's spelling.
            foreach (KeyValuePair<string, int> seat in held)
            {
                if (!reported.Contains(seat.Key))
                {
                    fixes.Add(new Fix { Symbol = name[seat.Key], Kind = Kind.NotShown, ShownShares = 0, BrokerShares = seat.Value });
                }
            }
            // Card findings carry the card's spelling and NotShown findings carry the broker's
            // spelling. The sort ignores case.
            return fixes.OrderBy(f => f.Symbol, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>A fix is only reported once the very next ask repeats it word for word.</summary>
        public static List<Fix> Confirmed(IEnumerable<Fix> before, IEnumerable<Fix> now)
        {
            List<Fix> was = (before ?? Enumerable.Empty<Fix>()).ToList();
            // A finding survives only if the previous round holds one with the same Kind and both
            // counts, and a symbol equal ignoring case. The symbols are not normalised through
            // Key. Duplicates in now are all kept.
            return (now ?? Enumerable.Empty<Fix>()).Where(f => was.Any(b => string.Equals(b.Symbol, f.Symbol, StringComparison.OrdinalIgnoreCase) && b.Kind == f.Kind && b.BrokerShares == f.BrokerShares && b.ShownShares == f.ShownShares)).ToList();
        }

        static string Held(int shares)
        {
            // For example, 200 gives "200 shares", -1 gives "1 share short", and 0 gives "0
            // shares".
            return Math.Abs(shares).ToString(CultureInfo.InvariantCulture) + " share" + (1 != Math.Abs(shares) ? "s" : "") + (0 > shares ? " short" : "");
        }

        /// <summary>One journal line per finding.</summary>
        public static string Line(Fix f, string broker)
        {
            broker = string.IsNullOrWhiteSpace(broker) ? "the broker" : broker;
            // NotShown, and any Kind not listed, falls to the default text.
            switch (f.Kind)
            {
                case Kind.NotAtBroker: return "Broker audit: " + broker + " shows no " + f.Symbol + ", but I was showing " + Held(f.ShownShares) + ". " + broker + " is right - I've taken it off my board.";
                case Kind.EntryNeverFilled: return "Broker audit: my " + f.Symbol + " entry never filled at " + broker + " - nothing is working and nothing is held. I've let the seat go.";
                case Kind.SideDiffers: return "Broker audit: " + broker + " holds " + Held(f.BrokerShares) + " of " + f.Symbol + "; I was showing " + Held(f.ShownShares) + ". My stops were set for the other side, so I've changed nothing - please look at this one.";
                case Kind.SharesDiffer: return "Broker audit: " + broker + " holds " + Held(f.BrokerShares) + " of " + f.Symbol + "; I was showing " + Held(f.ShownShares) + ". Corrected to " + broker + "'s count.";
                default: return "Broker audit: " + broker + " holds " + Held(f.BrokerShares) + " of " + f.Symbol + " that I wasn't showing. It's on the board now.";
            }
        }

        public static string StartLine(string broker)
        {
            return "I'll check " + (string.IsNullOrWhiteSpace(broker) ? "the broker" : broker) + " twice a minute to make sure what I show is what you really hold.";
        }

        public static string CouldNotLine(string broker)
        {
            return "Broker audit: I couldn't confirm the positions at " + (string.IsNullOrWhiteSpace(broker) ? "the broker" : broker) + " just now, so I've changed nothing. I'll try again in half a minute.";
        }

        /// <summary>
        /// One card's view of a seat. Negative Shares means short, as Held prints it, and
        /// AgeSeconds is only read while Entering is set.
        /// </summary>
        public sealed class Shown
        {
            public string Symbol;
            public int Shares;
            public bool Entering;
            public double AgeSeconds;
            public bool OrderWorking;
            public bool JustFilled;
        }

        public sealed class Fix
        {
            public string Symbol;
            public Kind Kind;
            public int ShownShares;
            public int BrokerShares;
        }

        public enum Kind { NotAtBroker, EntryNeverFilled, SharesDiffer, SideDiffers, NotShown }
    }
}
