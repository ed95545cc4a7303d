using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.OddsMakerV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.OddsMakerClassic
{
    /// <summary>
    /// The classic OddsMaker as a v2 window: the settings of a back test (days, side, entry
    /// window, target, stop, exits) to edit, for the strategy of its config.
    /// </summary>
    public class OddsMakerClassicWindow : DockableWindowV2
    {
        public const string FORM_TYPE = "ODDSMAKER_CLASSIC";
        private readonly OmSettings _settings;
        private readonly string _config;

        public OddsMakerClassicWindow(IConnectionMaster connectionMaster, OmSettings settings, string config, string title, OddsMakerConfigMemento memento)
        {
            _settings = settings ?? StartingSettings(memento, 1);
            _config = config ?? "";
            ClientSize = new System.Drawing.Size(360, 320);
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = _settings, ToolbarVisible = false });
            SetOwnName(string.IsNullOrEmpty(title) ? "OddsMaker" : title);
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

        protected override void SaveSettings(XmlNode description)
        {
            description.SetProperty("CONFIG", _config);
            description.SetProperty("DAYS", _settings.Days);
            description.SetProperty("LONG", _settings.Long);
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
