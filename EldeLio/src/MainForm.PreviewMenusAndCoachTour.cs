/*
 * Adds the v2 preview entries to the main window's menus, and runs two guided flows: a coach tour
 * and a "take the tour" rerun of the first-run steps. The coach tour gets a CoachHost of callbacks
 * from CoachHostFor. Through them it opens windows, reads on-screen rectangles to point at, and
 * opens or closes the v2 toolbar's New menu; a callback whose feature is unavailable at start is
 * left null. The alert and channel row helpers share the _coachRowRevealed flag, so only one of
 * those rows can be tracked at a time. Take the tour saves the person's layout to a file named in
 * _tourLayoutFile, closes every window and reruns the first-run steps. Afterwards the file is
 * either restored and deleted, or moved to Backups. Most steps catch and log their own exceptions,
 * so a failure does not reach the menu click that started it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.AssistantV2;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.TIProGUI.FirstRunV2;
using CyleNia.TIProGUI.ModernConfig;
using CyleNia.TIProGUI.TopListV2;
using CyleNia.TIProGUI.WelcomeV2;
using CyleNia.XML;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        /// <summary>
        /// Builds the v2 entries and inserts each right after its v1 counterpart. When the
        /// counterpart is missing, IndexOf returns -1 and the guard puts the new item at index 0,
        /// the top of the list. For example, a v1 alert item at index 3 puts the v2 alert item at
        /// 4. Every index is looked up again just before its insert, because each earlier insert
        /// shifts the items below it.
        /// </summary>
        private void AddModernConfigPreviewMenus()
        {
            ToolStripMenuItem topListItem = new ToolStripMenuItem("New Top List Window v2");
            topListItem.Click += (s, e) => NewTopListWindowV2();
            ToolStripMenuItem alertItem = new ToolStripMenuItem("New Alert Window v2");
            // A running coach tour gets the first chance at this click. Only when
            // CoachTakesTheAlertRow is false (no tour, the tour declines, or the check throws)
            // does a normal alert window open.
            alertItem.Click += (s, e) =>
            {
                if (!CoachTakesTheAlertRow())
                {
                    NewAlertWindowV2();
                }
            };
            // Kept so the coach helpers can check whether this row is Available and ask the
            // toolbar view for its bounds.
            _alertWindowMenuItem = alertItem;
            int alertIndex = newToolStripMenuItem.DropDownItems.IndexOf(newAlertWindowToolStripMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(alertIndex >= 0 ? alertIndex + 1 : 0, alertItem);
            int topListIndex = newToolStripMenuItem.DropDownItems.IndexOf(newTopListWindowMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(topListIndex >= 0 ? topListIndex + 1 : 0, topListItem);

            ToolStripMenuItem watchlistItem = new ToolStripMenuItem("New Watchlist Window v2");
            watchlistItem.Click += (s, e) => NewWatchlistWindowV2();
            // Needs no -1 guard: topListItem was inserted just above, so IndexOf always finds it.
            // The market explorer item below is placed the same way after this one, so these three
            // inserts must stay in this order.
            newToolStripMenuItem.DropDownItems.Insert(newToolStripMenuItem.DropDownItems.IndexOf(topListItem) + 1, watchlistItem);

            ToolStripMenuItem marketExplorerItem = new ToolStripMenuItem("New Market Explorer Window v2");
            marketExplorerItem.Click += (s, e) => NewMarketExplorerWindowV2();
            newToolStripMenuItem.DropDownItems.Insert(newToolStripMenuItem.DropDownItems.IndexOf(watchlistItem) + 1, marketExplorerItem);

            ToolStripMenuItem compareCountItem = new ToolStripMenuItem("New Compare Count Window v2");
            compareCountItem.Click += (s, e) => NewCompareCountWindowV2();
            int compareCountIndex = newToolStripMenuItem.DropDownItems.IndexOf(newCompareCountWindowToolStripMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(compareCountIndex >= 0 ? compareCountIndex + 1 : 0, compareCountItem);

            // Strategy Lab is a top-level menu placed right after the New menu, and it borrows
            // that menu's font so the two match.
            ToolStripMenuItem strategyLabItem = new ToolStripMenuItem("Strategy Lab")
            {
                Name = "strategyLabToolStripMenuItem",
                Font = newToolStripMenuItem.Font
            };
            ToolStripMenuItem oddsMakerItem = new ToolStripMenuItem(GuiEnvironment.ChosenOddsMakerName);
            oddsMakerItem.Click += (s, e) => NewChosenOddsMakerWindow();
            strategyLabItem.DropDownItems.Add(oddsMakerItem);
            // The chosen odds maker can change after the menu is built, so the label is refreshed
            // each time the menu opens rather than only being set once.
            strategyLabItem.DropDownOpening += (s, e) => oddsMakerItem.Text = GuiEnvironment.ChosenOddsMakerName;
            menuStrip1.Items.Insert(menuStrip1.Items.IndexOf(newToolStripMenuItem) + 1, strategyLabItem);

            ToolStripMenuItem singleStockItem = new ToolStripMenuItem("New Single Stock Window v2");
            singleStockItem.Click += (s, e) => NewSingleStockWindowV2();
            int singleStockIndex = newToolStripMenuItem.DropDownItems.IndexOf(newSingleStockToolStripMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(singleStockIndex >= 0 ? singleStockIndex + 1 : 0, singleStockItem);

            ToolStripMenuItem multiStrategyItem = new ToolStripMenuItem("New Multi-Strategy Window v2");
            multiStrategyItem.Click += (s, e) => NewMultiStrategyWindowV2();
            int multiStrategyIndex = newToolStripMenuItem.DropDownItems.IndexOf(newMultiStrategyWindowToolStripMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(multiStrategyIndex >= 0 ? multiStrategyIndex + 1 : 0, multiStrategyItem);

            ToolStripMenuItem priceAlertsItem = new ToolStripMenuItem("New Price Alerts v2");
            priceAlertsItem.Click += (s, e) => NewPriceAlertsWindowV2();
            int priceAlertsIndex = newToolStripMenuItem.DropDownItems.IndexOf(newLimitAlertsToolStripMenuItem);
            newToolStripMenuItem.DropDownItems.Insert(priceAlertsIndex >= 0 ? priceAlertsIndex + 1 : 0, priceAlertsItem);

            ToolStripMenuItem assistantItem = new ToolStripMenuItem("New AI Assistant v2");
            assistantItem.Click += (s, e) => NewAssistantWindowV2();
            // This item is anchored to the v2 price alerts item inserted just above, so it must
            // come after that insert.
            int assistantIndex = newToolStripMenuItem.DropDownItems.IndexOf(priceAlertsItem);
            newToolStripMenuItem.DropDownItems.Insert(assistantIndex >= 0 ? assistantIndex + 1 : 0, assistantItem);
            _assistantV2MenuItem = assistantItem;

            ToolStripMenuItem symbolListsItem = new ToolStripMenuItem("Symbol Lists v2")
            {
                Image = symbolListsToolStripMenuItem.Image
            };
            // The false argument is passed on to the v2 symbol list editor unchanged.
            symbolListsItem.Click += (s, e) => NewSymbolListEditorV2(false);
            int symbolListsIndex = toolsToolStripMenuItem.DropDownItems.IndexOf(symbolListsToolStripMenuItem);
            toolsToolStripMenuItem.DropDownItems.Insert(symbolListsIndex >= 0 ? symbolListsIndex + 1 : 0, symbolListsItem);

            ToolStripMenuItem loadLayoutItem = new ToolStripMenuItem("Load Layout as v2...");
            // The true argument makes the chosen layout file load as v2 windows; the v1 "Load
            // Layout" item stays beside it.
            loadLayoutItem.Click += (s, e) => LoadLayoutFile(true);
            int loadLayoutIndex = fileToolStripMenuItem.DropDownItems.IndexOf(loadLayoutToolStripMenuItem);
            fileToolStripMenuItem.DropDownItems.Insert(loadLayoutIndex >= 0 ? loadLayoutIndex + 1 : 0, loadLayoutItem);

            ToolStripMenuItem loadWindowItem = new ToolStripMenuItem("Load Window as v2...");
            loadWindowItem.Click += (s, e) => LoadWindowFiles(true);
            int loadWindowIndex = fileToolStripMenuItem.DropDownItems.IndexOf(loadWindowToolStripMenuItem);
            fileToolStripMenuItem.DropDownItems.Insert(loadWindowIndex >= 0 ? loadWindowIndex + 1 : 0, loadWindowItem);

            // These run after every insert above, so they see the finished New, Tools and File
            // menus.
            PlaceAssistantV2MenuItem();
            AddDockWindowV2Menus();
            AddWelcomeV2();
            AddCoachTourMenu();
        }

        /// <summary>
        /// Whether the entry is visible is decided once, when the menu is built; it is appended at
        /// the end of Tools.
        /// </summary>
        private void AddCoachTourMenu()
        {
            _coachTourMenuItem = new ToolStripMenuItem("Coach Tour (preview)...")
            {
                Visible = CoachTourItemOn()
            };
            _coachTourMenuItem.Click += (s, e) => StartCoachTour();
            toolsToolStripMenuItem.DropDownItems.Add(_coachTourMenuItem);
        }

        /// <summary>
        /// Also serves as the tour's Replay callback, so a replay is recorded as a fresh use. A
        /// failure to record is logged and does not stop the tour.
        /// </summary>
        private void StartCoachTour()
        {
            try
            {
                GuiEnvironment.RecordUseCase("Main.Tools.CoachTour", _sendManager);
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
            }
            StartCoachTourNow();
        }

        /// <summary>
        /// Only one tour runs at a time: a request during a running tour does nothing. A finished
        /// tour is replaced by a new one with a freshly built host.
        /// </summary>
        private void StartCoachTourNow()
        {
            try
            {
                if (_coachTour != null && _coachTour.IsRunning)
                {
                    return;
                }
                _coachTour = new CoachTour(CoachHostFor());
                _coachTour.Start();
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
            }
        }

        /// <summary>
        /// The Can... checks run once, when the tour starts, and decide which callbacks exist. If
        /// the toolbar changes later, the set callbacks stay set, but the open and bounds ones
        /// check again and return false or null. WindowsFloat is likewise fixed for the tour's
        /// length.
        /// </summary>
        private CoachHost CoachHostFor()
        {
            return new CoachHost
            {
                Owner = this,
                OpenTopList = new Func<TopListWindowV2>(CoachNewTopListWindow),
                OpenAlerts = new Func<Rectangle?, AlertWindowV2>(CoachNewAlertWindow),
                OpenChart = new Func<string, Form, Form>(CoachOpenChart),
                OpenAssistant = CoachCanAskHolly() ? new Func<Rectangle?, AssistantWindowV2>(CoachOpenAssistant) : null,
                AssistantButtonBounds = new Func<Rectangle?>(CoachAssistantButtonBounds),
                WindowsFloat = !GuiEnvironment.openInDockWindow,
                Replay = new Action(StartCoachTour),
                OpenChannelBar = new Action(CoachOpenChannelBar),
                ChannelBarBounds = new Func<Rectangle?>(FirstRunChannelBarBounds),
                OpenAlertMenu = CoachCanPointAtTheAlertRow() ? new Func<bool>(CoachOpenAlertMenu) : null,
                CloseAlertMenu = CoachCanPointAtTheAlertRow() ? new Action(CoachCloseAlertMenu) : null,
                AlertMenuRowBounds = CoachCanPointAtTheAlertRow() ? new Func<Rectangle?>(CoachAlertMenuRowBounds) : null,
                OpenChannelMenu = CoachCanPointAtTheChannelRow() ? new Func<bool>(CoachOpenChannelMenu) : null,
                CloseChannelMenu = CoachCanPointAtTheChannelRow() ? new Action(CoachCloseChannelMenu) : null,
                ChannelMenuRowBounds = CoachCanPointAtTheChannelRow() ? new Func<Rectangle?>(CoachChannelMenuRowBounds) : null,
                EndedEarly = new Action(CoachEndedEarly)
            };
        }

        /// <summary>
        /// A tour that ended early brings the person back to the Welcome screen v2.
        /// </summary>
        private void CoachEndedEarly()
        {
            // Does nothing when _optimaBuild is set. BeginInvoke puts the work on the form's
            // message queue, so it runs after the tour's own call has returned. IsDisposed is
            // checked again inside, because the form can close in between.
            if (_optimaBuild || IsDisposed)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    // An open Welcome window is reused, so an early end never stacks a second one.
                    WelcomeWindowV2 welcome = WelcomeWindowV2.FindOpen();
                    if (welcome != null)
                    {
                        welcome.ShowForUse();
                    }
                    else
                    {
                        OpenNewWindowV2(new WelcomeWindowV2(_connectionMaster));
                    }
                }
                catch (Exception ex)
                {
                    TILogger.Error("Coach tour: the Welcome screen v2 could not open: " + ex.Message, ex, "", "", null);
                }
            }));
        }

        private bool CoachCanPointAtTheChannelRow()
        {
            try
            {
                // True only when the v2 toolbar is on and has a view, and the docked Channel Bar
                // item exists and is Available.
                return _toolbarV2 != null && _toolbarV2.IsOn && _toolbarV2.View != null && _dockedChannelBarMenuItem != null && _dockedChannelBarMenuItem.Available;
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private bool CoachTakesTheChannelRow()
        {
            try
            {
                // Checks the running state first, so TakeChannelRow is never asked when there is
                // no tour.
                return _coachTour != null && _coachTour.IsRunning && _coachTour.TakeChannelRow();
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private bool CoachOpenChannelMenu()
        {
            try
            {
                if (!CoachCanPointAtTheChannelRow())
                {
                    return false;
                }
                // Clearing the flag before the menu opens makes the next bounds call ask the view
                // to reveal the row.
                _coachRowRevealed = false;
                return _toolbarV2.View.OpenMenu("newToolStripMenuItem");
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private void CoachCloseChannelMenu()
        {
            try
            {
                if (_toolbarV2 != null && _toolbarV2.View != null)
                {
                    // Does not check CoachCanPointAtTheChannelRow, so the menu can still be closed
                    // after the row has become unavailable.
                    _toolbarV2.View.CloseMenu("newToolStripMenuItem");
                }
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
            }
        }

        private Rectangle? CoachChannelMenuRowBounds()
        {
            try
            {
                if (!CoachCanPointAtTheChannelRow())
                {
                    return null;
                }
                // The third argument stays true until a real rectangle has come back once. For
                // example: just after opening, the flag is false, so true is passed. A 0x0 result
                // with the menu still open keeps it false, so the next poll asks again. A 120x22
                // result sets it true, and later polls pass false.
                Rectangle bounds = _toolbarV2.View.RowBounds("newToolStripMenuItem", _dockedChannelBarMenuItem, !_coachRowRevealed);
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    // An empty rectangle with the menu closed resets the flag, so the next opening
                    // reveals the row again.
                    if (!_toolbarV2.View.IsMenuOpen("newToolStripMenuItem"))
                    {
                        _coachRowRevealed = false;
                    }
                    return null;
                }
                _coachRowRevealed = true;
                return bounds;
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return null;
            }
        }

        private bool CoachCanPointAtTheAlertRow()
        {
            try
            {
                // Same test as for the channel row, but on the v2 alert item kept in
                // _alertWindowMenuItem.
                return _toolbarV2 != null && _toolbarV2.IsOn && _toolbarV2.View != null && _alertWindowMenuItem != null && _alertWindowMenuItem.Available;
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private bool CoachTakesTheAlertRow()
        {
            try
            {
                // This is what lets a running tour claim the alert menu click in
                // AddModernConfigPreviewMenus.
                return _coachTour != null && _coachTour.IsRunning && _coachTour.TakeAlertRow();
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private bool CoachOpenAlertMenu()
        {
            try
            {
                if (!CoachCanPointAtTheAlertRow())
                {
                    return false;
                }
                // Both row helpers open the same New menu and share _coachRowRevealed, so the tour
                // must point at only one row at a time.
                _coachRowRevealed = false;
                return _toolbarV2.View.OpenMenu("newToolStripMenuItem");
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private void CoachCloseAlertMenu()
        {
            try
            {
                if (_toolbarV2 != null && _toolbarV2.View != null)
                {
                    _toolbarV2.View.CloseMenu("newToolStripMenuItem");
                }
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
            }
        }

        private Rectangle? CoachAlertMenuRowBounds()
        {
            try
            {
                if (!CoachCanPointAtTheAlertRow())
                {
                    return null;
                }
                // Works like the channel row bounds: reveal until a non-empty rectangle arrives,
                // then stop asking. The flag is reset only when the menu has closed.
                Rectangle bounds = _toolbarV2.View.RowBounds("newToolStripMenuItem", _alertWindowMenuItem, !_coachRowRevealed);
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    if (!_toolbarV2.View.IsMenuOpen("newToolStripMenuItem"))
                    {
                        _coachRowRevealed = false;
                    }
                    return null;
                }
                _coachRowRevealed = true;
                return bounds;
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return null;
            }
        }

        /// <summary>
        /// Opens the Channel Bar for the tour. A newly made dock opens quietly and, on a toolbar-strip
        /// main window, is widened to match it before it is shown.
        /// </summary>
        private void CoachOpenChannelBar()
        {
            // dock is set only for a newly made dock, so an existing Channel Bar dock is never
            // moved or resized here.
            MainDockForm dock = null;
            try
            {
                // Quiet opening applies only in dock-panel mode, and only when there is no live
                // channel dock yet.
                bool quiet = _dockPanelMode && (_firstRunChannelDock == null || _firstRunChannelDock.IsDisposed);
                if (quiet)
                {
                    CoachQuietOpen.Begin(new Type[] { typeof(MainDockForm) });
                }
                OpenFirstRunChannelBar();
                if (quiet)
                {
                    dock = _firstRunChannelDock;
                }
                if (dock != null && !dock.IsDisposed && dock.WindowState == FormWindowState.Normal)
                {
                    Rectangle workingArea = Screen.FromControl(this).WorkingArea;
                    Rectangle mainBounds = Bounds;
                    Rectangle dockBounds = dock.Bounds;
                    // Example: working area 0 to 1920, main window at left 100 and width 1800,
                    // dock width 600. Width is min(1920, max(600, 1800)) = 1800, and left is
                    // max(0, min(100, 1920 - 1800)) = 100. A main window at left 300 gives left
                    // 120 instead, which keeps the right edge on screen. Top and height are left
                    // as they are.
                    if (StarterWorkspace.IsToolbarStrip(workingArea, mainBounds))
                    {
                        int width = Math.Min(workingArea.Width, Math.Max(dockBounds.Width, mainBounds.Width));
                        int left = Math.Max(workingArea.Left, Math.Min(mainBounds.Left, workingArea.Right - width));
                        if (width != dockBounds.Width || left != dockBounds.Left)
                        {
                            dock.Bounds = new Rectangle(left, dockBounds.Top, width, dockBounds.Height);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: the Channel Bar's dock could not be made wider: " + ex.Message, ex, "", "", null);
            }
            finally
            {
                // Runs even after an exception, so quiet opening never stays switched on. The new
                // dock is then handed to Show along with DockSettleMilliseconds.
                CoachQuietOpen.Stop();
                if (dock != null && !dock.IsDisposed)
                {
                    CoachQuietOpen.Show(dock, DockSettleMilliseconds);
                }
            }
        }

        private TopListWindowV2 CoachNewTopListWindow()
        {
            // The starting strategy comes from NEW_MENU/PHRASES/NEW_TOPLIST_WINDOW_DEFAULT in the
            // app config, with "***" passed as the fallback.
            string initialConfig = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_TOPLIST_WINDOW_DEFAULT"), "TEXT", "***");
            ModernConfigWindowWrapper wrapper = new ModernConfigWindowWrapper(ConfigurationType.TopList, _connectionMaster);
            wrapper.InitialConfig = initialConfig;
            wrapper.AllowOkayImmediately = true;
            wrapper.IsDefaultStrategy = true;
            wrapper.OpenOnStart = true;
            wrapper.ShowIt();
            // Canceled is read right after ShowIt. A cancel returns null, so the tour must handle
            // having no window. Exceptions are not caught here; they go to the caller.
            if (wrapper.Canceled)
            {
                return null;
            }
            TopListWindowV2 window = new TopListWindowV2(_connectionMaster, wrapper.Strategy.MakeConfigString());
            OpenNewWindowV2(window);
            return window;
        }

        private AlertWindowV2 CoachNewAlertWindow(Rectangle? place)
        {
            string initialConfig = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_ALERT_WINDOW_DEFAULT"), "TEXT", "***");
            ModernConfigWindowWrapper wrapper = new ModernConfigWindowWrapper(ConfigurationType.Alerts, _connectionMaster);
            wrapper.InitialConfig = initialConfig;
            wrapper.AllowOkayImmediately = true;
            wrapper.IsDefaultStrategy = true;
            wrapper.OpenOnStart = true;
            wrapper.ShowIt();
            if (wrapper.Canceled)
            {
                return null;
            }
            AlertWindowV2 window = new AlertWindowV2(_connectionMaster, wrapper.Strategy.MakeConfigString());
            OpenNewWindowV2(window);
            // The requested place is applied only to floating windows, and only after
            // OpenNewWindowV2, so it replaces wherever opening put the window. In dock mode the
            // dock decides where the window goes.
            if (place.HasValue && !GuiEnvironment.openInDockWindow)
            {
                window.Bounds = place.Value;
            }
            return window;
        }

        private AssistantWindowV2 CoachOpenAssistant(Rectangle? place)
        {
            AssistantWindowV2 window = new AssistantWindowV2(_connectionMaster, null, null);
            HollyChatView chatView = window.Face as HollyChatView;
            if (chatView != null)
            {
                // The compact welcome is set before the window opens, and only when the face
                // really is a HollyChatView; other faces are left as they are.
                chatView.CompactWelcome = true;
            }
            OpenNewWindowV2(window);
            if (place.HasValue && !GuiEnvironment.openInDockWindow)
            {
                window.Bounds = place.Value;
            }
            return window;
        }

        private bool CoachCanAskHolly()
        {
            try
            {
                // All four tests must pass. A UserId of 0 or below, a plan without the assistant
                // or without Holly, or another face leaves OpenAssistant null in the host.
                return GuiEnvironment.UserId > 0
                    && FirstRunPlan.HasAssistant(FirstRunPlan.Current)
                    && FirstRunPlan.ShowsHolly(FirstRunPlan.Current)
                    && AssistantFaces.FromSettings() == AssistantFace.Holly;
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return false;
            }
        }

        private Rectangle? CoachAssistantButtonBounds()
        {
            try
            {
                if (_toolbarV2 == null || !_toolbarV2.IsOn || _toolbarV2.View == null)
                {
                    return null;
                }
                Rectangle bounds = _toolbarV2.View.ButtonBounds("alertsAiMenuItem");
                // An empty rectangle means there is nothing to point at, so it becomes null, just
                // as when the toolbar is off.
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    return null;
                }
                return bounds;
            }
            catch (Exception ex)
            {
                TILogger.Error("Coach tour: " + ex.Message, ex, "", "", null);
                return null;
            }
        }

        private Form CoachOpenChart(string symbol, Form beside)
        {
            ChartWindowV2 chart = new ChartWindowV2(_connectionMaster, symbol);
            OpenNewWindowV2(chart);
            // The chart is placed beside the given form only when windows float; in a dock,
            // CoachScreen is not called.
            if (!GuiEnvironment.openInDockWindow)
            {
                CoachScreen.PlaceBeside(chart, beside);
            }
            return chart;
        }

        private void TakeTheTour()
        {
            try
            {
                GuiEnvironment.RecordUseCase("Main.Tools.TakeTheTour", _sendManager);
                // The layout is saved before the windows close, because closing would leave
                // nothing to save. The field is set only after closing, and the file stays null
                // when nothing was kept.
                string keptLayout = KeepLayoutForTheTour();
                CloseWindowsForTheTour();
                _tourLayoutFile = keptLayout;
                // When Rerun returns false, the windows come back at once. Otherwise they wait for
                // FirstRunStepsEnded.
                if (!FirstRunFlow.Rerun(FirstRunHost()))
                {
                    PutBackTheTourLayout();
                }
            }
            catch (Exception ex)
            {
                TILogger.Error("Take the Tour: " + ex.Message, ex, "", "", null);
            }
        }

        private void CloseWindowsForTheTour()
        {
            // A default layout backup is written first, then every window is closed.
            CreateDefaultLayoutBackupFile(false);
            closeWindows(CloseWindows.All);
        }

        /// <summary>
        /// Saves the person's windows before the tour closes them. Returns the file, or null when there was nothing to keep.
        /// </summary>
        private string KeepLayoutForTheTour()
        {
            try
            {
                // If an earlier tour's kept file still exists, it is reused. Otherwise the tour's
                // own windows would be saved over the person's, for example when the tour is taken
                // twice without answering the put-back question.
                if (_tourLayoutFile != null && File.Exists(_tourLayoutFile))
                {
                    return _tourLayoutFile;
                }
                XmlDocument layout = _layoutManager.SaveAll();
                // An empty layout is not written to disk. Null then leaves the later put-back and
                // keep steps with nothing to do.
                if (!FirstRunLayout.HasWindows(layout))
                {
                    return null;
                }
                string fileName = FirstRunLayout.FileIn(GetDataDirectory());
                layout.Save(fileName);
                return fileName;
            }
            catch (Exception ex)
            {
                TILogger.Error("Take the Tour: the layout could not be kept: " + ex.Message, ex, "", "", null);
                return null;
            }
        }

        private void PutBackTheTourLayout()
        {
            string fileName = _tourLayoutFile;
            // The field is cleared before any work, so a failed restore is not tried again through
            // this field.
            _tourLayoutFile = null;
            if (fileName == null)
            {
                return;
            }
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                _layoutManager.DockPanelFormFocused = null;
                // The restore arguments are passed through as given.
                _layoutManager.Restore(fileName, true, _dockPanelMode, "", "", -100, true, true, false);
                // The ID counter is copied back after the restore, so windows opened later get IDs
                // past the restored ones.
                _idCount = _layoutManager.IDCount;
                // The file is deleted only after the restore returns; if the restore throws, the
                // file stays on disk.
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                TILogger.Error("Take the Tour: the person's windows could not be put back: " + ex.Message, ex, "", "", null);
            }
        }

        private void KeepTheTourWindows()
        {
            string fileName = _tourLayoutFile;
            // Cleared first, as in PutBackTheTourLayout, so the file is moved at most once through
            // this field.
            _tourLayoutFile = null;
            if (fileName == null)
            {
                return;
            }
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                string backupDirectory = GetDataDirectory() + "\\Backups";
                if (!Directory.Exists(backupDirectory))
                {
                    // The Backups folder under the data directory is created on first use.
                    Directory.CreateDirectory(backupDirectory);
                }
                // The name comes from KeptFileName with the current time. File.Move throws if that
                // name already exists; the catch logs it and the file stays where it was.
                File.Move(fileName, backupDirectory + "\\" + FirstRunLayout.KeptFileName(DateTime.Now));
            }
            catch (Exception ex)
            {
                TILogger.Error("Take the Tour: the layout kept for the person could not be moved to Backups: " + ex.Message, ex, "", "", null);
            }
        }

        private void FirstRunStepsEnded()
        {
            try
            {
                // With no kept file there is nothing to ask about. BeginInvoke puts the question
                // on the message queue, so it is asked after the first-run code has returned.
                if (_tourLayoutFile == null || IsDisposed)
                {
                    return;
                }
                BeginInvoke(new MethodInvoker(() => AskToPutBackTheTourLayout()));
            }
            catch (Exception ex)
            {
                TILogger.Error("Take the Tour: " + ex.Message, ex, "", "", null);
            }
        }

        private void AskToPutBackTheTourLayout()
        {
            try
            {
                // Checked again because the field may have been cleared, or the form closed,
                // between the BeginInvoke and this call.
                if (_tourLayoutFile == null || IsDisposed)
                {
                    return;
                }
                // Agreeing restores the saved windows and deletes the file. Declining keeps the
                // tour's windows and moves the saved file into Backups.
                if (PutBackWindow.Ask(this))
                {
                    PutBackTheTourLayout();
                }
                else
                {
                    KeepTheTourWindows();
                }
            }
            catch (Exception ex)
            {
                TILogger.Error("Take the Tour: " + ex.Message, ex, "", "", null);
            }
        }
    }
}
