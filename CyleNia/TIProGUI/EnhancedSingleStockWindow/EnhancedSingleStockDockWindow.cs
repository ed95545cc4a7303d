using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.SingleStockV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.EnhancedSingleStockWindow
{
    /// <summary>
    /// The single stock window of the classic New menu: the quote of one symbol, floating or in a
    /// dock window.
    /// </summary>
    public class EnhancedSingleStockDockWindow : SingleStockWindowV2
    {
        public new const string FORM_TYPE = "ENHANCED_SINGLE_STOCK";
        public static new readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        public EnhancedSingleStockDockWindow(IConnectionMaster connectionMaster)
            : base(connectionMaster)
        {
            WindowIconCache.SetIcon(this);
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        /// <summary>
        /// Opens a window for the symbol (none when null), docked or placed beside the owner.
        /// </summary>
        public static new EnhancedSingleStockDockWindow OpenNewSingleStockWindow(string symbol, Form owner, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle)
        {
            EnhancedSingleStockDockWindow window = new EnhancedSingleStockDockWindow(GuiEnvironment.FindConnectionMaster(""));
            if (!string.IsNullOrEmpty(symbol))
                window.ShowSymbol(symbol);
            if (dockPanelMode)
            {
                window.DockOnOpening(mainDockPanelName, mainDockPanelTitle);
            }
            else
            {
                GuiEnvironment.SetWindowOpeningPosition(window, owner);
                window.Show();
            }
            return window;
        }

        public static new void RegisterLayout()
        {
            AddRestoreRule(FORM_TYPE, (connectionMaster, description) =>
            {
                EnhancedSingleStockDockWindow window = new EnhancedSingleStockDockWindow(connectionMaster);
                window.ShowSymbol(description.Property("SYMBOLS", ""));
                return window;
            });
        }
    }
}
