using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.OddsMakerV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.OddsMakerClassic
{
    /// <summary>
    /// The classic OddsMaker as a v2 window: the alerts of a back test (Choose alerts), its
    /// settings (days, side, entry window, target, stop, exits) to edit, and Run, which sends the
    /// test through the framework's OddsMaker as OddsMakerV2Panel does. The trades come in the
    /// classic results window (OddsMakerResults); the window's status line sums them up, or says
    /// why the test did not run.
    /// </summary>
    public class OddsMakerClassicWindow : DockableWindowV2
    {
        public const string FORM_TYPE = "ODDSMAKER_CLASSIC";
        private readonly IConnectionMaster _connectionMaster;
        private readonly OmSettings _settings;
        private readonly ToolStripButton _choose = new ToolStripButton("Choose alerts...");
        private readonly ToolStripButton _run = new ToolStripButton("Run");
        private readonly ToolStripLabel _configLabel = new ToolStripLabel();
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(4) };
        private string _config;
        private string _title;
        private OddsMaker _oddsMaker;

        public OddsMakerClassicWindow(IConnectionMaster connectionMaster, OmSettings settings, string config, string title, OddsMakerConfigMemento memento)
        {
            _connectionMaster = connectionMaster;
            _settings = settings ?? StartingSettings(memento, 1);
            _config = config ?? "";
            _title = title ?? "";
            ClientSize = new System.Drawing.Size(360, 360);
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = _settings, ToolbarVisible = false });
            Controls.Add(_status);
            // Items added after the strip is made: Mono's ToolStrip draws none given to its constructor.
            ToolStrip tools = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            tools.Items.AddRange(new ToolStripItem[] { _choose, _run, new ToolStripSeparator(), _configLabel });
            Controls.Add(tools);
            _choose.Click += (sender, e) => ChooseAlerts();
            _run.Click += (sender, e) => Run();
            SetOwnName(_title == "" ? "OddsMaker" : _title);
            ShowConfig();
        }

        /// <summary>
        /// The settings a new test starts with: days of history, and the side of the saved
        /// configuration when there is one.
        /// </summary>
        public static OmSettings StartingSettings(OddsMakerConfigMemento from, int days)
        {
            OmSettings settings = new OmSettings { Days = days };
            if (null != from)
                settings.Long = from.Long;
            return settings;
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        private string StrategyName
        {
            get { return _title != "" ? _title : GuiEnvironment.GetWindowName(_config); }
        }

        private void ShowConfig()
        {
            _configLabel.Text = _config == "" ? "No alerts chosen" : StrategyName == "" ? "Alerts chosen" : StrategyName;
            SetCaptionNote(_config == "" ? "" : StrategyName);
        }

        private void ChooseAlerts()
        {
            ConfigWindowWrapper window = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            window.InitialConfig = _config;
            window.AllowOkayImmediately = true;
            window.ShowIt();
            if (window.Canceled)
                return;
            _config = window.Strategy.MakeConfigString();
            ShowConfig();
        }

        /// <summary>
        /// Sends the test of the chosen alerts with the settings shown; its trades open in a
        /// results window.
        /// </summary>
        private void Run()
        {
            if (_config == "")
            {
                _status.Text = "Choose the alerts first.";
                return;
            }
            _oddsMaker?.Stop();
            OddsMakerRequest request = OddsMakerV2Panel.RequestFor(_config, _settings);
            _oddsMaker = _connectionMaster?.OddsMakerManager?.GetOddsMaker(request);
            if (_oddsMaker == null)
            {
                _status.Text = "Not connected.";
                return;
            }
            OddsMaker running = _oddsMaker;
            string name = StrategyName;
            running.OddsMakerCSV += (csv, sender) => this.BeginInvokeIfRequired(() =>
            {
                if (sender != _oddsMaker)
                    return;
                _status.Text = OddsMakerV2Panel.Summary(OmResults.FromCsv(csv));
                OddsMakerResults results = new OddsMakerResults(request, _connectionMaster, null, name, null);
                GuiEnvironment.SetWindowOpeningPosition(results, this);
                results.Show();
                results.SetCSV(csv);
            });
            running.OddsMakerStatus += sender => this.BeginInvokeIfRequired(() =>
            {
                if (sender == _oddsMaker && sender.OddsMakerDisposition == OddsMakerDisposition.Stopped)
                    _status.Text = OddsMakerV2Panel.StoppedText;
            });
            _status.Text = "Running...";
            running.Start();
        }

        protected override void SaveSettings(XmlNode description)
        {
            description.SetProperty("CONFIG", _config);
            description.SetProperty("DAYS", _settings.Days);
            description.SetProperty("LONG", _settings.Long);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _oddsMaker?.Stop();
            base.Dispose(disposing);
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                OmSettings settings = new OmSettings { Days = description.Property("DAYS", 1), Long = description.Property("LONG", true) };
                return new OddsMakerClassicWindow(connectionMaster, settings, description.Property("CONFIG", ""), "", null);
            });
        }
    }
}
