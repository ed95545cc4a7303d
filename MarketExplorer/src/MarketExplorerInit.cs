/*
 * Plugs the Market Explorer into the host program. The host gets instances through GetExtensions
 * and then calls MainInit, which adds two Tools menu entries and registers the window layout. One
 * entry opens a new MarketExplorer form, docked or floating depending on a global setting, and the
 * other opens the AllWindows form.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProGUI;

namespace MarketExplorer
{
    public class MarketExplorerInit : IMainInit
    {
        private readonly IMainProgram _mainProgram;
        /// <summary>
        /// The field is static, so every constructor call overwrites it, and getAppNameInternal
        /// returns the value from the latest instance, or empty before any instance exists.
        /// </summary>
        private static string _appNameInternal = "";

        public MarketExplorerInit(IMainProgram mainProgram)
        {
            _mainProgram = mainProgram;
            _appNameInternal = mainProgram.AppNameInternal;
        }

        public static IList<object> GetExtensions(object mainProgram)
        {
            // Exactly one extension is returned, and the argument must be an IMainProgram or the
            // cast throws.
            return new List<object>(1) { new MarketExplorerInit((IMainProgram)mainProgram) };
        }

        public static string getAppNameInternal()
        {
            return _appNameInternal;
        }

        void IMainInit.MainInit()
        {
            _mainProgram.AddToToolsMenu("Ma&rket Explorer Window", () =>
            {
                clickEvent(_mainProgram.DockPanelMode, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
            }).Image = MarketExplorer.WINDOW_ICON_CACHE.MenuImage;
            _mainProgram.AddToToolsMenu("All Market Explorer Windows", clickEventAllWindows);

            MarketExplorer.RegisterLayout();

        }

        private void clickEventAllWindows()
        {
            AllWindows allWindows = new AllWindows();
            GuiEnvironment.SetWindowOpeningPosition(allWindows, GuiEnvironment.MAIN_FORM_OBJECT);
            allWindows.Show();
        }


        private void clickEvent(bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "")
        {
            MarketExplorer marketExplorer = new MarketExplorer();
            // A docked form gets its context menu wired to the layout manager's opening handler.
            if (GuiEnvironment.openInDockWindow)
            {
                LayoutManager.AddFormToDockPanelForm(marketExplorer, marketExplorer.Text, _mainProgram.MainDockPanelName, _mainProgram.MainDockPanelTitle);
                var menu = LayoutManager.GetContextMenu(marketExplorer);
                if (menu != null)
                {
                    menu.Opening += LayoutManager.Instance().contextMenuStrip_Opening;
                }
            }
            else
            {
                // A floating form is placed relative to the main form before it is shown.
                GuiEnvironment.SetWindowOpeningPosition(marketExplorer, GuiEnvironment.MAIN_FORM_OBJECT);
                marketExplorer.Show();
            }
        }
    }
}
