namespace EvvoTia.BrokeragePlusV2;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Per-account spreading and the live order gates. Pure + static: rules must NEVER live only
/// inside a UI method.
///
/// Each account gets its own start offset, its own cadence and its own ranked pick, so the
/// subscribed accounts don't all fire on the same stock at the same time:
///   - Start offset: a stable per-account delay before the first lap.
///   - Cadence spread: each account's effective lap is the configured lap scaled into
///     [SpacingLow, SpacingHigh).
///   - Ranked-spread: each account weighted-samples its Top-N candidates by 1/rank, so even when
///     accounts see the same triggers they rarely pick the same one.
///
/// Also here: recognising the broker's limit-only refusal, the live spread ceilings, and the
/// price and volume floor for live trades.
/// </summary>
public static class TimoSpread
{
    // --- Cadence per-account variation ---

    /// <summary>
    /// Per-account spacing spread, as a factor: each account's effective lap is the configured
    /// lap * (SpacingLow + Unit(Seed, 2) * (SpacingHigh - SpacingLow)), in [lo, hi).
    /// </summary>
    public const double SpacingLow = 0.8;
    /// <summary>
    /// With a 60 second lap this puts every account between 48 and 77 seconds.
    /// </summary>
    public const double SpacingHigh = 1.3;

    /// <summary>
    /// Each account picks a scan-offset within [0, MaxStartOffsetSeconds] so the subscribed
    /// accounts don't fan onto the SAME triggers in the SAME lap. Constant cadence still holds
    /// after the first lap. The offset stays STABLE across reloads (seeded by the account name).
    /// </summary>
    public const int MaxStartOffsetSeconds = 300;

    /// <summary>Weight exponent on (1/rank) for the ranked-spread: 1 = plain 1/rank weights.</summary>
    public const double RankWeightPower = 1.0;

    /// <summary>Deterministic 32-bit FNV-1a hash of the account name (case-insensitive). Used to seed
    /// per-account rolls so the same account - across reloads - picks the same offset, the same
    /// cadence and the same ranked-candidate sequence, while different accounts differ.</summary>
    public static uint Seed(string account)
    {
        // Standard FNV-1a offset basis and prime; changing either changes every account's offset,
        // cadence and picks.
        uint h = 2166136261u;
        // Trimming and upper-casing make the same account hash alike regardless of spacing or
        // case; a null name hashes as empty.
        string s = (account ?? "").Trim().ToUpperInvariant();
        for (int i = 0; i < s.Length; i++)
        {
            h ^= s[i];
            h *= 16777619u;
        }
        return h;
    }

    /// <summary>A deterministic pseudo-random value in [0,1) per (account, salt) via a 32-bit mixer.
    /// Salt separates independent rolls (offset, cadence, ranked) so they don't correlate.</summary>
    private static double Unit(uint seed, uint salt)
    {
        // Different salts give unrelated rolls from one seed, so the offset, cadence and ranked
        // draws don't move together.
        uint x = seed ^ (salt * 0x9E3779B9u);
        x = (x ^ (x >> 16)) * 0x7FEB352Du;
        x = (x ^ (x >> 15)) * 0x846CA68Bu;
        x = x ^ (x >> 16);
        // Dividing by 2^32 keeps the result strictly below 1.
        return x / 4294967296.0;
    }

    /// <summary>The per-account scan offset in whole seconds over [0, MaxStartOffsetSeconds].
    /// Same account → same offset on every reload.</summary>
    public static int StartOffsetSeconds(string account)
    {
        double u = Unit(Seed(account), 1u);
        // Scaling by 301 makes 300 itself reachable, so the offset covers 0 to 300 inclusive.
        return (int)Math.Floor(u * (MaxStartOffsetSeconds + 1.0));
    }

    /// <summary>
    /// The per-account effective cadence: a deterministic per-account spacing variation around
    /// the configured lap. The same account gets the same effective cadence across reloads;
    /// different accounts drift apart because their seeds differ.
    /// </summary>
    public static int SpacingSeconds(int baseSeconds, string account)
    {
        // Zero or negative means back-to-back, and scaling it would change nothing useful.
        if (baseSeconds <= 0) return baseSeconds; // keep "back-to-back" as-is
        double u = Unit(Seed(account), 2u);
        double factor = SpacingLow + u * (SpacingHigh - SpacingLow);
        // Example: base 60 with u = 0.5 gives factor 1.05 and 63 seconds.
        return (int)Math.Round(baseSeconds * factor);
    }

    /// <summary>
    /// Ranked-spread: reorder the top `top` of an already-ranked list via a deterministic
    /// weighted Efraimidis-Spirakis sample. The remainder keeps its original order after the
    /// weighted head.
    ///
    /// Keys = u^(1/w), w = 1/(i+1)^p: account A may fire on rank-2 while account B fires on rank-1,
    /// so even when both see the same triggers they rarely pick the same one. The seed includes
    /// the slot so the order changes from slot to slot.
    /// </summary>
    public static List<T> WeightedTop<T>(IList<T> ranked, int top, string account, long slot)
    {
        var head = (ranked ?? new List<T>()).ToList();
        // A negative top counts as zero, and top larger than the list is capped at its length.
        int n = Math.Min(Math.Max(0, top), head.Count);
        if (n < 2) return head; // 0/1 candidates = nothing to weight

        uint nameSeed = Seed(account);
        // The slot is spread by a multiplicative constant before the xor, so neighbouring slots
        // give very different pick seeds.
        uint slotSeed = (uint)((unchecked((ulong)slot)) * 2654435761UL);
        uint pickSeed = nameSeed ^ slotSeed;

        var keyed = new List<KeyValuePair<double, T>>();
        for (int i = 0; i < n; i++)
        {
            double w = 1.0 / Math.Pow(i + 1, RankWeightPower); // rank 1 is heaviest
            // The floor keeps the draw above zero so every key stays positive and comparable.
            double draw = Math.Max(1e-12, Unit(pickSeed, (uint)(i + 11)));
            // Key is draw^(rank^p); with p = 1 a draw of 0.8 gives 0.8 at rank 1 and 0.512 at rank
            // 3, so lower ranks need luckier draws to lead.
            keyed.Add(new KeyValuePair<double, T>(Math.Pow(draw, 1.0 / w), head[i]));
        }

        // Weighted head = candidates sorted by descending key. Tail keeps original order.
        return keyed.OrderByDescending(k => k.Key).Select(k => k.Value).Concat(head.Skip(n)).ToList();
    }

    // --- OrderType=Limit refusal detection ---

    /// <summary>
    /// Does this 'Order Refused' reason match the broker's 'Only limit orders are accepted' message?
    /// </summary>
    public static bool OrderTypeRefusal(string reason)
    {
        // Matched as a case-insensitive substring, so any wording around the broker's phrase still
        // counts.
        return !string.IsNullOrEmpty(reason) && reason.IndexOf("Only limit orders are accepted", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>Below this price an order is limit-only.</summary>
    public const double LimitOnlyBelow = 1.0;

    /// <summary>How long a limit-only order rests, in seconds.</summary>
    public const int LimitOnlyRestSeconds = 30;

    /// <summary>How far through the price, in percent, a limit-only exit is placed.</summary>
    public const decimal LimitOnlyExitThroughPercent = 5m;

    // --- LIVE spread gate ---

    /// <summary>5-cent live ceiling for ordinary names.</summary>
    public const double LiveSkipSpreadDollars = 0.05;
    /// <summary>25-cent live ceiling for big names.</summary>
    public const double BigCapSpreadDollars = 0.25;

    /// <summary>How long an order rests on a wide spread, in seconds.</summary>
    public const int WideSpreadRestSeconds = 180;

    /// <summary>
    /// Live spread gate: a live buy against a wide offer turns a small gain into a loss. True when
    /// the spread is within the ≤$0.03 firing line OR unknown (never block on missing data).
    /// </summary>
    public static bool LiveSpreadOk(double? spreadDollars) => !spreadDollars.HasValue || spreadDollars.Value <= 0.03 + 1e-9;

    /// <summary>Live: spread too wide = over 5¢.</summary>
    public static bool LiveTooWide(double? spreadDollars) => spreadDollars.HasValue && spreadDollars.Value > LiveSkipSpreadDollars + 1e-9;

    /// <summary>
    /// The wording says 5 cents, matching LiveTooWide; keep both in step if the ceiling changes.
    /// </summary>
    public static string TooWideLine(string symbol, bool isShort = false)
        => "I'm skipping " + (isShort ? "shorting " : "buying ") + symbol + " - the spread is over 5 cents.";

    /// <summary>Big names: a spread up to 25¢ is accepted, or an unknown one.</summary>
    public static bool BigCapSpreadOk(double? spreadDollars) => !spreadDollars.HasValue || spreadDollars.Value <= BigCapSpreadDollars + 1e-9;

    /// <summary>
    /// The wording says 25 cents, matching BigCapSpreadOk.
    /// </summary>
    public static string BigCapTooWideLine(string symbol, bool isShort = false)
        => "I'm skipping " + (isShort ? "shorting " : "buying ") + symbol + " - even for a big name the spread is over 25 cents.";

    // --- Spread discipline ---

    /// <summary>
    /// Over a 3¢ spread a buy never goes at market and may rest at the bid; a short goes on the offer.
    /// </summary>
    public static string WideLine(string symbol, bool restingAtBid, bool isShort = false)
    {
        // Only a buy may say it rests at the bid; a short always reads as placed on the offer.
        if (!isShort) return "I didn't get in " + symbol + " at market because the spread is over 3 cents." + (restingAtBid ? " I'm trying to get in on the bid." : "");
        return "The spread on " + symbol + " is over 3 cents, so I'm shorting it on the offer, not at market.";
    }

    // --- Live price and volume floor ---

    /// <summary>Below this price, no live trade may fire.</summary>
    public const double LiveMinPrice = 2.0;

    /// <summary>Below this many shares traded today, no live trade may fire.</summary>
    public const double LiveMinVolume = 500000.0;

    /// <summary>The widest spread, in percent of the price, for a live trade.</summary>
    public const double LiveMaxSpreadPercent = 0.4;

    /// <summary>
    /// Why a name is too thin for a live trade, or null when it is fine: under the price floor, or
    /// a known volume today under the volume floor.
    /// </summary>
    public static string TooThinForLive(double price, double? volumeToday, double? spreadPercent)
    {
        // A zero or negative price means no quote and is not treated as under the floor.
        if (price > 0 && price < LiveMinPrice) return "under $" + LiveMinPrice.ToString("0") + " a share";
        // Unknown or zero volume never blocks, so an empty feed does not stop live trading;
        // spreadPercent is not checked here.
        if (volumeToday.HasValue && volumeToday.Value > 0 && volumeToday.Value < LiveMinVolume) return "under 500,000 shares traded today";
        return null;
    }
}
