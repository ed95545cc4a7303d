/*
 * Adds the v2 window entries to the main form's New menu and to the docks' add menus, and opens
 * each kind of v2 window on request. Most openers follow one path: record a use case, look for a
 * default layout file first in the layout manager's directory and then in the shared defaults
 * folder, restore the first file found through the layout manager, and otherwise construct the
 * window and pass it to OpenNewWindowV2. Editors and screens that should exist once are looked up
 * with FindOpen and brought forward instead. Dock entries all go through CreateInDock, which
 * focuses the chosen dock and turns on GuiEnvironment.openInDockWindow only while the window is
 * created. The Welcome screen gets its delegates from this form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.AssistantV2;
using CyleNia.TIProGUI.ChannelBarV2;
using CyleNia.TIProGUI.DockV2;
using CyleNia.TIProGUI.EocV2;
using CyleNia.TIProGUI.FormulaEditorV2;
using CyleNia.TIProGUI.HollyV2;
using CyleNia.TIProGUI.ModernConfig;
using CyleNia.TIProGUI.MultiStrategyV2;
using CyleNia.TIProGUI.PriceAlertsV2;
using CyleNia.TIProGUI.SymbolListEditorV2;
using CyleNia.TIProGUI.TopListV2;
using CyleNia.TIProGUI.WelcomeV2;
using CyleNia.TIProData.Configuration;
using CyleNia.XML;

namespace EldeLio
{
    public partial class MainForm
    {
        /// <summary>
        /// End of Candle menu entries for <see cref="CyleNia.TIProGUI.EocV2.EocWindowV2"/>.
        /// </summary>
        private void AddEocWindowV2Menus()
        {
            // The menu calls NewEocWindowV2 back with the EocKind the user picked, so one handler
            // serves every kind.
            var eocMenu = CyleNia.TIProGUI.EocV2.EocMenu.Create(NewEocWindowV2);
            eocMenu.Image = new CyleNia.TIProGUI.WindowIconCache("END_OF_CANDLE").MenuImage;
            InsertAfterClassicItem("Premium RBI and GBI", eocMenu);
            // For each kind, the dock menu gets a function that takes a dock and opens that kind
            // on it through CreateInDock.
            CyleNia.TIProGUI.EocV2.EocMenu.RegisterInDockMenu(kind => dock => CreateInDock(dock, () => NewEocWindowV2(kind)));
        }

        private void NewEocWindowV2(EocKind kind)
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewEocV2." + kind.Code, _sendManager);
            // Ends in a backslash so a bare file name can be appended directly.
            string loadedDir = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            XmlNode doc = null;
            // The user's layout directory is searched before the shared defaults, and the loop
            // breaks on the first file that exists, so a user copy hides the shared one.
            foreach (string dir in new[]
            {
                _layoutManager.Directory + "\\DEFAULT_END_OF_CANDLE_V2.WTI",
                loadedDir + "DEFAULT_END_OF_CANDLE_V2.WTI"
            }) { if (File.Exists(dir)) { doc = _layoutManager.GetXmlFromFile(dir); break; } }
            // A found file is restored only when ApplyKind returns true for the requested kind;
            // otherwise the code falls through and builds a fresh window even though a file
            // existed.
            if (doc != null && EocWindowV2.ApplyKind(doc, kind))
            {
                // Set before Restore and not cleared in this method.
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                // The current openInDockWindow value is passed through, so a call made from
                // CreateInDock restores the layout into the focused dock.
                _layoutManager.Restore(doc, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                return;
            }
            // Reached when no default file exists or ApplyKind returned false.
            OpenNewWindowV2(new EocWindowV2(_connectionMaster, kind));
        }

        /// <summary>
        /// A Holly window, restored from its default file when one exists or
        /// directly constructed otherwise.
        /// </summary>
        private void OpenHollyWindowV2(string defaultFileName, Func<HollyWindowV2> make)
        {
            // Same two-place lookup as the End of Candle opener, with the file name supplied by
            // the caller.
            string loadedDir = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            XmlNode doc = null;
            foreach (string dir in new[] { _layoutManager.Directory + "\\" + defaultFileName, loadedDir + defaultFileName })
            {
                if (File.Exists(dir)) { doc = _layoutManager.GetXmlFromFile(dir); break; }
            }
            if (doc != null)
            {
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(doc, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                return;
            }
            // The factory runs only on this path, so no window is built when a default file is
            // restored.
            OpenNewWindowV2(make());
        }

        private void NewAiTradesWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.AiTradesV2", _sendManager);
            // The lambda delays construction until OpenHollyWindowV2 knows no default file exists.
            OpenHollyWindowV2("DEFAULT_AITRADES_V2.WTI", () => new AiTradesWindowV2(_connectionMaster));
        }

        private void NewAiStrategyWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.AiStrategyV2", _sendManager);
            OpenHollyWindowV2("DEFAULT_AISTRATEGY_V2.WTI", () => new AiStrategyWindowV2(_connectionMaster));
        }

        /// <summary>
        /// A new AI Trades window showing the given strategy.
        /// </summary>
        private void OpenAiTradesWindowV2(string strategy)
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.AiTradesV2.ForStrategy", _sendManager);
            var window = new AiTradesWindowV2(_connectionMaster);
            // The strategy is set before the window opens, and this path skips the default layout
            // lookup.
            window.View.ShowStrategy(strategy);
            OpenNewWindowV2(window);
        }

        /// <summary>
        /// Symbol lists editor.
        /// </summary>
        private void NewSymbolListEditorV2(bool forceNew = false)
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.SymbolListsV2", _sendManager);
            // With forceNew true the open-editor check is skipped. The dock menu passes true and
            // the Welcome card passes false, so only the Welcome card reuses an existing editor.
            var open = forceNew ? null : SymbolListEditorWindowV2.FindOpen();
            // Reuse stops here, before any layout file is read.
            if (open != null) { open.ShowForUse(); return; }
            string loadedDir = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            XmlNode doc = null;
            foreach (string dir in new[] { _layoutManager.Directory + "\\DEFAULT_SYMBOLLISTS_V2.WTI", loadedDir + "DEFAULT_SYMBOLLISTS_V2.WTI" })
            {
                if (File.Exists(dir)) { doc = _layoutManager.GetXmlFromFile(dir); break; }
            }
            if (doc != null)
            {
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(doc, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                return;
            }
            OpenNewWindowV2(new SymbolListEditorWindowV2(_connectionMaster, new SymbolListEditorSettings()));
        }

        /// <summary>
        /// Price Alerts window.
        /// </summary>
        private void NewPriceAlertsWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewPriceAlertsV2", _sendManager);
            string loadedDir = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            XmlNode doc = null;
            foreach (string dir in new[] { _layoutManager.Directory + "\\DEFAULT_PRICEALERTS_V2.WTI", loadedDir + "DEFAULT_PRICEALERTS_V2.WTI" })
            {
                if (File.Exists(dir)) { doc = _layoutManager.GetXmlFromFile(dir); break; }
            }
            if (doc != null)
            {
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(doc, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                return;
            }
            // Built only when no v2 default layout exists.
            var window = new PriceAlertsWindowV2(_connectionMaster);
            // Borrow the classic Limit Alerts layout when one is stored.
            string limitFile = _layoutManager.Directory + "\\DEFAULT_LIMITALERTS.WTI";
            // The shared-defaults copy uses the _limitAlertsFileName field, while the
            // layout-directory copy uses a fixed name.
            string loadedLimit = loadedDir + _limitAlertsFileName;
            // Layout directory first, then shared defaults, otherwise null, so nothing is borrowed
            // when neither file exists.
            string storedLimit = File.Exists(limitFile) ? limitFile : File.Exists(loadedLimit) ? loadedLimit : null;
            // Only the WINDOW node of the classic file is handed to the new window.
            if (storedLimit != null)
                window.BorrowFromClassic((XmlNode)XmlHelper.Node(_layoutManager.GetXmlFromFile(storedLimit), "WINDOW"));
            OpenNewWindowV2(window);
        }

        /// <summary>
        /// Multi-strategy dashboard.
        /// </summary>
        private void NewMultiStrategyWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewMultiStratV2", _sendManager);
            string loadedDir = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            XmlNode doc = null;
            foreach (string dir in new[] { _layoutManager.Directory + "\\DEFAULT_MULTI_V2.WTI", loadedDir + "DEFAULT_MULTI_V2.WTI" })
            {
                if (File.Exists(dir)) { doc = _layoutManager.GetXmlFromFile(dir); break; }
            }
            if (doc != null)
            {
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(doc, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                return;
            }
            // Reached only when no v2 default layout was found.
            var window = new MultiStrategyWindowV2(_connectionMaster);
            // Fall back to the classic dashboard's stored layout.
            string multiDir = _layoutManager.Directory + "\\DEFAULT_MULTI.WTI";
            string loadedMulti = loadedDir + _multiFileName;
            // Same precedence as the Price Alerts fallback: the layout-directory file, then the
            // shared copy named by _multiFileName, then null.
            string stored = File.Exists(multiDir) ? multiDir : File.Exists(loadedMulti) ? loadedMulti : null;
            if (stored != null) window.AddCandidates(MsLayout.Find(_layoutManager.GetXmlFromFile(stored), ""));
            // The configured starter strategies are added only when the classic layout added none
            // or no classic layout was found; "***" is the fallback PropertyForCulture returns
            // when the property is missing.
            if (window.Strategies.Count == 0) window.AddCandidates(MsStarter.From(XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_MULTI_STRATEGY_WINDOW_DEFAULT"), "TEXT", "***")));
            OpenNewWindowV2(window);
            // Checked after the window is open, so the add card is shown on a visible window when
            // both sources gave no strategies.
            if (window.Strategies.Count == 0) window.ShowAddCard("windows");
        }

        /// <summary>
        /// The AI assistant, only while someone is logged in.
        /// </summary>
        private void NewAssistantWindowV2()
        {
            // A UserId of zero or less returns before the use case is recorded, so nothing is
            // logged and no window appears.
            if (CyleNia.TIProGUI.GuiEnvironment.UserId <= 0) return;
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewAssistantV2", _sendManager);
            OpenNewWindowV2(new AssistantWindowV2(_connectionMaster));
        }

        /// <summary>
        /// The Welcome screen, reusing an open one.
        /// </summary>
        private void NewWelcomeWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.WelcomeScreenV2", _sendManager);
            var open = WelcomeWindowV2.FindOpen();
            // An existing Welcome window is brought forward instead of a second one being created.
            if (open != null) { open.ShowForUse(); return; }
            OpenNewWindowV2(new WelcomeWindowV2(_connectionMaster));
        }

        /// <summary>
        /// Wires the Welcome screen's delegates to this form and adds its menu entries.
        /// </summary>
        private void AddWelcomeV2()
        {
            // A delegate rather than a string, so the address is read from _appConfig each time
            // the Welcome screen asks for it.
            WelcomeWindowV2.WelcomePageAddress = () => XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "WELCOME_SCREEN"), "TEXT", "");
            WelcomeWindowV2.ConfigureAndOpen = ConfigureAndOpenV2;
            WelcomeWindowV2.HostCommand = WelcomeHostCommand;
            // Every command except check-for-updates is reported as available, but
            // WelcomeHostCommand acts only on the three it switches on.
            WelcomeWindowV2.HostCommandAvailable = command => command != "check-for-updates";
            // The destinations the Welcome cards can open.
            WelcomeWindows.Register("alert", NewAlertWindowV2);
            // Each key maps a Welcome card to the same opener the menus use, so card and menu
            // behave alike.
            WelcomeWindows.Register("toplist", NewTopListWindowV2);
            WelcomeWindows.Register("multistrategy", NewMultiStrategyWindowV2);
            WelcomeWindows.Register("comparecount", NewCompareCountWindowV2);
            WelcomeWindows.Register("marketexplorer", NewMarketExplorerWindowV2);
            WelcomeWindows.Register("singlestock", NewSingleStockWindowV2);
            WelcomeWindows.Register("chart", () => newChartV2ToolStripMenuItem_Click(this, EventArgs.Empty));
            WelcomeWindows.Register("watchlist", NewWatchlistWindowV2);
            WelcomeWindows.Register("pricealerts", NewPriceAlertsWindowV2);
            // false means the card reuses an open Symbol Lists editor.
            WelcomeWindows.Register("symbollists", () => NewSymbolListEditorV2(false));
            WelcomeWindows.Register("oddsmaker", NewChosenOddsMakerWindow);
            WelcomeWindows.Register("formula", () =>
            {
                // Reuse an open editor instead of stacking a new one.
                var open = FormulaEditorWindowV2.FindOpen();
                if (open == null) OpenNewWindowV2(new FormulaEditorWindowV2(_connectionMaster));
                else open.ShowForUse();
            });
            WelcomeWindows.Register("assistant", NewAssistantWindowV2);
            // Hidden in the _optimaBuild build and given the classic Welcome entry's image.
            _welcomeV2MenuItem = new System.Windows.Forms.ToolStripMenuItem("Welcome Screen v2") { Visible = !_optimaBuild, Image = welcomeScreenToolStripMenuItem.Image };
            _welcomeV2MenuItem.Click += (s, e) => NewWelcomeWindowV2();
            int welcomeIndex = newToolStripMenuItem.DropDownItems.IndexOf(welcomeScreenToolStripMenuItem);
            // Placed right after the classic Welcome entry. IndexOf returns -1 when that entry is
            // missing, so the new item goes to the top.
            newToolStripMenuItem.DropDownItems.Insert(welcomeIndex >= 0 ? welcomeIndex + 1 : 0, _welcomeV2MenuItem);
            DockAddMenu.Register("Welcome Screen v2", dock => CreateInDock(dock, NewWelcomeWindowV2));
        }

        /// <summary>
        /// The Welcome cards' configuration hand-off: the configuration window,
        /// its finished string straight into the Top List or Alert window it configures.
        /// </summary>
        private void ConfigureAndOpenV2(ConfigurationType kind, string config)
        {
            // The incoming string seeds the dialog, and AllowOkayImmediately lets OK be pressed
            // without an edit.
            var config2 = new ModernConfigWindowWrapper(kind, _connectionMaster) { InitialConfig = config, AllowOkayImmediately = true };
            config2.ShowIt();
            // Canceled is read right after ShowIt returns, and a cancel opens nothing.
            if (config2.Canceled) return;
            string configurationString = config2.Strategy.MakeConfigString();
            // TopList opens a Top List window, and any other ConfigurationType opens an Alert
            // window with the same string.
            DockableWindowV2 target = kind == ConfigurationType.TopList
                ? (DockableWindowV2)new TopListWindowV2(_connectionMaster, configurationString)
                : new AlertWindowV2(_connectionMaster, configurationString);
            OpenNewWindowV2(target);
        }

        /// <summary>
        /// WelcomeWindowV2.HostCommand routed onto the standard menu handlers.
        /// </summary>
        private void WelcomeHostCommand(string command)
        {
            // The switch has no default, so any other command is ignored.
            switch (command)
            {
                case "load-cloud": loadFromCloudToolStripMenuItem_Click(this, EventArgs.Empty); break;
                case "contact-support": contactSupportToolStripMenuItem_Click(this, EventArgs.Empty); break;
                case "about": aboutToolStripMenuItem_Click(this, EventArgs.Empty); break;
            }
        }

        /// <summary>
        /// Keeps the assistant's menu entry right after the classic assistant entry.
        /// </summary>
        private void PlaceAssistantV2MenuItem()
        {
            // Nothing moves when the v2 item was never created or the classic assistant entry is
            // not in the New menu.
            if (_assistantV2MenuItem == null) return;
            var items = newToolStripMenuItem.DropDownItems;
            if (items.IndexOf(newGPTHelpToolStripMenuItem) < 0) return;
            // The item is removed before the target index is read, so the index reflects the list
            // without it. Example: v2 at 2 and classic at 5; after removal classic is at 4, and
            // the item is inserted at 5, right after it.
            items.Remove(_assistantV2MenuItem);
            items.Insert(items.IndexOf(newGPTHelpToolStripMenuItem) + 1, _assistantV2MenuItem);
        }

        private void AddDockWindowV2Menus()
        {
            // Shown only in dock panel mode.
            var dockItem = new System.Windows.Forms.ToolStripMenuItem("New Dock Window v2") { Visible = _dockPanelMode };
            dockItem.Click += (s, e) => NewDockWindowV2();
            int dockIndex = newToolStripMenuItem.DropDownItems.IndexOf(newDockWindowToolStripMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(dockIndex >= 0 ? dockIndex + 1 : 0, dockItem);
            var channelBarItem = new System.Windows.Forms.ToolStripMenuItem("Channel Bar v2");
            channelBarItem.Click += (s, e) => NewNativeChannelBar();
            var dockedChannelBarItem = new System.Windows.Forms.ToolStripMenuItem("New Docked Channel Bar v2") { Visible = _dockPanelMode };
            // When CoachTakesTheChannelRow returns true, no docked channel bar is created.
            dockedChannelBarItem.Click += (s, e) => { if (!CoachTakesTheChannelRow()) NewNativeDockedChannelBar(); };
            // Kept in a field so the docked entry can be reached after this method returns.
            _dockedChannelBarMenuItem = dockedChannelBarItem;
            int channelBarIndex = newToolStripMenuItem.DropDownItems.IndexOf(newDockedChannelBarToolStripMenuItem);
            // With the classic docked entry at index k, the two items land at k+1 and k+2. If it
            // is missing, both are inserted at 0 and the docked item, inserted second, ends up
            // above the plain one.
            newToolStripMenuItem.DropDownItems.Insert(channelBarIndex >= 0 ? channelBarIndex + 1 : 0, channelBarItem);
            newToolStripMenuItem.DropDownItems.Insert(channelBarIndex >= 0 ? channelBarIndex + 2 : 0, dockedChannelBarItem);
            // The Channel Bar page's address, read off the configuration tree.
            ChannelBarWindowV2.PageAddress = ChannelBarAddress;
            // The docks' add menus.
            DockAddMenu.Register("Channel Bar v2", AddNativeChannelBarTo);
            DockAddMenu.Register("Alert Window v2", dock => CreateInDock(dock, NewAlertWindowV2));
            DockAddMenu.Register("Top List Window v2", dock => CreateInDock(dock, NewTopListWindowV2));
            DockAddMenu.Register("Watchlist Window v2", dock => CreateInDock(dock, NewWatchlistWindowV2));
            DockAddMenu.Register("Market Explorer Window v2", dock => CreateInDock(dock, NewMarketExplorerWindowV2));
            DockAddMenu.Register("Compare Count Window v2", dock => CreateInDock(dock, NewCompareCountWindowV2));
            // This registration also passes a function returning
            // GuiEnvironment.ChosenOddsMakerName, which is read when the menu calls it rather than
            // now.
            DockAddMenu.Register("OddsMaker", () => GuiEnvironment.ChosenOddsMakerName, dock => CreateInDock(dock, NewChosenOddsMakerWindow));
            DockAddMenu.Register("Single Stock Window v2", dock => CreateInDock(dock, NewSingleStockWindowV2));
            DockAddMenu.Register("Multi-Strategy Window v2", dock => CreateInDock(dock, NewMultiStrategyWindowV2));
            DockAddMenu.Register("Chart v2", dock => CreateInDock(dock, () => newChartV2ToolStripMenuItem_Click(this, EventArgs.Empty)));
            DockAddMenu.Register("Price Alerts v2", dock => CreateInDock(dock, NewPriceAlertsWindowV2));
            // true forces a new editor, so each dock gets its own even when one is already open.
            DockAddMenu.Register("Symbol Lists v2", dock => CreateInDock(dock, () => NewSymbolListEditorV2(true)));
            // From a dock, reuse the open editor, moving it to this dock when it
            // sits elsewhere.
            DockAddMenu.Register("Formula Editor", dock =>
            {
                // The Formula Editor is reused across docks, not duplicated.
                var open = FormulaEditorWindowV2.FindOpen();
                // No editor open: create one inside the chosen dock.
                if (open == null) { CreateInDock(dock, () => OpenNewWindowV2(new FormulaEditorWindowV2(_connectionMaster))); return; }
                // Already in this dock: just bring it forward.
                if (open.CurrentDock == dock) { open.ShowForUse(); return; }
                // Open in another dock: move it here instead of creating a second.
                open.MoveToDock(dock);
            });
            DockAddMenu.Register("AI Assistant v2", dock => CreateInDock(dock, NewAssistantWindowV2));
            // The dock menu's channel bar action and the Channel Bar v2 entry above call the same
            // method.
            DockAddMenu.AddChannelBar = AddNativeChannelBarTo;
        }

        private void NewDockWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewDockV2", _sendManager);
            // Uses the main dock panel's name and title with the Style2k look.
            MainDockForm form = _layoutManager.CreateDockPanelForm(_mainDockPanelName, _mainDockPanelTitle, DockLook.Style2k);
            form.ChangeWindowTitleWhenIdle();
        }

        /// <summary>
        /// The Channel Bar page's address off the configuration tree.
        /// </summary>
        private string ChannelBarAddress(bool docked)
        {
            string list = "";
            try { list = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR_LIST"), "TEXT", ""); } catch (Exception) { list = ""; }
            return ChannelBarWindowV2.ListAddress(list);
        }

        /// <summary>
        /// The native Channel Bar.
        /// </summary>
        private void NewNativeChannelBar()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.ChannelBarV2", _sendManager);
            ChannelBarWindowV2.Open();
        }

        /// <summary>
        /// The native Channel Bar on a new dock window.
        /// </summary>
        private void NewNativeDockedChannelBar()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.Tools.ChannelBarV2Docked", _sendManager);
            // The new dock is named NewChannel, and the bar is added to it at once.
            MainDockForm newDockPanel = _layoutManager.CreateDockPanelForm("NewChannel", "New Channel", DockLook.Style2k);
            AddNativeChannelBarTo(newDockPanel);
        }

        /// <summary>
        /// Adds the native Channel Bar to a dock, or shows the one the dock
        /// already holds.
        /// </summary>
        private void AddNativeChannelBarTo(MainDockForm dock)
        {
            // A null or disposed dock is ignored without error.
            if (dock == null || dock.IsDisposed) return;
            // When the dock already reports a channel bar, no new one is added.
            if (dock.ContainsChannelBarForm())
            {
                // One channel bar per dock.
                var open = System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<ChannelBarWindowV2>(dock.ChildForms), f => !f.IsDisposed);
                // If the dock reports a channel bar but no live v2 bar is found, nothing is shown
                // or added.
                if (open != null) open.ShowForUse();
                return;
            }
            var bar = new ChannelBarWindowV2();
            // The dock is focused before the add call, which is also given the dock's name and
            // text.
            _layoutManager.DockPanelFormFocused = dock;
            LayoutManager.AddFormToDockPanelForm(bar, bar.Text, dock.Name, dock.Text, "");
        }

        /// <summary>
        /// Adds the classic Channel Bar to a dock.
        /// </summary>
        private void AddChannelBarTo(MainDockForm dock)
        {
            // The classic bar is built by CreateDockedChannelBar and added with the same
            // focus-then-add steps as the native one.
            var form = CreateDockedChannelBar();
            _layoutManager.DockPanelFormFocused = dock;
            LayoutManager.AddFormToDockPanelForm(form, form.Text, dock.Name, dock.Text, "");
        }

        /// <summary>
        /// Put up a window of any kind on a chosen dock: the docking-mode flag
        /// is lit for exactly the moment the window comes up.
        /// </summary>
        private void CreateInDock(MainDockForm dock, Action create)
        {
            // The previous value is saved so the flag goes back to what it was, not to false.
            bool dockingWas = CyleNia.TIProGUI.GuiEnvironment.openInDockWindow;
            // The dock is focused before the window is created, and this focus is not reset
            // afterwards.
            _layoutManager.DockPanelFormFocused = dock;
            CyleNia.TIProGUI.GuiEnvironment.openInDockWindow = true;
            // The finally block restores the flag even if create throws, so a failed open does not
            // leave later windows in docking mode.
            try { create(); }
            finally { CyleNia.TIProGUI.GuiEnvironment.openInDockWindow = dockingWas; }
        }
    }
}
