/*
 * Presents one session for binding, computing every displayed value afresh from the session's
 * settings and positions on each read, with nothing cached. RaiseAll reports an empty property
 * name, which WPF treats as all properties changed, so one call refreshes the whole row. The cap
 * commands write MaxSymbolPositions on the shared settings object directly, report the change
 * through Journal when it is set, and then refresh the row.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CyleNia.TIProData;

namespace EvvoTia.BrokeragePlusV2
{
    // What one session shows.
    public class MoneyMachineRowViewModel : INotifyPropertyChanged
    {
        internal MoneyMachineSessionClass Session { get; }
        /// <summary>
        /// Optional; given the session and a message line whenever the cap changes.
        /// </summary>
        internal Action<MoneyMachineSessionClass, string> Journal;

        internal MoneyMachineRowViewModel(MoneyMachineSessionClass session)
        {
            Session = session;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaiseAll()
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        private MoneyMachineSettingsClass Settings
        {
            // Null with no session or settings, and most properties then show "".
            get { return Session?.MoneyMachineSettings; }
        }

        public bool IsRunning
        {
            get { return Session != null && Session.AutoTradingRunning; }
        }

        public string StatusText
        {
            get { return IsRunning ? "RUNNING" : "STOPPED"; }
        }

        public string AccountName
        {
            get
            {
                // The account's PrivacyName wins; without an account it is
                // BrokerInternalCode:UserAccountId from the settings, and "" with neither.
                return Session != null && Session.Account != null
                    ? Session.Account.PrivacyName
                    : (Settings != null ? Settings.BrokerInternalCode + ":" + Settings.UserAccountId : "");
            }
        }

        public string ShownAccountName
        {
            get { return Session != null && Session.Account != null ? Privacy.ShownName(Session.Account) : Privacy.ShownName(AccountName); }
        }

        public string StrategyName
        {
            get
            {
                // "—" stands in when no rule is named.
                return Settings != null && !string.IsNullOrEmpty(Settings.RuleName)
                    ? MoneyMachineStrategyCatalog.StrategyTitle(Settings.RuleName)
                    : "—";
            }
        }

        public string EntrySource
        {
            get
            {
                // The first flag set wins in this order; with none set the entry source is the top
                // list.
                if (Settings == null) return "";
                if (Settings.UsePriceAlertsForEntry) return "Price alerts";
                if (Settings.UseAlertsForEntry) return "Alerts";
                if (Settings.UseRaceForEntry) return "Race";
                return "Top list";
            }
        }

        // Counted from the holdings, here and now.
        private int OpenCount
        {
            // Null entries are skipped and a missing list counts as 0.
            get { return Session?.MoneyMachineSymbolPositions?.Count(p => p != null && p.Open) ?? 0; }
        }

        private int TotalCount
        {
            get { return Session?.MoneyMachineSymbolPositions?.Count(p => p != null) ?? 0; }
        }

        public string PositionsText
        {
            // Open count over cap, e.g. "2 / 5".
            get { return Settings != null ? OpenCount + " / " + Settings.MaxSymbolPositions : ""; }
        }

        // Lowering the cap closes nothing that is already open.
        public ICommand RaiseCap
        {
            // Each read builds a new command; it is enabled only while the session runs.
            get { return new Nudge(() => ChangeCap(+1), () => IsRunning); }
        }

        public ICommand LowerCap
        {
            // Disabled at a cap of 1, the lowest ChangeCap allows.
            get { return new Nudge(() => ChangeCap(-1), () => IsRunning && Settings?.MaxSymbolPositions > 1); }
        }

        private void ChangeCap(int by)
        {
            MoneyMachineSettingsClass settings = Settings;
            if (settings == null) return;
            int before = settings.MaxSymbolPositions;
            // Floored at 1: lowering from 1 gives 1, equal to before, so it returns with no
            // journal line.
            int after = Math.Max(1, before + by);
            if (after == before) return;
            settings.MaxSymbolPositions = after;
            // E.g. lowering 3 to 2 with 3 open writes "Open positions allowed: 3 -> 2 (3 already
            // open - none will be closed)".
            Journal?.Invoke(Session, "Open positions allowed: " + before + " -> " + after +
                (after < OpenCount ? " (" + OpenCount + " already open - none will be closed)" : ""));
            RaiseAll();
        }

        public string TodayText
        {
            // Counts every non-null position, open or closed.
            get { return "" + TotalCount; }
        }

        public string SymbolsText
        {
            get
            {
                if (Session?.MoneyMachineSymbolPositions == null) return "";
                // Each open symbol once, sorted.
                var symbols = Session.MoneyMachineSymbolPositions.Where(p => p != null && p.Open && !string.IsNullOrEmpty(p.Symbol))
                    .Select(p => p.Symbol).Distinct().OrderBy(s => s).ToArray();
                return symbols.Length > 0 ? string.Join(", ", symbols) : "no open positions";
            }
        }

        public string Summary
        {
            get
            {
                if (Settings == null) return "";
                // N0 shows the size without decimals, grouped in the current culture.
                var size = Settings.PositionSize > 0 ? "size " + Settings.PositionSize.ToString("N0") : "no size set";
                return EntrySource + " · " + size + " · " + SymbolsText;
            }
        }

        public string HostText
        {
            get { return Session != null && Session.Host != null ? "Positions" : "—"; }
        }

        private sealed class Nudge : ICommand
        {
            private readonly Action _run;
            private readonly Func<bool> _can;
            public Nudge(Action run, Func<bool> can) { _run = run; _can = can; }
            public event EventHandler CanExecuteChanged
            {
                // WPF's CommandManager re-asks CanExecute on its own triggers, so nothing here
                // raises the event.
                add { System.Windows.Input.CommandManager.RequerySuggested += value; }
                remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
            }
            public bool CanExecute(object parameter) { return _can(); }
            public void Execute(object parameter) { _run(); }
        }
    }
}
