/*
 * Keeps one market snapshot subscription alive for the momentum cards and turns its pushes into
 * MarketMomentum readings. Owners register through Want: the feed starts while any owner wants it
 * and stops when the last one leaves, unless HoldForTimo keeps it running. Start, a 20-second
 * watchdog and the push handler share static timestamps; when the time since the later of
 * subscribing and the last push passes the FeedBackoff cutoff, the feed is detached and placed
 * again. Parsed readings become Latest on the network thread, while Updated and Empty are raised
 * on the captured UI dispatcher.
 */
using System;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    // One window of market breadth: the share of stocks up and down, and the new highs and lows.
    public sealed class MomentumWindow
    {
        public double BullishPercent;       // 0-100
        public double BearishPercent;
        public int NewHighs;                // absolute counts
        public int NewLows;
        /// <summary>
        /// True when either count is positive; a window whose counts were both missing reads the
        /// same as one with genuine zeros.
        /// </summary>
        public bool HasCounts => NewHighs > 0 || NewLows > 0;
    }

    public sealed class MarketMomentum
    {
        public DateTime AsOf;               // when the server computed it, in local time
        public string MarketState;
        public MomentumWindow Session;
        public MomentumWindow Last15m;
        public MomentumWindow Last5m;
        /// <summary>
        /// Stamped when the object is created, which for a real reading is when its push was
        /// parsed; FromCurrentSubscription compares it with the subscription time.
        /// </summary>
        public DateTime Received = DateTime.Now;
        /// <summary>
        /// Reading always sets this false; DropSampleIfShowing treats a Latest with it true as
        /// sample figures to discard.
        /// </summary>
        public bool Sample;
    }

    // The market snapshot subscription behind the momentum card, with a watchdog that replaces it when it goes quiet.
    internal static class MomentumFeed
    {
        /// <summary>
        /// Base interval; both the overdue cutoff and IntervalSeconds derive from it.
        /// </summary>
        static readonly TimeSpan Every = TimeSpan.FromMinutes(1);
        // When the subscription was placed, and when the last push arrived.
        static DateTime _subscribedAt = DateTime.MinValue;
        /// <summary>
        /// MinValue means no push since the last reset.
        /// </summary>
        static DateTime _lastPush = DateTime.MinValue;
        /// <summary>
        /// Null whenever no subscription is live, including after a failed subscribe, and most
        /// checks use it as the running flag.
        /// </summary>
        static CyleNia.TIProData.MarketSnapshotFeedManager _feed;
        static CyleNia.TIProData.Interfaces.IConnectionMaster _feedConnection;   // the one the feed was built on
        /// <summary>
        /// Captured from the thread that calls Start, and captured again if that dispatcher is
        /// shutting down.
        /// </summary>
        static Dispatcher _ui;                               // every event arrives on the network's thread

        // THE LAST COMPLETE FIGURES, OR NOTHING.
        public static MarketMomentum Latest { get; private set; }
        internal static string MarketState { get; private set; }
        /// <summary>
        /// Case-insensitive; a null or any other state reads as not open.
        /// </summary>
        internal static bool MarketIsOpen => "open".Equals(MarketState, StringComparison.OrdinalIgnoreCase);
        static readonly TimeSpan WatchdogEvery = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Moves only when a push yields a reading, never on keepalives.
        /// </summary>
        static DateTime _lastData = DateTime.MinValue;
        public static double IntervalSeconds => Every.TotalSeconds;
        public static event Action<MarketMomentum> Updated;
        // A push arrived and there was nothing usable in it.
        public static event Action Empty;

        // The feed's own voice, for the board's log.
        internal static event Action<string> Note;

        // How long since the last data-bearing push (or since subscribing, if none has come yet).
        internal static double WithoutBarsSeconds
        {
            get
            {
                // The later time wins, so a new subscription restarts the clock: data 90 s ago and
                // a subscribe 30 s ago gives 30.
                DateTime since = _lastData > _subscribedAt ? _lastData : _subscribedAt;
                // When both are MinValue, as right after a reset, this returns 0 instead of a huge
                // span.
                return DateTime.MinValue == since ? 0 : (DateTime.Now - since).TotalSeconds;
            }
        }

        // Returns true ONLY when a sample was showing and has been dropped.
        static bool DropSampleIfShowing()
        {
            // A null Latest and a real reading both return false.
            if (Latest?.Sample != true) { return false; }
            Latest = null;
            Note?.Invoke("[Momentum] the real feed has answered, so the sample figures are gone");
            return true;
        }

        // Whether a reading is the current subscription's or a survivor of a superseded one.
        internal static bool FromCurrentSubscription(MarketMomentum reading)
            => reading == null || reading.Received >= _subscribedAt;

        /// <summary>
        /// True while a feed object exists, or once any push has arrived since the last reset.
        /// </summary>
        internal static bool EverSubscribed => null != _feed || DateTime.MinValue != _lastPush;

        // How long since a push last arrived, whatever it carried.
        internal static double SilentSeconds
        {
            get
            {
                // Same rule as WithoutBarsSeconds, except that here keepalive pushes also reset
                // the clock.
                DateTime since = _lastPush > _subscribedAt ? _lastPush : _subscribedAt;
                return DateTime.MinValue == since ? 0 : (DateTime.Now - since).TotalSeconds;
            }
        }

        /// <summary>
        /// The cutoff at zero failed recoveries, used by Start and the heartbeat and push notes;
        /// the watchdog instead passes the live failure count.
        /// </summary>
        static double OverdueSeconds => FeedBackoff.OverdueAfter(0, Every.TotalSeconds);

        static double OverdueAfter(int failedRecoveries) => FeedBackoff.OverdueAfter(failedRecoveries, Every.TotalSeconds);
        static DispatcherTimer _watchdog;
        static bool _saidArrived;      // one line when the first real reading lands
        static bool _saidWaiting;      // one line while there is no connection
        static bool _wantFeed;         // the board is on screen somewhere
        // Every owner of a card: the feed runs while any of them wants it.
        static readonly System.Collections.Generic.HashSet<object> _wanters = new System.Collections.Generic.HashSet<object>();
        /// <summary>
        /// Per-subscription counts, zeroed by ResetCounters.
        /// </summary>
        static int _beats, _pushes;
        /// <summary>
        /// Raised by each watchdog replacement and zeroed by any push, so it counts consecutive
        /// failures.
        /// </summary>
        static int _failedRecoveries;
        static int _readings;       // pushes that carried data - the rest were renewals and keepalives
        static bool _saidKeepalive; // once per feed: a push with nothing in it, kept the card going
        /// <summary>
        /// A push does not zero this one, so Tally reports every resubscribe since the last reset.
        /// </summary>
        static int _attempts;
        /// <summary>
        /// Not reset anywhere here, so Say speaks at most three times for the life of the process.
        /// </summary>
        static int _complaints;
        /// <summary>
        /// While set, Stop leaves a running feed in place.
        /// </summary>
        static bool _timoHolds;

        /// <summary>
        /// For example 12 pushes, 9 with data and 3 beats gives "12 pushes (9 with data), 3 beats";
        /// the resubscribe part appears only when attempts is positive.
        /// </summary>
        static string Tally
            => _pushes + " pushes (" + _readings + " with data), " + _beats + " beats"
            + (_attempts > 0 ? ", " + _attempts + " resubscribes" : "");

        /// <summary>
        /// Clears per-subscription state, including the subscription time and recorded connection;
        /// callers either subscribe right after it or have just detached the feed. _saidArrived and
        /// _complaints are left alone.
        /// </summary>
        static void ResetCounters()
        {
            _beats = 0;
            _pushes = 0;
            _readings = 0;
            _lastPush = DateTime.MinValue;
            _lastData = DateTime.MinValue;
            _subscribedAt = DateTime.MinValue;
            _feedConnection = null;
            _saidKeepalive = false;
            _failedRecoveries = 0;
            _attempts = 0;
            _saidWaiting = false;
        }

        // At most three of these are said.
        static void Say(string what, string json = null)
        {
            if (_complaints >= 3) { return; }
            _complaints++;
            string tail = "";
            if (!string.IsNullOrEmpty(json))
            {
                // JSON longer than 300 characters is cut to its first 300 plus an ellipsis.
                tail = " | " + (json.Length > 300 ? json.Substring(0, 300) + "..." : json);
            }
            Note?.Invoke("[Momentum] " + what + tail);
        }

        /// <summary>
        /// The HashSet makes repeated calls for the same owner harmless. Any remaining owner leads
        /// to Start, which also rebuilds a feed on a changed connection; no owners leads to Stop.
        /// </summary>
        internal static void Want(object owner, bool wanted, CyleNia.TIProData.Interfaces.IConnectionMaster connection = null)
        {
            if (null == owner) { return; }
            if (wanted) { _wanters.Add(owner); } else { _wanters.Remove(owner); }
            if (_wanters.Count > 0) { Start(connection); return; }
            Stop();
        }

        public static void Start(CyleNia.TIProData.Interfaces.IConnectionMaster connection = null)
        {
            // A shut-down dispatcher is replaced by the current thread's, so UI events never queue
            // to a dead one.
            if (null == _ui || _ui.HasShutdownStarted || _ui.HasShutdownFinished) { _ui = Dispatcher.CurrentDispatcher; }

            // The first start with a connection: clean counters, then subscribe.
            if (null != connection && null == _feed)
            {
                ResetCounters();
                PlaceSubscription(connection, "subscribing - market snapshot feed");
                return;
            }

            if (null != _feed)
            {
                // Without a new connection, a resubscribe reuses the one the feed was built on.
                CyleNia.TIProData.Interfaces.IConnectionMaster on = connection ?? _feedConnection;
                // Counts as moved only when a non-null connection differs by reference from the
                // recorded one.
                bool moved = null != connection && !ReferenceEquals(connection, _feedConnection);
                // Uses the base cutoff, not the backed-off one, so Start can resubscribe sooner
                // than the watchdog would.
                bool silence = SilentSeconds > OverdueSeconds;
                if (moved)
                {
                    Note?.Invoke("[Momentum] the running feed was built on a DIFFERENT connection ("
                        + Tally + ") - resubscribing on this one");
                    // Detaching before the reset stops the old feed's events from reaching the
                    // fresh counters.
                    DetachFeed();
                    ResetCounters();
                    PlaceSubscription(on, "resubscribing - a new connection");
                }
                else if (silence && null != on)
                {
                    Note?.Invoke("[Momentum] Start found a feed silent for " + SilentSeconds.ToString("F0")
                        + " s (subscribed " + (DateTime.MinValue == _subscribedAt ? "?" : _subscribedAt.ToString("HH:mm:ss"))
                        + ", last push " + (DateTime.MinValue == _lastPush ? "never" : _lastPush.ToString("HH:mm:ss")) + ", " + Tally
                        + ") - resubscribing rather than waiting for the watchdog");
                    DetachFeed();
                    ResetCounters();
                    PlaceSubscription(on, "resubscribing - the running feed had gone quiet");
                }
                else { StartWatchdog(); }
            }
            else
            {
                // With neither a feed nor a connection, the waiting note is said once until the
                // next reset.
                if (_saidWaiting) { return; }
                _saidWaiting = true;
                Note?.Invoke("[Momentum] no connection yet - the card shows nothing until the real "
                    + "feed answers");
            }
        }

        // While held, the feed outlives the card.
        public static void HoldForTimo(CyleNia.TIProData.Interfaces.IConnectionMaster connection)
        {
            _timoHolds = true;
            // Starts when nothing runs yet, or whenever a connection is given, which may rebuild
            // the feed on that connection.
            if (null == _feed || null != connection) { Start(connection); }
        }

        public static void ReleaseForTimo()
        {
            _timoHolds = false;
        }

        public static void Stop()
        {
            // The hold only matters while a feed exists; without one, Stop goes on and clears the
            // want flag.
            if (_timoHolds && null != _feed)
            {
                Note?.Invoke("[Momentum] the card is going away - the feed stays on, TIGmo is driving on it (" + Tally + ")");
                return;
            }
            // Cleared first, so a watchdog tick that is already queued stops the timer instead of
            // resubscribing.
            _wantFeed = false;
            StopWatchdog();
            if (null != _feed)
            {
                Note?.Invoke("[Momentum] unsubscribing - the card is going away (" + Tally + ")");
                DetachFeed();
                // Cleared so the next feed announces its first reading again.
                _saidArrived = false;
                ResetCounters();
            }
        }

        /// <summary>
        /// Logs every beat while the feed is overdue, and otherwise only beats 1, 10, 20 and so on.
        /// </summary>
        static void BeatAcknowledged(string subscriptionId)
        {
            _beats++;
            double silent = SilentSeconds;
            if (silent > OverdueSeconds)
            {
                Note?.Invoke("[Momentum] heartbeat " + _beats + " acknowledged but NOTHING PUSHED for " + silent.ToString("F0")
                    + " s - the connection is alive and the feed is not (" + Tally + ")");
                return;
            }
            // For example, beats 1 and 20 are logged while beat 7 returns here.
            if (1 != _beats && 0 != _beats % 10) { return; }
            Note?.Invoke("[Momentum] heartbeat " + _beats + " acknowledged - the subscription is being renewed (" + Tally + ")");
        }

        static void PlaceSubscription(CyleNia.TIProData.Interfaces.IConnectionMaster connection, string saying)
        {
            // The connection and time are recorded before the attempt, so even a failed subscribe
            // leaves what the watchdog needs to retry.
            _wantFeed = true;
            _feedConnection = connection;
            // Starts this subscription's silence clock; readings received earlier fail
            // FromCurrentSubscription.
            _subscribedAt = DateTime.Now;
            try
            {
                Note?.Invoke("[Momentum] " + saying);
                _feed = new CyleNia.TIProData.MarketSnapshotFeedManager(connection);
                _feed.SnapshotReceived += SnapshotReceived;
                // When HeartBeat is null, beats and sweeps just go unreported.
                if (null != _feed.HeartBeat)
                {
                    _feed.HeartBeat.HeartBeatAcknowledged += BeatAcknowledged;
                    _feed.HeartBeat.SubscriptionLost += SubscriptionSwept;
                }
                // Subscribed only after the handlers are attached, so no early push is missed.
                _feed.Subscribe();
            }
            catch (Exception e)
            {
                Note?.Invoke("[Momentum] subscribe failed: " + e.Message + " - it will be retried");
                // Leaves _feed null but _feedConnection set, which the watchdog uses to try again.
                DetachFeed();
            }
            // Runs on success and failure alike.
            StartWatchdog();
        }

        static void DetachFeed()
        {
            if (null == _feed) { return; }
            _feed.SnapshotReceived -= SnapshotReceived;
            if (null != _feed.HeartBeat)
            {
                _feed.HeartBeat.HeartBeatAcknowledged -= BeatAcknowledged;
                _feed.HeartBeat.SubscriptionLost -= SubscriptionSwept;
            }
            // An exception from Dispose is ignored so that the field is still cleared.
            try { _feed.Dispose(); }
            catch (Exception) { }
            _feed = null;
        }

        static void StartWatchdog()
        {
            // One watchdog at a time; later calls leave it as it is.
            if (null != _watchdog) { return; }
            // A DispatcherTimer ticks on the dispatcher of the thread that created it.
            _watchdog = new DispatcherTimer { Interval = WatchdogEvery };
            _watchdog.Tick += (s, e) => CheckForSilence();
            _watchdog.Start();
        }

        static void StopWatchdog()
        {
            if (null == _watchdog) { return; }
            _watchdog.Stop();
            _watchdog = null;
        }

        // A feed silent past its cutoff is replaced; each failed recovery lengthens the cutoff.
        static void CheckForSilence()
        {
            // A tick after Stop shuts the timer down instead of resubscribing.
            if (!_wantFeed) { StopWatchdog(); return; }
            double silent = SilentSeconds;
            double overdue = OverdueAfter(_failedRecoveries);
            if (silent <= overdue) { return; }
            CyleNia.TIProData.Interfaces.IConnectionMaster connection = _feedConnection;
            bool none = null == _feed;
            // Counted before the attempt, so the next check waits for the longer cutoff; any push
            // sets it back to zero.
            _failedRecoveries++;
            _attempts++;
            Note?.Invoke("[Momentum] "
                + (none ? "no subscription after " + silent.ToString("F0") + " s" : "NOTHING for " + silent.ToString("F0") + " s")
                + " (overdue after " + overdue.ToString("F0") + " s) - "
                + (none ? "trying again" : "replacing the subscription")
                + ", attempt " + _failedRecoveries + " (" + Tally + ")");
            if (null == connection)
            {
                Note?.Invoke("[Momentum] cannot resubscribe - no connection was recorded for this feed");
                // Restarting the clock means the next note comes only after another full cutoff,
                // not on every 20-second tick.
                _subscribedAt = DateTime.Now;
                return;
            }
            DetachFeed();
            PlaceSubscription(connection, "resubscribing after " + silent.ToString("F0") + " s of silence");
        }

        static void SubscriptionSwept(string subscriptionId)
        {
            // Cleared so the next reading is announced as live again.
            _saidArrived = false;
            Note?.Invoke("[Momentum] subscription " + subscriptionId + " was swept after " + SilentSeconds.ToString("F0")
                + " s quiet - resubscribing (" + Tally + ")");
        }

        static void SnapshotReceived(CyleNia.TIProData.MarketSnapshotPayload payload)
        {
            _pushes++;
            // Measured before _lastPush moves, so it is the gap this push ends.
            double silent = SilentSeconds;
            _lastPush = DateTime.Now;
            // A blank state keeps the previous one.
            if (!string.IsNullOrWhiteSpace(payload?.MarketState)) { MarketState = payload.MarketState; }
            if (silent > OverdueSeconds)
            {
                Note?.Invoke("[Momentum] push " + _pushes + " arrived after a GAP of " + silent.ToString("F0")
                    + " s - the feed had stopped and has started again"
                    + (_failedRecoveries > 0
                        ? " (after " + _failedRecoveries + " recovery attempt" + (1 == _failedRecoveries ? "" : "s") + ")"
                        : ""));
            }
            // Any push, with data or not, counts as recovery and resets the backoff.
            _failedRecoveries = 0;

            // A keepalive keeps Latest unless it was a sample, and Empty is raised only when a
            // sample was dropped.
            if (null == payload || !payload.HasData || null == payload.Data)
            {
                if (DropSampleIfShowing()) { OnUi(() => Empty?.Invoke()); }
                if (!_saidKeepalive)
                {
                    _saidKeepalive = true;
                    Note?.Invoke("[Momentum] keepalive - a push with no bar in it, so the card keeps what it has (said once)");
                }
                return;
            }

            // Counted even when the data turns out to be unusable.
            _readings++;
            MarketMomentum reading = Reading(payload);
            if (null == reading)
            {
                Say("a snapshot with no usable window in it");
                // Unlike a keepalive, Empty is raised here whether or not a sample was dropped,
                // while a real Latest stays in place.
                DropSampleIfShowing();
                OnUi(() => Empty?.Invoke());
                return;
            }

            // Set on the network thread before Updated is queued to the UI.
            Latest = reading;
            _lastData = DateTime.Now;
            if (!_saidArrived)
            {
                _saidArrived = true;
                Note?.Invoke("[Momentum] live - first snapshot " + reading.AsOf.ToString("HH:mm:ss")
                    + ", session " + reading.Session?.BullishPercent.ToString("F1") + "% bullish");
            }
            // The lambda captures this reading, so the UI gets this push's figures even if Latest
            // changes first.
            OnUi(() => Updated?.Invoke(reading));
        }

        static void OnUi(Action what)
        {
            Dispatcher ui = _ui;
            // Runs inline when already on the UI thread or when no dispatcher was captured;
            // otherwise it is queued asynchronously.
            if (null == ui || ui.CheckAccess()) { Guarded(what); return; }
            ui.BeginInvoke(new Action(() => Guarded(what)));
        }

        static void Guarded(Action what)
        {
            // A throwing handler is logged instead of escaping into the dispatcher, though later
            // handlers on the same event are skipped.
            try { what(); }
            catch (Exception e) { Note?.Invoke("[Momentum] a card threw while drawing: " + e.Message); }
        }

        /// <summary>
        /// Returns null unless at least one of the three windows has both percents; the other
        /// windows stay null in the reading.
        /// </summary>
        internal static MarketMomentum Reading(CyleNia.TIProData.MarketSnapshotPayload payload)
        {
            if (null == payload || !payload.HasData || null == payload.Data) { return null; }
            CyleNia.TIProData.MarketSnapshotWindows windows = payload.Data;
            MomentumWindow session = Window(windows.Session);
            MomentumWindow last15m = Window(windows.Last15m);
            MomentumWindow last5m = Window(windows.Last5m);
            if (null == session && null == last15m && null == last5m) { return null; }
            return new MarketMomentum
            {
                AsOf = default(DateTime) == payload.AsOf ? DateTime.Now : payload.AsOf.ToLocalTime(),
                MarketState = payload.MarketState,
                Sample = false,
                Session = session,
                Last15m = last15m,
                Last5m = last5m,
            };
        }

        // A window is only usable with both percents in it.
        static MomentumWindow Window(CyleNia.TIProData.MarketSnapshotWindow w)
        {
            if (null == w || !w.BullishPercent.HasValue || !w.BearishPercent.HasValue) { return null; }
            return new MomentumWindow
            {
                BullishPercent = w.BullishPercent.Value,
                BearishPercent = w.BearishPercent.Value,
                NewHighs = (int)Math.Round(w.NewHighs.GetValueOrDefault()),
                NewLows = (int)Math.Round(w.NewLows.GetValueOrDefault()),
            };
        }
    }
}
