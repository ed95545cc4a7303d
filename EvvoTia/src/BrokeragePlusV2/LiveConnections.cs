using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A live (non-SIM) broker this work window expected to be connected and whose link has
    /// gone.
    /// </summary>
    public sealed class LiveDrop
    {
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// When the disconnect happened.
        /// </summary>
        public DateTime DroppedAt { get; set; }
        public int Positions { get; set; }
        public int WorkingOrders { get; set; }
        public int MoneyMachineSessions { get; set; }

        /// <summary>
        /// True when this was the connection the window opened with and it never came up at
        /// all.
        /// </summary>
        public bool AtStartup { get; set; }

        /// <summary>
        /// True when the broker is being asked to reconnect on its own, on a doubling pause.
        /// </summary>
        public bool AutoRetry { get; set; }

        /// <summary>
        /// How many retries have gone by without the broker coming back. Only the
        /// next pause depends on it.
        /// </summary>
        public int FailedAttempts { get; set; }

        /// <summary>
        /// When the last attempt ended, in UTC, which is what the next pause is
        /// measured from.
        /// </summary>
        public DateTime LastAttemptUtc { get; set; }

        /// <summary>
        /// True when the drop needs the user to sign in again before it can reconnect.
        /// </summary>
        public bool NeedsSignIn { get; set; }

        /// <summary>
        /// True while the drop is not yet confirmed and is kept out of the band.
        /// </summary>
        public bool Pending { get; set; }

        /// <summary>When the drop became pending, in UTC.</summary>
        public DateTime PendingSinceUtc { get; set; }

        /// <summary>
        /// The symbols of the positions held on the broker when the link went, so the
        /// narration can name them.
        /// </summary>
        public List<string> Symbols { get; set; } = new List<string>();

        /// <summary>
        /// True when the broker did not come back after the new trading day.
        /// </summary>
        public bool FromRollOver { get; set; }
    }

    /// <summary>
    /// The live brokers that were lost this session, keyed by their code.
    /// </summary>
    public sealed class LiveDropBook
    {
        public LiveDrop Dropped(LiveDrop drop)
        {
            // A drop without a code cannot be keyed and is ignored; null is returned so the caller
            // knows nothing was recorded.
            if (string.IsNullOrEmpty(drop?.Code)) return null;
            lock (_drops)
            {
                // The first recorded drop for a code wins; a repeat report returns the existing
                // entry so its DroppedAt, retry count and flags are kept.
                if (_drops.TryGetValue(drop.Code, out LiveDrop already)) return already;
                _drops[drop.Code] = drop;
                return drop;
            }
        }

        /// <summary>
        /// Returns the removed drop, or null when the code was not down, so the caller can tell a
        /// real recovery from a no-op.
        /// </summary>
        public LiveDrop Cleared(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            lock (_drops)
            {
                if (!_drops.TryGetValue(code, out LiveDrop drop)) return null;
                _drops.Remove(code);
                return drop;
            }
        }

        public bool IsDown(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            lock (_drops) return _drops.ContainsKey(code);
        }

        public LiveDrop Get(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            lock (_drops) return _drops.TryGetValue(code, out LiveDrop drop) ? drop : null;
        }

        public List<LiveDrop> All
        {
            get
            {
                // Oldest drop first; ties on the same time fall back to ordinal code order so the
                // list is stable across calls.
                lock (_drops)
                    return _drops.Values
                        .OrderBy(d => d.DroppedAt)
                        .ThenBy(d => d.Code, StringComparer.Ordinal)
                        .ToList();
            }
        }

        /// <summary>
        /// Built from All, so codes come in drop order and the lock is taken once inside All.
        /// </summary>
        public List<string> Codes { get { return All.Select(d => d.Code).ToList(); } }
        public int Count { get { lock (_drops) return _drops.Count; } }

        readonly Dictionary<string, LiveDrop> _drops = new Dictionary<string, LiveDrop>();
    }

    public static class LiveConnections
    {
        /// <summary>
        /// Why a deliberate action cannot send an order, as one sentence to say where the
        /// action was refused. Null when the broker is connected; "no broker" when there is
        /// no account to send to.
        /// </summary>
        public static string WhyCannotSend(string brokerName, bool hasBroker, bool connected, bool reconnecting)
        {
            // Order matters: no broker is reported even if the other flags say connected.
            if (!hasBroker) return "the account has no broker";
            if (connected) return null;
            return (string.IsNullOrEmpty(brokerName) ? "the broker" : brokerName)
                + " is not connected" + (reconnecting ? " (reconnecting)" : "") + " - nothing was sent";
        }

        /// <summary>
        /// The pause between automatic reconnects doubles from ten seconds and is capped at
        /// five minutes: ten, twenty, forty, eighty, one hundred sixty, then every five
        /// minutes from the fifth failure on.
        /// </summary>
        public const double FirstRetrySeconds = 10;
        public const double LongestRetrySeconds = 300;

        public static double RetryDelaySeconds(int failedAttempts)
        {
            // Example: 0 failures gives 10s, 1 gives 20s, 2 gives 40s, 3 gives 80s, 4 gives 160s;
            // negative counts are treated as none.
            if (failedAttempts <= 0) return FirstRetrySeconds;
            // From five failures on, 10·2^5 would be 320s, so the cap is returned directly at
            // 300s.
            if (failedAttempts >= 5) return LongestRetrySeconds;
            return Math.Min(LongestRetrySeconds, FirstRetrySeconds * Math.Pow(2, failedAttempts));
        }

        /// <summary>
        /// True when an automatic reconnect for this broker may be begun. Never while it is
        /// already connecting or needs a sign-in.
        /// </summary>
        public static bool RetryDue(LiveDrop drop, bool connecting, System.DateTime nowUtc)
        {
            // A broker already connecting is left alone so a second attempt never overlaps the
            // first.
            if (drop == null || !drop.AutoRetry || drop.NeedsSignIn || connecting) return false;
            // Measured from when the last attempt ended.
            return (nowUtc - drop.LastAttemptUtc).TotalSeconds >= RetryDelaySeconds(drop.FailedAttempts);
        }

        /// <summary>
        /// The comma-separated list of codes to reconnect. Connected brokers come first,
        /// then the dropped ones; blanks and duplicates are left out.
        /// </summary>
        public static string ReconnectList(IEnumerable<string> connectedCodes, IEnumerable<string> droppedCodes)
        {
            List<string> addressed = new List<string>();
            // Null lists count as empty; connected codes are walked first so they keep their place
            // ahead of dropped ones.
            foreach (string raw in (connectedCodes ?? Enumerable.Empty<string>()).Concat(droppedCodes ?? Enumerable.Empty<string>()))
            {
                string code = raw?.Trim();
                // Codes are trimmed before the duplicate check, so " ABC" and "ABC" count once;
                // the match is case-sensitive.
                if (string.IsNullOrEmpty(code) || addressed.Contains(code)) continue;
                addressed.Add(code);
            }
            return string.Join(",", addressed);
        }

        /// <summary>
        /// What a dropped broker was being used for when the link went, as short noun
        /// phrases joined into one. Null when there was nothing to hold.
        /// </summary>
        public static string Held(LiveDrop drop)
        {
            if (drop == null) return null;
            List<string> holds = new List<string>();
            if (drop.Positions > 0)
            {
                // Name up to three of the symbols held.
                var named = (drop.Symbols ?? new List<string>()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
                string which = named.Count == 0
                    ? ""
                    : " (" + string.Join(", ", named.Take(3)) + (named.Count > 3 ? ", …" : "") + ")";
                // Example: 5 positions in AAPL, MSFT, TSLA, NVDA gives "5 positions (AAPL, MSFT,
                // TSLA, …)".
                holds.Add(Count(drop.Positions, "position") + which);
            }
            if (drop.WorkingOrders > 0) holds.Add(Count(drop.WorkingOrders, "working order"));
            if (drop.MoneyMachineSessions > 0)
                holds.Add(drop.MoneyMachineSessions == 1 ? "a Money Machine session" : drop.MoneyMachineSessions + " Money Machine sessions");
            if (holds.Count == 0) return null;
            if (holds.Count == 1) return holds[0];
            // Example: "2 positions, 1 working order and a Money Machine session"; two items join
            // with " and " only.
            return string.Join(", ", holds.Take(holds.Count - 1)) + " and " + holds[holds.Count - 1];
        }

        /// <summary>
        /// What the band may show right now: ordinary drops only. Pending entries stay
        /// invisible until their own grace expires.
        /// </summary>
        public static List<LiveDrop> Shown(IEnumerable<LiveDrop> drops)
        {
            return (drops ?? Enumerable.Empty<LiveDrop>()).Where(d => d != null && !d.Pending).ToList();
        }

        /// <summary>
        /// True when a pending drop has outlived its grace without recovering.
        /// </summary>
        public static bool PendingOver(LiveDrop drop, bool connecting, System.DateTime nowUtc)
        {
            // A recovery attempt still running past the grace is not a loss yet.
            if (drop == null || !drop.Pending || connecting) return false;
            // Example: pending since 10:00:00 UTC, the loss becomes real at 10:00:45 unless a
            // connect is still running.
            return (nowUtc - drop.PendingSinceUtc).TotalSeconds >= PendingGraceSeconds;
        }

        /// <summary>How long an unexplained empty snapshot may stand before the loss is real.</summary>
        public const double PendingGraceSeconds = 45;

        public static string DownText(LiveDrop drop)
        {
            if (drop == null) return "";
            string held = Held(drop);
            // Roll-over takes precedence over startup, which takes precedence over an ordinary
            // drop.
            return "LIVE BROKER DOWN: " + drop.Name + (drop.FromRollOver ? " did not come back after the new trading day"
                : drop.AtStartup ? " did not reconnect at startup"
                : " disconnected without being asked to")
                + (held == null ? "" : ", holding " + held)
                + ". Nothing will be sent to it until it is connected again.";
        }

        /// <summary>
        /// The band under the toolbar, one line.
        /// </summary>
        public static string BandText(LiveDrop drop, bool reconnecting)
        {
            if (drop == null) return null;
            // Falls back to the code when the broker has no display name.
            string name = string.IsNullOrEmpty(drop.Name) ? drop.Code : drop.Name;
            // DroppedAt is formatted as stored, without conversion, unlike the next-retry time in
            // BandDetail which is turned from UTC to local.
            return name + (drop.AtStartup ? " did not reconnect at " : " disconnected at ")
                + drop.DroppedAt.ToString("h:mm tt") + " · "
                + (reconnecting ? "reconnecting…"
                   : drop.NeedsSignIn ? "sign in to reconnect"
                   : drop.AutoRetry ? "nothing is sent until it is back"
                   : "nothing is being sent to it");
        }

        public static string BandButton(LiveDrop drop, bool reconnecting)
        {
            // An attempt in progress overrides the sign-in state, so the button never offers
            // sign-in while connecting.
            if (reconnecting) return "Reconnecting…";
            return drop?.NeedsSignIn == true ? "Sign in" : "Reconnect now";
        }

        /// <summary>
        /// The click-through panel. It states the loss, what TI Pro was holding on it, what
        /// still works, and that nothing from TI Pro touches the broker until it returns.
        /// </summary>
        public static string BandDetail(LiveDrop drop)
        {
            if (drop == null) return null;
            string name = string.IsNullOrEmpty(drop.Name) ? drop.Code : drop.Name;
            string held = Held(drop);
            return name
                + (drop.AtStartup ? " did not reconnect when TI Pro started, at "
                    : " dropped at ")
                + drop.DroppedAt.ToString("h:mm:ss tt") + "."
                + (held == null ? "" : " TI Pro was showing " + held + " on it.")
                + " Orders resting at " + name + " itself still work there. Nothing new goes to it until it is back: TI Pro's trailing stops, profit takes and Money Machine entries and exits wait, and every order button says it was not sent."
                + (drop.NeedsSignIn
                    ? " " + name + " needs you to sign in again; TI Pro will not open the sign-in page by itself."
                    : !drop.AutoRetry
                        ? " TI Pro does not reconnect " + name + " by itself; use Reconnect now."
                        : " TI Pro is asking for it back by itself"
                            + (drop.FailedAttempts <= 0
                                ? ""
                                : " (" + drop.FailedAttempts + (drop.FailedAttempts == 1 ? " try" : " tries")
                                    + " so far, next " + At(drop.LastAttemptUtc.AddSeconds(RetryDelaySeconds(drop.FailedAttempts)).ToLocalTime()) + ")")
                            + ".")
                + " To make this go away without reconnecting, disconnect " + name + " on purpose from the connection menu.";
        }

        static string At(DateTime local)
        {
            return local.ToString("h:mm:ss tt");
        }

        static string Count(int n, string noun)
        {
            return n + " " + noun + (n == 1 ? "" : "s");
        }
    }
}
