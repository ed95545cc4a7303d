/*
 * Hosts one OddsMakerV2Panel filling a dockable window, and saves and restores it with layouts.
 * SaveLayout writes the panel's config, name and each OmSettings field under fixed property names.
 * RestoreLayout, registered by RegisterLayout under FORM_TYPE, reads the same names back with
 * defaults and builds a new window on the connection named in the node. StartingSettings gives a
 * new window its first settings.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The OddsMaker v2 window: an OddsMakerV2Panel in a window that floats or docks.
    /// </summary>
    public class OddsMakerWindowV2 : DockableWindowV2
    {
        /// <summary>
        /// The layout type name: RegisterLayout maps it to RestoreLayout, SaveLayout stamps it on
        /// saved nodes, and it also keys the icon cache.
        /// </summary>
        public const string FORM_TYPE = "ODDSMAKER_WINDOW_V2";

        /// <summary>
        /// Static, so every window of this type shares one icon cache.
        /// </summary>
        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly OddsMakerV2Panel _panel;

        /// <param name="connectionMaster">The connection the tests run on.</param>
        /// <param name="settings">The settings to start with (StartingSettings).</param>
        /// <param name="config">The alert config tested; empty to choose one.</param>
        /// <param name="name">The strategy's name; empty for the config's.</param>
        /// <param name="description">A saved layout node to restore from; null for none.</param>
        public OddsMakerWindowV2(IConnectionMaster connectionMaster, OmSettings settings, string config, string name, XmlNode description)
        {
            ClientSize = ScaledDefaultClientSize;
            MinimumSize = FloatingMinimum;
            // The panel's constructor already derives StrategyName from the config when no name is
            // given, so the caption note below can use it.
            _panel = new OddsMakerV2Panel(connectionMaster, settings, config, name) { Dock = DockStyle.Fill };
            Controls.Add(_panel);
            _windowIconCache.SetIcon(this);
            SetOwnName("OddsMaker");
            SetCaptionNote(_panel.StrategyName);
            // Only a restored window has a description; PINNED defaults to false when it is
            // absent.
            if (description != null)
                Pinned = XmlHelper.Property(description, "PINNED", false);
        }

        public override WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        protected override Size DefaultClientSize
        {
            get { return new Size(480, 440); }
        }

        /// <summary>
        /// The settings a new window starts with: a copy of the previous ones (defaults when none)
        /// testing the days given.
        /// </summary>
        public static OmSettings StartingSettings(OmSettings previous, int days)
        {
            // Null previous settings give defaults, and days below 1, such as 0 or -5, become 1.
            OmSettings settings = previous?.Copy() ?? new OmSettings();
            settings.Days = days < 1 ? 1 : days;
            return settings;
        }

        /// <summary>Makes OddsMaker v2 windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            // Keys must match those SaveLayout writes. A stored TARGET or STOP of 0 means none and
            // comes back as null, matching SaveLayout writing 0 for null. Out-of-range numbers,
            // such as DAYS 0, are clamped by the panel's setter.
            var settings = new OmSettings
            {
                Days = XmlHelper.Property(description, "DAYS", 1),
                Long = XmlHelper.Property(description, "LONG", true),
                EntryStartMinutes = XmlHelper.Property(description, "ENTRY_START", 0),
                EntryEndMinutes = XmlHelper.Property(description, "ENTRY_END", 0),
                TargetPercent = XmlHelper.Property(description, "TARGET", 0.0) > 0 ? XmlHelper.Property(description, "TARGET", 0.0) : (double?)null,
                StopPercent = XmlHelper.Property(description, "STOP", 0.0) > 0 ? XmlHelper.Property(description, "STOP", 0.0) : (double?)null,
                ExitAfterMinutes = XmlHelper.Property(description, "EXIT_AFTER", 30),
                ExitMinutesBeforeClose = XmlHelper.Property(description, "EXIT_BEFORE_CLOSE", 5)
            };
            // The connection is looked up from the node's CONFIG sibling property CONNECTION, and
            // the description is passed on so the constructor restores PINNED.
            var window = new OddsMakerWindowV2(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")), settings,
                XmlHelper.Property(description, "CONFIG", ""), XmlHelper.Property(description, "NAME", ""), description);
            // Position and docking are restored by LayoutManager.RestoreBase only after the window
            // and its panel are built.
            LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public override void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE, ActualSize, null);
            // Settings are read from the fields at save time, so percent text that does not parse
            // to a positive number is saved as 0 and restores as no target or no stop.
            OmSettings settings = _panel.Settings;
            XmlHelper.SetProperty(description, "CONFIG", _panel.Config);
            XmlHelper.SetProperty(description, "NAME", _panel.StrategyName);
            XmlHelper.SetProperty(description, "DAYS", settings.Days);
            XmlHelper.SetProperty(description, "LONG", settings.Long);
            XmlHelper.SetProperty(description, "ENTRY_START", settings.EntryStartMinutes);
            XmlHelper.SetProperty(description, "ENTRY_END", settings.EntryEndMinutes);
            XmlHelper.SetProperty(description, "TARGET", settings.TargetPercent ?? 0);
            XmlHelper.SetProperty(description, "STOP", settings.StopPercent ?? 0);
            XmlHelper.SetProperty(description, "EXIT_AFTER", settings.ExitAfterMinutes);
            XmlHelper.SetProperty(description, "EXIT_BEFORE_CLOSE", settings.ExitMinutesBeforeClose);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }
    }
}
