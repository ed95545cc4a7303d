using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2;

/// <summary>
/// Everything the broker recorded: the account's fills reduced to trade-by-trade results with
/// their own price, time and size, and the account's standing positions with what they cost.
/// Pure: fills in, results out, no broker object, so the whole record is testable.
/// </summary>
public static class TimoBrokerTrades
{
    /// <summary>One fill off the broker: a buy or a sell at a real price at a real time.</summary>
    public sealed class Fill
    {
        public string Symbol;
        public bool IsBuy;
        public double Shares;
        public double Price;
        public DateTime At;
    }

    /// <summary>One position round trip: entry to exit, with the realized profit.</summary>
    public sealed class Trip
    {
        public string Symbol;
        public bool Short;
        public double Shares;
        public double Entry;
        public double Exit;
        public DateTime EnteredAt;
        public DateTime? ExitedAt;
        public double Profit;
        public bool Open;
        public double OpenShares;
    }

    /// <summary>One standing position: shares (negative = short) and the price it was put on at.</summary>
    public sealed class Holding
    {
        public string Symbol;
        public double Shares;
        public double Price;
    }

    /// <summary>
    /// Is this fill's account this account? Either the same name, or the name followed by a
    /// " (...)" suffix.
    /// </summary>
    public static bool SameAccount(string account, string fillAccount)
        => !string.IsNullOrEmpty(account) && !string.IsNullOrEmpty(fillAccount)
           && (string.Equals(fillAccount, account, StringComparison.OrdinalIgnoreCase)
               || fillAccount.StartsWith(account + " (", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A fill's time stamp in the fill's zone, converted to the machine's local clock. A no-op when
    /// the zones are the same or none is given; falls back to the raw stamp on a conversion error.
    /// </summary>
    public static DateTime ToLocal(DateTime fillTime, TimeZoneInfo fillZone)
    {
        // Comparing zone ids skips the conversion when fills already sit in local time.
        if (fillZone == null || fillZone.Id == TimeZoneInfo.Local.Id) return fillTime;
        // The kind is cleared because ConvertTime throws when a Local or Utc kind disagrees with
        // the given source zone.
        try { return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(fillTime, DateTimeKind.Unspecified), fillZone, TimeZoneInfo.Local); }
        catch (Exception) { return fillTime; }
    }

    /// <summary>
    /// The standing positions, each as a trade opened at the holding's price and stamped at
    /// `since`. Each closing fill of a holding (sells for a long, buys for a short), oldest first,
    /// splits off a part closed at that fill's time; what is left stays open.
    /// </summary>
    public static List<CalrarelTrade> Carried(IEnumerable<Holding> holdings, IEnumerable<Fill> fills, DateTime since)
    {
        var result = new List<CalrarelTrade>();
        // Fills with no symbol or no shares cannot close anything and are dropped before matching.
        var byTime = (fills ?? Enumerable.Empty<Fill>()).Where(f => f != null && !string.IsNullOrEmpty(f.Symbol) && f.Shares > 0).OrderBy(f => f.At).ToList();
        foreach (var held in holdings ?? Enumerable.Empty<Holding>())
        {
            // Flat positions and holdings without a usable cost are skipped.
            if (held == null || string.IsNullOrEmpty(held.Symbol) || held.Shares == 0 || held.Price <= 0) continue;
            double remaining = Math.Abs(held.Shares);
            Func<double, DateTime?, CalrarelTrade> make = (shares, soldAt) => new CalrarelTrade { Symbol = held.Symbol, Short = held.Shares < 0, Shares = shares, Entry = held.Price, EnteredAt = since, ExitedAt = soldAt, Why = "held from before today", FromBroker = true };
            // A long is closed by sells and a short by buys, so only fills with IsBuy equal to
            // being short close the holding.
            foreach (var lot in byTime.Where(x => string.Equals(x.Symbol, held.Symbol, StringComparison.OrdinalIgnoreCase) && x.IsBuy == (held.Shares < 0)))
            {
                if (remaining <= 1e-9) break;
                // A fill larger than what remains only closes the remainder; the rest is not
                // carried to another holding.
                double portion = Math.Min(remaining, lot.Shares);
                result.Add(make(portion, lot.At));
                remaining -= portion;
            }
            if (remaining > 1e-9) result.Add(make(remaining, null));
        }
        return result;
    }

    /// <summary>
    /// The fills reduced to round trips per symbol. A trip opens on a fill, grows while fills keep
    /// its direction, and closes when the position is back at zero; a fill that crosses zero closes
    /// the trip and opens the remainder as a new one on the far side. A trip still open at the end
    /// comes back with Open set and its open shares, and the profit on what was closed so far.
    /// carriedFor gives a position held before these fills; fills that work it off count in no trip.
    /// </summary>
    public static List<Trip> Trips(IEnumerable<Fill> fills, Func<string, double> carriedFor = null)
    {
        var result = new List<Trip>();
        // Sorting by time first matters: the trip state machine assumes fills arrive in execution
        // order.
        var byTime = (fills ?? Enumerable.Empty<Fill>()).Where(f => f != null && !string.IsNullOrEmpty(f.Symbol) && f.Shares > 0 && f.Price > 0).OrderBy(f => f.At).ToList();
        // Symbols are grouped case-insensitively and trips carry the upper-case key.
        foreach (var symbolFills in byTime.GroupBy(f => f.Symbol.ToUpperInvariant()))
        {
            double position = 0, totalShares = 0, openCost = 0, openExitShares = 0, openExitCost = 0;
            double carried = carriedFor == null ? 0 : carriedFor(symbolFills.Key);
            Trip open = null;
            foreach (var fill in symbolFills)
            {
                double signed = fill.Shares;
                while (signed > 1e-9)
                {
                    // A fill against the carried-in position works that off first.
                    if (carried > 0 && !fill.IsBuy || carried < 0 && fill.IsBuy)
                    {
                        double n = Math.Min(signed, Math.Abs(carried));
                        carried += fill.IsBuy ? n : -n;
                        if (Math.Abs(carried) < 1e-9) carried = 0;
                        signed -= n;
                        continue;
                    }
                    double delta = fill.IsBuy ? signed : -signed;
                    if (open == null)
                    {
                        open = new Trip { Symbol = symbolFills.Key, Short = !fill.IsBuy, EnteredAt = fill.At, Open = true };
                        // State resets for each new trip so averages never mix fills from an
                        // earlier round trip.
                        position = totalShares = openCost = openExitShares = openExitCost = 0;
                    }
                    // A fill in the trip's own direction adds to it; any other fill reduces the
                    // position.
                    if ((position >= 0) && delta > 0 && !open.Short || (position <= 0) && delta < 0 && open.Short)
                    {
                        position += delta;
                        totalShares += signed;
                        openCost += signed * fill.Price;
                        // Shares records the largest size the trip reached, not the closing
                        // amount.
                        open.Shares = Math.Max(open.Shares, Math.Abs(position));
                        signed = 0;
                    }
                    else
                    {
                        // Only up to the current position closes here; any leftover loops round
                        // and opens a new trip on the far side.
                        double closing = Math.Min(signed, Math.Abs(position));
                        position += fill.IsBuy ? closing : -closing;
                        openExitShares += closing;
                        openExitCost += closing * fill.Price;
                        signed -= closing;
                        if (Math.Abs(position) < 1e-9)
                        {
                            open.Entry = openCost / totalShares;
                            open.Exit = openExitCost / openExitShares;
                            // Example: long entry 10.00, exit 10.50 on 100 shares gives 50.00.
                            open.Profit = Math.Round(((open.Short ? open.Entry - open.Exit : open.Exit - open.Entry) * openExitShares), 2);
                            open.ExitedAt = fill.At;
                            open.Open = false;
                            result.Add(open);
                            open = null;
                        }
                    }
                }
            }
            // totalShares above zero guarantees the average entry divides by a real size.
            if (open != null && totalShares > 0)
            {
                open.Entry = openCost / totalShares;
                open.OpenShares = Math.Abs(position);
                if (openExitShares > 0)
                {
                    open.Exit = openExitCost / openExitShares;
                    open.Profit = Math.Round(((open.Short ? open.Entry - open.Exit : open.Exit - open.Entry) * openExitShares), 2);
                }
                result.Add(open);
            }
        }
        // Trips from all symbols are merged back into one time order.
        return result.OrderBy(t => t.EnteredAt).ToList();
    }

    /// <summary>
    /// The whole account, fills only: every round trip as a broker trade. An open trip is marked at
    /// lastFor for up to the shares still held. A trip is the person's when isPersons says so or its
    /// symbol is not one of Timo's.
    /// </summary>
    public static List<CalrarelTrade> Account(IEnumerable<Fill> fills, ICollection<string> tigmoSymbols, Func<string, bool> isPersons, Func<string, double?> lastFor, Func<string, double> heldFor, Func<string, double> carriedFor = null)
    {
        var result = new List<CalrarelTrade>();
        foreach (var trip in Trips(fills, carriedFor))
        {
            // Unless a person flag applies, a trip counts as the person's whenever no Timo symbol
            // list is given.
            bool person = isPersons != null && isPersons(trip.Symbol) || tigmoSymbols == null || !tigmoSymbols.Contains(trip.Symbol);
            double floss = trip.Profit;
            if (trip.Open)
            {
                double? last = lastFor != null ? lastFor(trip.Symbol) : null;
                // The mark covers at most the shares still held, so a position closed elsewhere is
                // not marked twice.
                double held = Math.Min(Math.Abs(heldFor == null ? 0 : heldFor(trip.Symbol)), trip.OpenShares);
                if (last != null && last > 0 && held > 0) floss = Math.Round(floss + ((trip.Short ? trip.Entry - last.Value : last.Value - trip.Entry) * held), 2);
            }
            result.Add(new CalrarelTrade
            {
                Symbol = trip.Symbol, Short = trip.Short, Shares = trip.Shares, Entry = Math.Round(trip.Entry, 4),
                Exit = trip.Open ? (double?)null : Math.Round(trip.Exit, 4), EnteredAt = trip.EnteredAt, ExitedAt = trip.ExitedAt,
                Profit = floss, Why = trip.Open ? null : (person ? "your trade" : "at the broker"), FromBroker = true,
                Person = person,
            });
        }
        return result;
    }

    /// <summary>
    /// Timo's own records, oldest first, each matched to a broker round trip on the same symbol and
    /// direction (the same size preferred). A matched trip is used only once and gives the record the
    /// broker's shares, prices and profit; a record with no match stays as Timo had it. Round trips on
    /// Timo's names that no record claimed are added as broker trades.
    /// </summary>
    public static List<CalrarelTrade> Reconcile(IEnumerable<CalrarelTrade> timo, IEnumerable<Fill> fills, ICollection<string> timoSymbols = null, Func<string, double> carriedFor = null)
    {
        var mine = (timo ?? Enumerable.Empty<CalrarelTrade>()).Where(t => t != null && !string.IsNullOrEmpty(t.Symbol)).ToList();
        var trips = Trips(fills, carriedFor);
        // With no broker trips, Timo's records come back unchanged.
        if (trips.Count == 0) return mine;

        // Timo's names: those he has a record for, plus the given name list.
        var names = new HashSet<string>(mine.Select(t => t.Symbol), StringComparer.OrdinalIgnoreCase);
        foreach (var n in timoSymbols ?? new string[0]) if (!string.IsNullOrEmpty(n)) names.Add(n);
        var pool = trips.Where(t => names.Contains(t.Symbol)).ToList();

        var result = new List<CalrarelTrade>();
        foreach (var t in mine.OrderBy(x => x.EnteredAt))
        {
            var sameSide = pool.Where(x => string.Equals(x.Symbol, t.Symbol, StringComparison.OrdinalIgnoreCase) && x.Short == t.Short).ToList();
            // A size within half a share is preferred; otherwise the earliest same-side trip is
            // taken.
            var trip = sameSide.FirstOrDefault(x => Math.Abs(x.Shares - t.Shares) < 0.5) ?? sameSide.FirstOrDefault();
            if (trip == null)
            {
                result.Add(t);
                continue;
            }
            // ONE-TO-ONE: once a broker trip prices a record, no other record may take it.
            pool.Remove(trip);
            result.Add(new CalrarelTrade
            {
                Symbol = t.Symbol, Short = t.Short, Shares = trip.Shares, Entry = Math.Round(trip.Entry, 4),
                Exit = trip.Open ? (double?)null : Math.Round(trip.Exit, 4), EnteredAt = t.EnteredAt,
                ExitedAt = trip.Open ? null : (t.ExitedAt ?? trip.ExitedAt),
                Profit = trip.Profit, Why = trip.Open ? null : t.Why,
                Strategy = t.Strategy, MaxUpPercent = t.MaxUpPercent, MaxDownPercent = t.MaxDownPercent,
                Reversed = t.Reversed, TopCall = t.TopCall,
                FromBroker = !trip.Open || t.Open,
            });
        }

        // Only trips on Timo's names remain in the pool, so the person's own trades are never
        // added here.
        foreach (var trip in pool)
        {
            result.Add(new CalrarelTrade
            {
                Symbol = trip.Symbol, Short = trip.Short, Shares = trip.Shares, Entry = Math.Round(trip.Entry, 4),
                Exit = trip.Open ? (double?)null : Math.Round(trip.Exit, 4), EnteredAt = trip.EnteredAt, ExitedAt = trip.ExitedAt,
                Profit = trip.Profit, Why = trip.Open ? null : "at the broker", FromBroker = true,
            });
        }
        return result.OrderBy(x => x.EnteredAt).ToList();
    }
}
