namespace EvvoTia.BrokeragePlusV2;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The day's score over the recap's names: what is already closed (realized) and what the still-open
/// names are marked at (unrealized), counted up and down. When a name list is given, only those
/// names count. PURE + STATIC.
/// </summary>
public static class TimoDayScore
{
    /// <summary>"Open right now: up $1,256. Closed: down $329." - each side as one whole-dollar number.</summary>
    public static string OpenClosedLine(double open, double closed)
        => $"Open right now: {UpDownWords(open)}. Closed: {UpDownWords(closed)}.";

    /// <summary>
    /// Anything between minus one and one dollar reads as about even instead of up or down zero.
    /// </summary>
    private static string UpDownWords(double v) => v >= 1 ? $"up ${Math.Round(v).ToString("N0", CultureInfo.InvariantCulture)}" : v <= -1 ? $"down ${Math.Round(-v).ToString("N0", CultureInfo.InvariantCulture)}" : "about even";

    /// <summary>Totals, realized part and open up/down counts for the scored names.</summary>
    public sealed class Score
    {
        public double Total;      // the names' day, open + closed
        public double Closed;     // realized
        public int OpenUp, OpenDown;
        public double OpenUpDollars, OpenDownDollars;
        public int Names;
    }

    /// <summary>Score the recap rows; timoSymbols (the name list, or null = every name) picks which count.</summary>
    public static Score For(IEnumerable<TimoRecap.Name> names, ICollection<string> timoSymbols)
    {
        // Null means every name counts; blank entries in the list are ignored.
        var who = timoSymbols == null ? null : new HashSet<string>(timoSymbols.Where(x => !string.IsNullOrEmpty(x)), StringComparer.OrdinalIgnoreCase);
        var s = new Score();
        foreach (var n in names ?? Enumerable.Empty<TimoRecap.Name>())
        {
            if (n == null || string.IsNullOrEmpty(n.Symbol)) continue;
            if (who != null && !who.Contains(n.Symbol)) continue; // not a Timo trade
            s.Names++;
            s.Total += n.Today;
            // A closed name's whole day is realized; an open one counts only its realized part,
            // with null taken as zero.
            double c = n.Open ? n.Realized ?? 0 : n.Today; // an open name's closed part is already exact
            s.Closed += c;
            if (n.Open)
            {
                // Example: today +120 with realized +80 leaves +40 marked on the open part.
                double o = n.Today - c; // the mark for the rest of the position
                if (o >= 0) { s.OpenUp++; s.OpenUpDollars += o; } else { s.OpenDown++; s.OpenDownDollars += o; }
            }
        }
        return s;
    }

    /// <summary>
    /// Values down to minus 0.004 show as plus so a rounding-to-zero loss does not print as -$0.00.
    /// </summary>
    public static string Cents(double v) => (v >= -0.004 ? "+$" : "-$") + Math.Abs(v).ToString("N2", CultureInfo.InvariantCulture);
    private static string Money(double v) => Cents(v);

    /// <summary>The day's line: realized in cents, then the unrealized total with its up and down names.</summary>
    public static string Line(Score s) => s == null || s.Names == 0 ? ""
        : "Realized " + Money(s.Closed) + " · " + (s.OpenUp + s.OpenDown == 0 ? "nothing open"
            : "Unrealized " + Money(s.OpenUpDollars + s.OpenDownDollars) + " (" + string.Join(", ", new[] { s.OpenUp > 0 ? s.OpenUp + " up " + Money(s.OpenUpDollars) : null, s.OpenDown > 0 ? s.OpenDown + " down " + Money(s.OpenDownDollars) : null }.Where(x => x != null)) + ")");
}
