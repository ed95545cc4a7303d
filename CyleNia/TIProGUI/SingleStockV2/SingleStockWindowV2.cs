using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.WatchlistV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.SingleStockV2
{
    /// <summary>
    /// The v2 single stock window: the quote of one symbol, which the user types in.
    /// </summary>
    public class SingleStockWindowV2 : WatchlistWindowV2
    {
        public new const string FORM_TYPE = "SINGLE_STOCK_V2";

        public SingleStockWindowV2(IConnectionMaster connectionMaster)
            : base(connectionMaster)
        {
            SetOwnName("Single Stock");
        }

        /// <summary>
        /// Shows the symbol in place of the one shown before.
        /// </summary>
        public void ShowSymbol(string symbol)
        {
            ClearSymbols();
            AddSymbol(symbol);
            SetCaptionNote((symbol ?? "").Trim().ToUpperInvariant());
        }

        protected override string FormType
        {
            get { return FORM_TYPE; }
        }

        protected override void OnSymbolEntered(string symbol)
        {
            ShowSymbol(symbol);
        }

        /// <summary>
        /// Opens a single stock window for the symbol (none when null), docked or placed beside
        /// the owner.
        /// </summary>
        public static SingleStockWindowV2 OpenNewSingleStockWindow(string symbol, Form owner, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle)
        {
            SingleStockWindowV2 window = new SingleStockWindowV2(GuiEnvironment.FindConnectionMaster(""));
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
                SingleStockWindowV2 window = new SingleStockWindowV2(connectionMaster);
                window.ShowSymbol(description.Property("SYMBOLS", ""));
                return window;
            });
        }
    }
}
