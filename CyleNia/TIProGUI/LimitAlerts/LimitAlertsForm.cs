using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// The price alerts window: the user sets an alert and sees the alerts kept on the server
    /// (LimitAlertsView). The window follows GuiEnvironment.LimitAlertsMessageManager once the
    /// main window starts it (AttachLimitAlertsManagerListening).
    /// </summary>
    public class LimitAlertsForm : Form, ISaveLayout
    {
        public const string FORM_TYPE = "LIMIT_ALERTS";

        /// <summary>True while logged in as the demo user: the window opens smaller.</summary>
        public static bool inDemoMode;

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly LimitAlertsView _view;

        /// <param name="connectionMaster">The connection the window was opened for; the alerts come through GuiEnvironment.LimitAlertsMessageManager.</param>
        public LimitAlertsForm(IConnectionMaster connectionMaster)
        {
            Text = "Price Alerts";
            Size = inDemoMode ? new Size(480, 260) : new Size(600, 360);
            _windowIconCache.SetIcon(this);
            _view = new LimitAlertsView(this);
        }

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return _windowIconCache; }
        }

        public bool Pinned { get; set; }

        /// <summary>Makes price alerts windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            LimitAlertsForm form = new LimitAlertsForm(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")));
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }

        /// <summary>
        /// Follows GuiEnvironment.LimitAlertsMessageManager (again, once the main window started
        /// it or a new one) and shows its alerts.
        /// </summary>
        public void AttachLimitAlertsManagerListening()
        {
            _view.Attach();
        }
    }
}
