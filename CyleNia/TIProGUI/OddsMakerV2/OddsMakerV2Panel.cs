/*
 * Gathers an alert config and test settings in a form, runs an OddsMaker test over the connection,
 * then passes the tested strategy to the simulated-trading or Money Machine hooks in
 * GuiEnvironment. The Settings property is the one bridge between the controls and an OmSettings.
 * RequestFor, SettingsElement and ExitsFor each turn one OmSettings into the shape another side
 * needs. Run keeps the current test in _oddsMaker and its parsed results in _last, and the handoff
 * buttons stay disabled until a result arrives. Server replies and account listings come back
 * through callbacks that go through BeginInvokeIfRequired before they touch any control.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The OddsMaker v2: pick the alerts, the days, the side, the entry window and the exits; run the
    /// test on the server; then hand the strategy to simulated trading in Brokerage Plus, to the Money
    /// Machine or to TIGmo (the GuiEnvironment hooks the robot sets). Built in code in its plainest form.
    /// </summary>
    public class OddsMakerV2Panel : UserControl
    {
        /// <summary>The minutes from the open to the close.</summary>
        public const int SessionMinutes = 390;

        /// <summary>
        /// Supplies the OddsMaker manager for tests and is handed to the alert config window; when
        /// it is null, Run reports "Not connected."
        /// </summary>
        private readonly IConnectionMaster _connectionMaster;
        private readonly Label _configLabel = new Label { AutoSize = true };
        private readonly NumericUpDown _days = new NumericUpDown { Minimum = 1, Maximum = 365 };
        private readonly RadioButton _long = new RadioButton { Text = "Long", AutoSize = true };
        private readonly RadioButton _short = new RadioButton { Text = "Short", AutoSize = true };
        /// <summary>
        /// Entry and exit fields count minutes from the open or to the close, so each is capped at
        /// the session length.
        /// </summary>
        private readonly NumericUpDown _entryStart = new NumericUpDown { Maximum = SessionMinutes };
        private readonly NumericUpDown _entryEnd = new NumericUpDown { Maximum = SessionMinutes };
        private readonly TextBox _target = new TextBox { Width = 60 };
        private readonly TextBox _stop = new TextBox { Width = 60 };
        private readonly NumericUpDown _exitAfter = new NumericUpDown { Maximum = SessionMinutes };
        private readonly NumericUpDown _exitBeforeClose = new NumericUpDown { Maximum = SessionMinutes };
        /// <summary>
        /// Shares per simulated trade; only RunInSim reads it, and it is not part of OmSettings.
        /// </summary>
        private readonly NumericUpDown _shares = new NumericUpDown { Minimum = 1, Maximum = 1000000, Value = 100 };
        private readonly Button _run = new Button { Text = "Run", AutoSize = true };
        /// <summary>
        /// The three handoff buttons start disabled and are enabled only when a test result arrives
        /// and the matching GuiEnvironment hook is set.
        /// </summary>
        private readonly Button _sim = new Button { Text = "Run in SIM", AutoSize = true, Enabled = false };
        private readonly Button _moneyMachine = new Button { Text = "Send to the Money Machine", AutoSize = true, Enabled = false };
        private readonly Button _timo = new Button { Text = "Send to TIGmo", AutoSize = true, Enabled = false };
        private readonly Label _results = new Label { AutoSize = true, MaximumSize = new Size(420, 0) };
        /// <summary>
        /// Event handlers compare their sender against _oddsMaker, so answers from a replaced test
        /// are dropped. _last's trade count and profit factor go with a Money Machine launch.
        /// </summary>
        private OddsMaker _oddsMaker;
        private OmResults _last;

        public OddsMakerV2Panel(IConnectionMaster connectionMaster, OmSettings settings, string config, string name)
        {
            _connectionMaster = connectionMaster;
            Config = config ?? "";
            StrategyName = name ?? "";
            // AddRow adds a label and then its field, so in two columns each pair makes one row;
            // the buttons and results span both columns instead.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };
            var choose = new Button { Text = "Choose alerts...", AutoSize = true };
            choose.Click += (s, e) => ChooseAlerts();
            AddRow(layout, choose, _configLabel);
            AddRow(layout, new Label { Text = "Days", AutoSize = true }, _days);
            var side = new FlowLayoutPanel { AutoSize = true };
            side.Controls.Add(_long);
            side.Controls.Add(_short);
            AddRow(layout, new Label { Text = "Side", AutoSize = true }, side);
            AddRow(layout, new Label { Text = "Entries from (minutes after the open)", AutoSize = true }, _entryStart);
            AddRow(layout, new Label { Text = "Entries until (minutes after the open)", AutoSize = true }, _entryEnd);
            AddRow(layout, new Label { Text = "Profit target (%)", AutoSize = true }, _target);
            AddRow(layout, new Label { Text = "Stop loss (%)", AutoSize = true }, _stop);
            AddRow(layout, new Label { Text = "Exit after (minutes; 0 for before the close)", AutoSize = true }, _exitAfter);
            AddRow(layout, new Label { Text = "Exit before the close (minutes)", AutoSize = true }, _exitBeforeClose);
            AddRow(layout, new Label { Text = "Shares in SIM", AutoSize = true }, _shares);
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(_run);
            buttons.Controls.Add(_sim);
            buttons.Controls.Add(_moneyMachine);
            buttons.Controls.Add(_timo);
            layout.Controls.Add(buttons);
            layout.SetColumnSpan(buttons, 2);
            layout.Controls.Add(_results);
            layout.SetColumnSpan(_results, 2);
            Controls.Add(layout);
            // Assigned only after the fields exist, since the setter writes into them; null gives
            // default settings.
            Settings = settings ?? new OmSettings();
            _run.Click += (s, e) => Run();
            _sim.Click += (s, e) => RunInSim();
            _moneyMachine.Click += (s, e) => SendToMoneyMachine(false);
            _timo.Click += (s, e) => SendToMoneyMachine(true);
            // Fills the alert label and, when no name was given, names the strategy after the
            // config's window name.
            ShowConfig();
        }

        /// <summary>The alert config tested.</summary>
        public string Config { get; private set; }

        public string StrategyName { get; private set; }

        /// <summary>The settings the fields show.</summary>
        public OmSettings Settings
        {
            get
            {
                // Builds a fresh object on each read from the controls as they stand. Blank or
                // non-positive percent text becomes null, meaning no target or no stop.
                return new OmSettings
                {
                    Days = (int)_days.Value,
                    Long = _long.Checked,
                    EntryStartMinutes = (int)_entryStart.Value,
                    EntryEndMinutes = (int)_entryEnd.Value,
                    TargetPercent = Percent(_target.Text),
                    StopPercent = Percent(_stop.Text),
                    ExitAfterMinutes = (int)_exitAfter.Value,
                    ExitMinutesBeforeClose = (int)_exitBeforeClose.Value
                };
            }
            set
            {
                // Clamped into the control's own range, because assigning a NumericUpDown a Value
                // outside Minimum..Maximum throws; a Days of 0 becomes 1.
                _days.Value = Math.Max(_days.Minimum, Math.Min(_days.Maximum, value.Days));
                _long.Checked = value.Long;
                // Both radios are set, so exactly one is checked whatever the value.
                _short.Checked = !value.Long;
                _entryStart.Value = Math.Max(0, Math.Min(SessionMinutes, value.EntryStartMinutes));
                _entryEnd.Value = Math.Max(0, Math.Min(SessionMinutes, value.EntryEndMinutes));
                // A null percent shows as an empty box, which Percent reads back as null.
                _target.Text = value.TargetPercent?.ToString(CultureInfo.CurrentCulture) ?? "";
                _stop.Text = value.StopPercent?.ToString(CultureInfo.CurrentCulture) ?? "";
                _exitAfter.Value = Math.Max(0, Math.Min(SessionMinutes, value.ExitAfterMinutes));
                _exitBeforeClose.Value = Math.Max(0, Math.Min(SessionMinutes, value.ExitMinutesBeforeClose));
            }
        }

        private static double? Percent(string text)
        {
            double value;
            // Parsed in the current culture, the same culture the setter writes with, so a value
            // round-trips. "2.5" gives 2.5 where the period is the decimal mark, while "0", "-1",
            // "" or "abc" give null.
            return double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value > 0 ? value : (double?)null;
        }

        private static void AddRow(TableLayoutPanel layout, Control label, Control field)
        {
            layout.Controls.Add(label);
            layout.Controls.Add(field);
        }

        private void ShowConfig()
        {
            // Three cases: with no config, "No alerts chosen"; with a config whose window name is
            // empty, "Alerts chosen"; otherwise, the window name.
            _configLabel.Text = Config.Length == 0 ? "No alerts chosen" : GuiEnvironment.GetWindowName(Config) == "" ? "Alerts chosen" : GuiEnvironment.GetWindowName(Config);
            // Fills only an empty name, so a name passed to the constructor is kept.
            if (StrategyName.Length == 0 && Config.Length > 0)
                StrategyName = GuiEnvironment.GetWindowName(Config);
        }

        private void ChooseAlerts()
        {
            // Opens the alert config window on the current config; a cancel leaves the config and
            // the name as they were.
            ConfigWindowWrapper window = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            window.InitialConfig = Config;
            window.AllowOkayImmediately = true;
            window.ShowIt();
            if (window.Canceled)
                return;
            Config = window.Strategy.MakeConfigString();
            // Unlike ShowConfig, this path renames the strategy after the new config, replacing
            // any earlier name.
            StrategyName = GuiEnvironment.GetWindowName(Config);
            ShowConfig();
        }

        /// <summary>The server's request for these settings.</summary>
        public static OddsMakerRequest RequestFor(string config, OmSettings settings)
        {
            // The entry end goes to the server as minutes before the close. Start 15 and end 90
            // give EntryTimeStart 15 and EntryTimeEnd 390 − 90 = 300; an end not after the start
            // sends 0. The exit type follows ExitAfterMinutes: above 0 it counts minutes after the
            // signal, otherwise minutes before the close, and both minute counts are sent either
            // way.
            return new OddsMakerRequest
            {
                EntryCondition = config ?? "",
                SuccessDirectionUp = settings.Long,
                DaysOfTest = settings.Days,
                EntryTimeStart = settings.EntryStartMinutes,
                EntryTimeEnd = settings.EntryEndMinutes > settings.EntryStartMinutes ? SessionMinutes - settings.EntryEndMinutes : 0,
                Location = SelectedLocation.USAO,
                SuccessTypePercent = true,
                ProfitTarget = settings.TargetPercent,
                StopLoss = settings.StopPercent,
                TimeoutType = settings.ExitAfterMinutes > 0 ? TimeoutType.MinutesAfterSignal : TimeoutType.MinutesBeforeClose,
                TimeoutMinutes = settings.ExitAfterMinutes,
                BeforeCloseMinutes = settings.ExitMinutesBeforeClose,
                ExitConditionType = ExitConditionType.None,
                RequestCsvFile = true
            };
        }

        private void Run()
        {
            // Without a config there is nothing to test, so no request is made.
            if (Config.Length == 0)
            {
                _results.Text = "Choose the alerts first.";
                return;
            }
            // Stops the earlier test before the field is replaced, so a new run does not leave the
            // old one going.
            _oddsMaker?.Stop();
            // Null when there is no connection master or no manager.
            _oddsMaker = _connectionMaster?.OddsMakerManager?.GetOddsMaker(RequestFor(Config, Settings));
            if (_oddsMaker == null)
            {
                _results.Text = "Not connected.";
                return;
            }
            // The handlers are hooked before Start so an early answer is not missed. Each one
            // checks sender against _oddsMaker, because a later Run replaces the field while the
            // old test's events may still arrive.
            OddsMaker running = _oddsMaker;
            running.OddsMakerCSV += (csv, sender) => this.BeginInvokeIfRequired(() =>
            {
                if (sender != _oddsMaker)
                    return;
                _last = OmResults.FromCsv(csv);
                _results.Text = Summary(_last);
                // Each button turns on only if its GuiEnvironment hook is set; the Money Machine
                // and TIGmo buttons share one hook.
                _sim.Enabled = GuiEnvironment.StartSimStrategy != null;
                _moneyMachine.Enabled = _timo.Enabled = GuiEnvironment.StartMoneyMachineStrategy != null;
            });
            running.OddsMakerStatus += sender => this.BeginInvokeIfRequired(() =>
            {
                // Only a Stopped disposition changes the text; other statuses leave "Running..."
                // or the results in place.
                if (sender == _oddsMaker && sender.OddsMakerDisposition == OddsMakerDisposition.Stopped)
                    _results.Text = StoppedText;
            });
            _results.Text = "Running...";
            running.Start();
        }

        /// <summary>What a test shows when the server stopped it before its results came.</summary>
        public const string StoppedText = "The server did not run the test: the OddsMaker is a paid service that this account does not have, or the connection was lost.";

        /// <summary>A test's results in a line: trades, winners, profit and profit factor.</summary>
        public static string Summary(OmResults results)
        {
            // In en-US this gives, for example, "120 trades, 55.3% winners, profit $1,234.50,
            // profit factor 1.85". An infinite profit factor prints "no losers" instead of a
            // number.
            return results.Trades.ToString("N0", CultureInfo.CurrentCulture) + " trades, " +
                results.WinPercent.ToString("0.#", CultureInfo.CurrentCulture) + "% winners, profit " +
                results.ProfitDollars.ToString("C", CultureInfo.CurrentCulture) + ", profit factor " +
                (double.IsInfinity(results.ProfitFactor) ? "no losers" : results.ProfitFactor.ToString("0.00", CultureInfo.CurrentCulture));
        }

        /// <summary>The ODDSMAKER settings element Brokerage Plus reads a strategy's entries and exits from.</summary>
        public static XmlElement SettingsElement(OmSettings settings)
        {
            // The element is the root of a new document of its own.
            var document = new XmlDocument();
            XmlElement node = document.CreateElement("ODDSMAKER");
            document.AppendChild(node);
            node.SetProperty("LONG", settings.Long);
            node.SetProperty("TXT_ENTRY_MINUTES_START", settings.EntryStartMinutes);
            // Uses the same conversion as RequestFor: the entry end is stored as minutes before
            // the close, or 0 when there is no window.
            node.SetProperty("TXT_ENTRY_MINUTES_END", settings.EntryEndMinutes > settings.EntryStartMinutes ? SessionMinutes - settings.EntryEndMinutes : 0);
            // Only one exit time is written: minutes after entry when that is above 0, otherwise
            // an exit at the close with its minutes-before value.
            if (settings.ExitAfterMinutes > 0)
                node.SetProperty("EXIT_TIME_MINUTES_AFTER", settings.ExitAfterMinutes);
            else
            {
                node.SetProperty("RDO_EXIT_AT_THE_CLOSE", true);
                node.SetProperty("EXIT_TIME_MINUTES_BEFORE", settings.ExitMinutesBeforeClose);
            }
            node.SetProperty("RDO_BY_AT_LEAST_PERCENT", true);
            // Each checkbox records whether its percent is set, and the percent's value is written
            // only when it is.
            node.SetProperty("CHK_STOP_LOSS", settings.StopPercent.HasValue);
            if (settings.StopPercent.HasValue)
                node.SetProperty("TXT_STOP_LOSS", settings.StopPercent.Value);
            node.SetProperty("CHK_PROFIT_TARGET", settings.TargetPercent.HasValue);
            if (settings.TargetPercent.HasValue)
                node.SetProperty("TXT_PROFIT_TARGET", settings.TargetPercent.Value);
            return node;
        }

        /// <summary>The tested side, entry window and exits for the Money Machine.</summary>
        public static OmMmExits ExitsFor(OmSettings settings)
        {
            // Unlike the request and the ODDSMAKER element, the entry end here stays in minutes
            // after the open. The before-close exit is zeroed when a minutes-after exit is set, so
            // only one timed exit is carried. NoStop is set when no stop percent was given.
            return new OmMmExits
            {
                Long = settings.Long,
                EntryStartMinutes = settings.EntryStartMinutes,
                EntryEndMinutes = settings.EntryEndMinutes,
                AsTested = true,
                ExitAfterMinutes = settings.ExitAfterMinutes,
                ExitMinutesBeforeClose = settings.ExitAfterMinutes > 0 ? 0 : settings.ExitMinutesBeforeClose,
                TargetPercent = settings.TargetPercent,
                StopPercent = settings.StopPercent,
                NoStop = !settings.StopPercent.HasValue
            };
        }

        private void RunInSim()
        {
            // Both hooks are read once, and the click does nothing when either is unset.
            Action<Action<OmSimAccounts>> list = GuiEnvironment.ListSimAccounts;
            Action<OmSimLaunch> start = GuiEnvironment.StartSimStrategy;
            if (list == null || start == null)
                return;
            _results.Text = "Finding the simulated accounts...";
            list(accounts => this.BeginInvokeIfRequired(() =>
            {
                if (accounts.Error != null)
                {
                    _results.Text = accounts.Error;
                    return;
                }
                // Settings and the share count are read when the accounts answer, not at the
                // click, so edits made in the meantime are used. When no account is marked
                // default, the account name is empty.
                start(new OmSimLaunch
                {
                    Name = StrategyName,
                    Config = Config,
                    OddsMakerSettings = SettingsElement(Settings),
                    AccountName = accounts.Accounts.FirstOrDefault(a => a.IsDefault)?.Name ?? "",
                    SizeByDollars = false,
                    SizeValue = (double)_shares.Value,
                    Done = result => this.BeginInvokeIfRequired(() => _results.Text = result.Message)
                });
            }));
        }

        private void SendToMoneyMachine(bool toTimo)
        {
            Action<Action<OmMmAccounts>> list = GuiEnvironment.ListMoneyMachineAccounts;
            Action<OmMmLaunch> start = GuiEnvironment.StartMoneyMachineStrategy;
            if (list == null || start == null)
                return;
            // The launch is built at the click, capturing the settings and the last results at
            // that moment; with no test run yet, Trades and ProfitFactor are 0.
            var launch = new OmMmLaunch
            {
                Name = StrategyName,
                AlertConfig = Config,
                Exits = ExitsFor(Settings),
                ToTimo = toTimo,
                Trades = _last?.Trades ?? 0,
                ProfitFactor = _last?.ProfitFactor ?? 0,
                Done = result => this.BeginInvokeIfRequired(() => _results.Text = result.Message)
            };
            // The TIGmo path skips the account listing, so the launch is started at once with an
            // empty AccountName.
            if (toTimo)
            {
                start(launch);
                return;
            }
            _results.Text = "Finding the accounts...";
            list(accounts => this.BeginInvokeIfRequired(() =>
            {
                OmMmAccount account = accounts.Accounts.FirstOrDefault(a => a.IsDefault);
                // Stops here on an error or when no account is marked default, showing the error
                // text when there is one.
                if (accounts.Error != null || account == null)
                {
                    _results.Text = accounts.Error ?? "No account to send it to.";
                    return;
                }
                launch.AccountName = account.Name;
                start(launch);
            }));
        }

        protected override void Dispose(bool disposing)
        {
            // A test still running is stopped when the panel is disposed.
            if (disposing)
                _oddsMaker?.Stop();
            base.Dispose(disposing);
        }
    }
}
