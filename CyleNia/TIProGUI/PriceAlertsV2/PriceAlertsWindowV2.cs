using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.PriceAlertsV2
{
    /// <summary>
    /// The v2 price alerts window; one is open at a time (FindOpen), and it comes to the front
    /// when a price alert goes off (ShowForAlert).
    /// </summary>
    public class PriceAlertsWindowV2 : DockableWindowV2
    {
        public const string FORM_TYPE = "PRICE_ALERTS_V2";

        public PriceAlertsWindowV2(IConnectionMaster connectionMaster)
        {
            ClientSize = ScaledDefaultClientSize;
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill };
            grid.SetGridDefaults();
            Controls.Add(grid);
            SetOwnName("Price Alerts");
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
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
