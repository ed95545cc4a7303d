using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The ledger of exits TradeWave decided to send during a broker outage.
    ///
    /// When an exit's sell is refused because nothing is connected, the
    /// decision is already made: the intent is held against the position
    /// while the broker is down. Once the broker is up again, a young intent
    /// is sent late; an older one is rebased, sent past max loss, skipped or
    /// suppressed depending on its kind.
    ///
    /// Nothing here is broker truth. It is time-bounded intent.
    /// </summary>
    public sealed class OutageExitBook
    {
        /// <summary>The age, in seconds, after which a refused exit is no longer
        /// sent late.</summary>
        public const double MaxAgeSeconds = 300;

        /// <summary>How long after the broker returns the intent waits to be
        /// reconfirmed against the price before it is dropped.</summary>
        public const double ReconfirmSeconds = 30;

        readonly Dictionary<string, RefusedExit> _refused =
            new Dictionary<string, RefusedExit>();

        /// <summary>
        /// Starts as up, so the first call with brokerUp true does not count as a reconnect and
        /// leaves _brokerUpSinceUtc at MinValue.
        /// </summary>
        bool _brokerUp = true;
        // When the broker came back: whatever is still here then could not be
        // sent in the window it came back in, so the next sweep reconfirms it.
        DateTime _brokerUpSinceUtc = DateTime.MinValue;

        public int Count { get { return _refused.Count; } }

        public IReadOnlyList<RefusedExit> All
        {
            // A snapshot copy, so callers can enumerate it while the book changes.
            get { return _refused.Values.ToList(); }
        }

        // One entry per symbol and exit; a max-loss exit shares the entry of
        // the protective stop, so only one of them is held per position.
        static string Key(string symbol, OutageExitKind kind)
        {
            // Folding MaxLoss into ProtectiveStop means a max-loss fire finds and ages the same
            // entry as the stop it replaced.
            return symbol + "|" + (kind == OutageExitKind.MaxLoss
                ? OutageExitKind.ProtectiveStop : kind);
        }

        /// <summary>The open book entry for this position and exit, or null.</summary>
        public RefusedExit Find(string symbol, OutageExitKind kind)
        {
            RefusedExit refused;
            return _refused.TryGetValue(Key(symbol, kind), out refused) ? refused : null;
        }

        /// <summary>
        /// An exit of <paramref name="kind"/> on <paramref name="symbol"/> has
        /// fired. If the broker is not up the entry is opened or stays open.
        /// If the broker is up the entry's age decides what happens to it.
        /// </summary>
        public OutageExitVerdict Fired(
            string symbol,
            OutageExitKind kind,
            bool brokerUp,
            DateTime nowUtc,
            double price,
            double? level,
            out RefusedExit refused,
            bool pastMaxLoss = false)
        {
            NoteBroker(brokerUp, nowUtc);
            string key = Key(symbol, kind);
            // A max-loss fire reads the protective stop's entry, so the entry's own Kind can
            // differ from kind; the switch below goes by kind.
            _refused.TryGetValue(key, out refused);

            if (!brokerUp)
            {
                if (refused == null)
                {
                    refused = new RefusedExit
                    {
                        Symbol = symbol,
                        Kind = kind,
                        FirstRefusedUtc = nowUtc,
                        Price = price,
                        Level = level
                    };
                    _refused[key] = refused;
                }
                refused.LastFiredUtc = nowUtc;
                // While the broker is down a suppressed entry stays suppressed; only Sweep ends
                // it, after the broker is back.
                return refused.Suppressed
                    ? OutageExitVerdict.Suppress
                    : OutageExitVerdict.Hold;
            }

            // With no held entry there is nothing late about this exit, so it goes out as a normal
            // send.
            if (refused == null)
                return OutageExitVerdict.Send;
            if (refused.Suppressed)
            {
                refused.LastFiredUtc = nowUtc;
                return OutageExitVerdict.Suppress;
            }
            // The age runs from the first refusal, not the last fire, so re-firing during the
            // outage never makes an entry younger. At exactly MaxAgeSeconds (300 s) it is still
            // sent late.
            if ((nowUtc - refused.FirstRefusedUtc).TotalSeconds <= MaxAgeSeconds)
            {
                _refused.Remove(key);
                return OutageExitVerdict.SendLate;
            }

            switch (kind)
            {
                case OutageExitKind.ProtectiveStop:
                case OutageExitKind.TrailingStop:
                case OutageExitKind.MaxLoss:
                    _refused.Remove(key);
                    // A stop entry becomes SendPastMaxLoss when the caller says the loss is
                    // already past max loss, or when it fired as MaxLoss; otherwise the stop is
                    // rebased on the current price.
                    return pastMaxLoss || kind == OutageExitKind.MaxLoss
                        ? OutageExitVerdict.SendPastMaxLoss
                        : OutageExitVerdict.RebaseStop;
                case OutageExitKind.ProfitTake:
                    _refused.Remove(key);
                    return OutageExitVerdict.SkipLevel;
                // Suppressed entries stay in the book so that later fires keep returning Suppress
                // until Sweep drops them.
                default:
                    // Time decay, race ranking: a judgement formed over a day
                    // of price does not survive a reconnect unchecked.
                    refused.Suppressed = true;
                    refused.LastFiredUtc = nowUtc;
                    return OutageExitVerdict.Suppress;
            }
        }

        /// <summary>
        /// Drops entries whose position has gone, suppressed entries that have
        /// not fired for <see cref="ReconfirmSeconds"/>, and entries that have
        /// not fired again since the broker came back
        /// <see cref="ReconfirmSeconds"/> ago.
        /// </summary>
        public List<KeyValuePair<RefusedExit, OutageExitDropped>> Sweep(
            bool brokerUp,
            DateTime nowUtc,
            Func<string, bool> stillHeld)
        {
            NoteBroker(brokerUp, nowUtc);
            var dropped = new List<KeyValuePair<RefusedExit, OutageExitDropped>>();
            // Iterates over a copy because entries are removed from the dictionary inside the
            // loop.
            foreach (var pair in _refused.ToList())
            {
                RefusedExit refused = pair.Value;
                OutageExitDropped? why = null;
                // Position checks come first and apply even while the broker is down; a null
                // stillHeld skips this check entirely.
                if (stillHeld != null && !stillHeld(refused.Symbol))
                {
                    why = OutageExitDropped.PositionGone;
                }
                else if (brokerUp)
                {
                    if (refused.Suppressed)
                    {
                        // A suppressed entry is dropped once it has gone quiet for 30 s; each fire
                        // resets LastFiredUtc and so pushes this back.
                        if ((nowUtc - refused.LastFiredUtc).TotalSeconds >= ReconfirmSeconds)
                            why = OutageExitDropped.EpisodeOver;
                    }
                    else if ((nowUtc - _brokerUpSinceUtc).TotalSeconds >= ReconfirmSeconds
                        && refused.LastFiredUtc < _brokerUpSinceUtc)
                    {
                        why = OutageExitDropped.NoLongerApplies;
                    }
                }
                if (why == null)
                    continue;

                _refused.Remove(pair.Key);
                dropped.Add(new KeyValuePair<RefusedExit, OutageExitDropped>(refused, why.Value));
            }
            return dropped;
        }

        public void Clear()
        {
            _refused.Clear();
            _brokerUp = true;
            _brokerUpSinceUtc = DateTime.MinValue;
        }

        void NoteBroker(bool brokerUp, DateTime nowUtc)
        {
            // Only a down-to-up change moves the timestamp; repeated up calls keep the first
            // return time, so ReconfirmSeconds is counted from the reconnect.
            if (brokerUp && !_brokerUp)
                _brokerUpSinceUtc = nowUtc;
            _brokerUp = brokerUp;
        }

        /// <summary>
        /// Which protective line an exit is measured against: the forced stop
        /// if the price is through it, otherwise the stop if the price is
        /// through it, and otherwise the max-loss backstop.
        /// </summary>
        public static OutageExitKind ProtectiveExit(
            bool isShort,
            double price,
            double? stop,
            double? forcedStop,
            out double? level)
        {
            // Lines that are missing, zero or negative never count as crossed. A long is through
            // at or below the line, a short at or above it.
            Func<double?, bool> through = line =>
                line.HasValue && line.Value > 0
                    ? (isShort ? price >= line.Value : price <= line.Value)
                    : false;
            // The forced stop wins when both are crossed; with neither crossed, level is null and
            // the exit counts as MaxLoss.
            level = through(forcedStop) ? forcedStop : (through(stop) ? stop : (double?)null);
            return level.HasValue ? OutageExitKind.ProtectiveStop : OutageExitKind.MaxLoss;
        }

        /// <summary>
        /// What is left of the max-loss budget once the loss the outage has
        /// already cost is deducted.
        /// </summary>
        public static decimal MaxLossLeft(decimal maxLoss, decimal lostNow)
        {
            // A zero or negative budget means no budget, and the result is 0.
            if (maxLoss <= 0)
                return 0;
            // A negative lostNow (a gain) is treated as no loss, so the budget never grows above
            // maxLoss.
            decimal left = maxLoss - Math.Max(0, lostNow);
            // The floor is one cent rather than zero, so a spent budget still gives a positive
            // limit. Example: maxLoss 100, lostNow 120 gives 0.01; lostNow 40 gives 60.
            return left <= 0.01m ? 0.01m : left;
        }

        public static string KindText(OutageExitKind kind)
        {
            switch (kind)
            {
                case OutageExitKind.ProtectiveStop: return "protective stop";
                case OutageExitKind.TrailingStop: return "trailing stop";
                case OutageExitKind.ProfitTake: return "profit take";
                case OutageExitKind.TimeDecay: return "time decay exit";
                case OutageExitKind.RaceRanking: return "race ranking exit";
                case OutageExitKind.MaxLoss: return "max loss exit";
                default: return "TradeWave exit";
            }
        }

        static string At(RefusedExit refused)
        {
            // Stored times are UTC; messages show local time.
            return refused.FirstRefusedUtc.ToLocalTime().ToString("h:mm:ss tt");
        }

        static string Line(RefusedExit refused)
        {
            // A missing or non-positive level leaves " at ..." out of the message.
            return refused.Level.HasValue && refused.Level.Value > 0
                ? " at " + refused.Level.Value.ToString("0.00##")
                : "";
        }

        public static string HeldText(RefusedExit refused, string brokerName)
        {
            return refused.Symbol + " " + KindText(refused.Kind) + Line(refused)
                + " hit (last " + refused.Price.ToString("0.00##")
                + ") - NOT sent, " + brokerName + " is not connected."
                + " The position stays open under its stops; when " + brokerName
                + " is back the exit goes out if it still applies on the price then.";
        }

        public static string SendLateText(RefusedExit refused, double price)
        {
            return refused.Symbol + " " + KindText(refused.Kind) + Line(refused)
                + " refused at " + At(refused)
                + " while the broker was down still applies (last "
                + price.ToString("0.00##") + ") - sending the exit now.";
        }

        public static string RebaseText(RefusedExit refused, double price)
        {
            return refused.Symbol + " " + KindText(refused.Kind) + Line(refused)
                + " fired at " + At(refused)
                + " while the broker was down and the price is still through it (last "
                + price.ToString("0.00##") + "). NOT sent: it is older than "
                + (MaxAgeSeconds / 60).ToString("0") + " minutes. Kept and stopped from "
                + price.ToString("0.00##") + " now - exit it by hand if you want out.";
        }

        public static string MaxLossLateText(
            RefusedExit refused, string brokerName, decimal maxLoss, decimal lost, DateTime nowUtc)
        {
            return refused.Symbol + " exited at the " + maxLoss.ToString("C") + " max loss: "
                + brokerName + " was down "
                + Math.Max(1, (int)Math.Round((nowUtc - refused.FirstRefusedUtc).TotalMinutes))
                    .ToString(CultureInfo.CurrentCulture)
                + " min (since " + At(refused) + "), and it was down " + lost.ToString("C")
                + " when it came back.";
        }

        public static string SkipLevelText(RefusedExit refused)
        {
            return refused.Symbol + " profit take" + Line(refused)
                + " refused at " + At(refused) + " while the broker was down is older than "
                + (MaxAgeSeconds / 60).ToString("0") + " minutes - that level is passed over, nothing sold.";
        }

        public static string SuppressText(RefusedExit refused)
        {
            return refused.Symbol + " " + KindText(refused.Kind) + " refused at "
                + At(refused) + " while the broker was down is older than "
                + (MaxAgeSeconds / 60).ToString("0") + " minutes - not sent. The position stays on its stops.";
        }

        public static string DroppedText(RefusedExit refused, OutageExitDropped why)
        {
            switch (why)
            {
                case OutageExitDropped.NoLongerApplies:
                    return refused.Symbol + " " + KindText(refused.Kind) + Line(refused)
                        + " refused at " + At(refused)
                        + " no longer applies on the price now - nothing sent, still managed"
                        + (refused.Kind == OutageExitKind.ProtectiveStop
                            || refused.Kind == OutageExitKind.TrailingStop
                            || refused.Kind == OutageExitKind.MaxLoss
                                ? " with its original stop." : " as before.");
                case OutageExitDropped.PositionGone:
                    return refused.Symbol + " " + KindText(refused.Kind) + " refused at "
                        + At(refused) + " is dropped - the session no longer holds the position.";
                // EpisodeOver returns null, so callers must expect no text for it.
                default:
                    return null;
            }
        }
    }
}
