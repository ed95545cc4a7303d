using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.MoneyMachine
{
    /// <summary>The live pair: the alerts of a saved configuration, streamed for this session.</summary>
    internal sealed class ConfigAlertSource : IMoneyMachineAlertSource
    {
        private readonly IConnectionMaster _connectionMaster;
        private readonly string _config;
        private StreamingAlerts _alerts;
        private Action<List<RowData>> _onRows;

        public ConfigAlertSource(IConnectionMaster connectionMaster, string config)
        {
            _connectionMaster = connectionMaster;
            // A null config becomes empty so the description lookup and the stream request never
            // get null.
            _config = config ?? string.Empty;
        }

        public string Description
        {
            get
            {
                string window = GuiEnvironment.GetWindowName(_config);
                return !string.IsNullOrWhiteSpace(window) ? window : "a saved configuration";
            }
        }

        public void Start(Action<List<RowData>> onRows)
        {
            // A second Start while streaming does nothing; the first callback stays in place.
            if (_alerts != null) return;
            _onRows = onRows;
            // The stream is owned here, so Stop stops it, unlike WindowAlertSource.
            _alerts = _connectionMaster.StreamingAlertsManager.GetAlerts(_config, true);
            _alerts.StreamingAlertsData += Received;
            _alerts.Start();
        }

        private void Received(List<RowData> rows, StreamingAlerts source)
        {
            // Rows from any stream other than the current one are dropped, including late rows
            // from a stream already stopped.
            if (!ReferenceEquals(source, _alerts)) return;
            _onRows?.Invoke(rows);
        }

        public void Stop()
        {
            if (_alerts == null) return;
            // The field is cleared before stopping, so rows raised during the stop fail the source
            // check and are dropped.
            StreamingAlerts alerts = _alerts;
            _alerts = null;
            alerts.Stop();
            alerts.StreamingAlertsData -= Received;
            _onRows = null;
        }
    }

    /// <summary>The pair that listens to a window's own alert stream while this session runs.</summary>
    /// <remarks>
    /// Subscribes to the window's own stream and never stops it - the window still reads it, and sharing is
    /// what keeps the window and this session seeing the same rows.
    /// </remarks>
    internal sealed class WindowAlertSource : IMoneyMachineAlertSource
    {
        private readonly StreamingAlerts _alerts;
        private readonly string _description;
        private Action<List<RowData>> _onRows;
        private bool _said;

        public WindowAlertSource(StreamingAlerts alerts, string description)
        {
            _alerts = alerts;
            _description = string.IsNullOrWhiteSpace(description) ? "a window" : description;
        }

        public string Description { get { return _description; } }

        public void Start(Action<List<RowData>> onRows)
        {
            // Start does nothing with no stream or when already subscribed, so the handler is
            // never added twice.
            if (_alerts == null || _onRows != null) return;
            _onRows = onRows;
            _alerts.StreamingAlertsData += Received;
        }

        private void Received(List<RowData> rows, StreamingAlerts source)
        {
            if (!ReferenceEquals(source, _alerts))
            {
                // The window rebuilt its alert client but this session still subscribes to the old one.
                // Say so once per session rather than going silently flat.
                if (!_said)
                {
                    _said = true;
                    MoneyMachineJournalLog.Add(null, _description + " is sending alerts to a stream this session no longer holds - the window has rebuilt it. Stop and start the session to listen to the new one.");
                }
                return;
            }
            _onRows?.Invoke(rows);
        }

        public void Stop()
        {
            if (_alerts == null) return;
            Action<List<RowData>> subscribed = _onRows;
            _onRows = null;
            // The handler is only removed if Start added it.
            if (subscribed != null) _alerts.StreamingAlertsData -= Received;
            // Never Stop() or Dispose() the window's own stream - the window still reads it (see the class comment).
        }
    }

    /// <summary>
    /// Armed windows - the windows a running session serves, and the session and account each belongs to.
    /// </summary>
    /// <remarks>
    /// Keyed by the window object - one session may serve several armed windows, and one window belongs to one
    /// session. Each lookup re-reads the running session for the entry's account.
    /// </remarks>
    internal static class ArmedWindows
    {
        private static readonly List<Entry> _entries = new List<Entry>();

        internal sealed class Entry
        {
            public Form Window;
            /// <summary>The session that took the window's arm.</summary>
            public MoneyMachineSessionClass Session;
            /// <summary>The armed entry this window carries.</summary>
            public ArmedStrategy Armed;
            /// <summary>The settings of the armed entry, or the settings the session adopted.</summary>
            public MoneyMachineSettingsClass Strategy;
            public Account Account;
        }

        /// <summary>The running session's entry for this window, or null.</summary>
        public static Entry For(Form window)
        {
            Prune();
            // An entry is found by window identity; Add keeps at most one entry per window.
            Entry entry = _entries.Find(e => ReferenceEquals(e.Window, window));
            // An entry whose session has stopped stays in the list but reads as absent.
            if (entry == null || !Live(entry)) return null;
            return entry;
        }

        private static bool Live(Entry entry)
        {
            // Live only while the session runs, and only if the window still has an armed entry or
            // its settings are the session's own.
            if (entry.Session?.AutoTradingRunning != true) return false;
            // The window still serves its own entry, or (single-mode) the session's adopted settings.
            return entry.Armed != null || ReferenceEquals(entry.Strategy, entry.Session.MoneyMachineSettings);
        }

        public static void Add(Form window, MoneyMachineSessionClass session, ArmedStrategy armed,
            MoneyMachineSettingsClass strategy)
        {
            Prune();
            // Re-arming a window replaces its old entry rather than adding a second one.
            _entries.RemoveAll(e => ReferenceEquals(e.Window, window));
            _entries.Add(new Entry
            {
                Window = window,
                Session = session,
                Armed = armed,
                Strategy = armed?.Settings ?? strategy,
                Account = session?.Account,
            });
        }

        /// <summary>Removes one armed entry without closing its window.</summary>
        public static void RemoveArmed(ArmedStrategy armed)
        {
            if (armed == null) return;
            _entries.RemoveAll(e => ReferenceEquals(e.Armed, armed));
        }

        public static void Remove(Form window)
        {
            _entries.RemoveAll(e => ReferenceEquals(e.Window, window));
        }

        private static void Prune()
        {
            // Entries whose window is closed or disposed, or that have no settings, are dropped
            // for good.
            _entries.RemoveAll(e => e.Window == null || e.Window.IsDisposed || e.Strategy == null);
            foreach (Entry entry in _entries)
            {
                // A stopped session is replaced by whatever session is now running for the same
                // account, so a restart picks the window back up.
                MoneyMachineSessionClass session = entry.Session?.AutoTradingRunning == true
                    ? entry.Session
                    : ArmSurface.SessionFor(entry.Account);
                // The armed entry is matched again by settings identity, so a new session's entry
                // for the same settings is found.
                entry.Armed = session?.AutoTradingRunning == true
                    ? session.Armed.FirstOrDefault(a => ReferenceEquals(a?.Settings, entry.Strategy))
                    : null;
                // With no match the entry keeps its old session, and Live then reports it dead.
                if (entry.Armed == null && (session?.AutoTradingRunning != true || !ReferenceEquals(entry.Strategy, session.MoneyMachineSettings))) continue;
                entry.Session = session;
            }
        }
    }

    /// <summary>
    /// The host for an armed window's session.
    /// </summary>
    /// <remarks>
    /// Every call checks the window's handle and marshals onto it; a window that closed mid-step
    /// finds itself dead and the call does nothing. Arming starts no session, so the session's start, stop,
    /// mode and countdown calls have no surface here.
    /// </remarks>
    internal sealed class ArmWindowHost : IMoneyMachineHost
    {
        private readonly Form _window;

        public ArmWindowHost(Form window)
        {
            _window = window;
        }

        public bool IsAlive { get { return _window != null && !_window.IsDisposed; } }

        public void Invoke(Action action)
        {
            if (!IsAlive || action == null) return;
            // Invoke blocks until the window's thread runs the action; on that thread the action
            // runs at once.
            if (_window.InvokeRequired) _window.Invoke(action);
            else action();
        }

        public void BeginInvoke(Action action)
        {
            if (!IsAlive || action == null) return;
            // Off the window's thread the action is queued; on it, the action runs at once rather
            // than later.
            if (_window.InvokeRequired) _window.BeginInvoke(action);
            else action();
        }

        public void Activate()
        {
            if (IsAlive) Invoke(() => _window.Activate());
        }

        // The session's calls have no surface an arm-first window has - starting a session belongs to
        // other surfaces.
        public void SessionStarted() { }
        public void SetRunning(bool running) { }
        public void PendingStatusChanged() { }
        public void StartCountdown() { }
        public bool RaceLoadAborted => false;

        public void CloseExitPrompts(string symbol)
        {
            BeginInvoke(() =>
            {
                foreach (MoneyMachineExitPositionForm prompt in Application.OpenForms.OfType<MoneyMachineExitPositionForm>()
                             .Where(f => !f.IsDisposed).ToList())
                {
                    // A null or empty symbol closes every open exit prompt.
                    if (string.IsNullOrEmpty(symbol) || prompt.Symbol == symbol) prompt.Close();
                }
            });
        }

        // A window that is gone cannot ask: the loss prompt then stops new trades.
        public void ShowLossCheckPrompt(LossCheckRequest r)
        {
            if (r == null) return;
            if (!IsAlive)
            {
                // With no window to show the prompt, the request stops new trades rather than
                // waiting for an answer.
                r.StopNewTrades?.Invoke();
                return;
            }
            BeginInvoke(() => MmLossCheckDialog.Show(_window, r));
        }

        public void ShowExitPrompt(ExitPromptRequest r)
        {
            if (!IsAlive || r == null) return;
            BeginInvoke(() =>
            {
                MoneyMachineExitPositionForm form = new MoneyMachineExitPositionForm(r.ExitPosition, r.StayInPosition, r.TightenStop);
                form.Symbol = r.Symbol;
                form.Long = r.IsLong;
                form.Shares = r.Shares;
                form.TimeInPosition = r.MinutesInPosition;
                form.PercentGainLoss = r.PercentGainLoss;
                form.UnrealizedProfit = r.UnrealizedProfit;
                form.SecondsToRespond = r.SecondsToRespond;
                // A stop price already moved by force turns off the tighten-stop choice.
                if (r.ForcedStopPriceUpdated) form.TurnOffTightenStop();
                form.Show();
            });
        }
    }

    /// <summary>
    /// Access to the desk's running engine and its sessions.
    /// </summary>
    internal static class ArmSurface
    {
        /// <summary>The running engine, or null - a surface, never a creator.</summary>
        public static BrokeragePlusV2Engine Engine { get { return BrokeragePlusV2Engine.Existing; } }
        public static bool Available { get { return Engine != null; } }

        public static List<Account> Accounts()
        {
            BrokeragePlusV2Engine engine = Engine;
            if (engine == null) return new List<Account>();
            // Only accounts with a broker that the live-access check offers are listed, sorted by
            // name ignoring case.
            return engine.AccountsList.Where(a => a?.Broker != null && MoneyMachineLiveAccess.Offer(a))
                .OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>The five surfaces this feature needs, on the engine already in memory.</summary>
        public static MoneyMachineEnvironment Environment()
        {
            BrokeragePlusV2Engine engine = Engine;
            // With no running engine there is no environment; callers get null rather than a new
            // engine.
            if (engine == null) return null;
            return new MoneyMachineEnvironment
            {
                Window = new Ver2MoneyMachineWindow(engine),
                Positions = new Ver2PositionBook(engine),
                Orders = new Ver2OrderBook(engine),
                Accounts = new Ver2AccountBook(engine),
                Journal = new Ver2Journal(engine),
            };
        }

        /// <summary>The running session for the account, or null.</summary>
        public static MoneyMachineSessionClass SessionFor(Account account)
        {
            if (account == null) return null;
            foreach (MoneyMachineSessionClass session in MoneyMachineEngineClass.Existing?.Sessions ?? new List<MoneyMachineSessionClass>())
            {
                // The first running session whose settings carry the account's user id is
                // returned.
                if (session != null && session.AutoTradingRunning
                    && session.MoneyMachineSettings?.UserAccountId == account.UserAccountId) return session;
            }
            return null;
        }
    }
}
