using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.LimitAlerts;
using CyleNia.XML;

namespace CyleNia.TIProGUI.PriceAlertsV2
{
    /// <summary>
    /// The v2 price alerts window: the price alerts of the classic window (the alerts that
    /// GuiEnvironment.LimitAlertsMessageManager keeps on the server), shown and set as there
    /// (LimitAlertsView). One is open at a time (FindOpen), and it comes to the front when a
    /// price alert goes off (ShowForAlert).
    /// </summary>
    public class PriceAlertsWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "PRICE_ALERTS_V2";

        /// <param name="connectionMaster">The connection the window was opened for; the alerts come through GuiEnvironment.LimitAlertsMessageManager, which the main window starts on it.</param>
        public PriceAlertsWindowV2(IConnectionMaster connectionMaster)
        {
            ClientSize = ScaledDefaultClientSize;
            new LimitAlertsView(this);
            SetOwnName("Price Alerts");
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override Size DefaultClientSize
        {
            get { return new Size(600, 330); }
        }

        /// <summary>
        /// Takes the size of the classic price alerts window of a saved layout (its WINDOW node).
        /// </summary>
        public void BorrowFromClassic(XmlNode classicWindow)
        {
            if (null == classicWindow)
                return;
            Width = classicWindow.Property("Width", Width);
            Height = classicWindow.Property("Height", Height);
        }

        /// <summary>
        /// A price alert went off: the window comes to the front.
        /// </summary>
        public void ShowForAlert()
        {
            ShowForUse();
        }

        public static PriceAlertsWindowV2 FindOpen()
        {
            return FindOpenWindow<PriceAlertsWindowV2>();
        }

        public static void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) => new PriceAlertsWindowV2(connectionMaster));
        }
    }
}
