/*
 * Finds the Positions grids this form hosts, both in docked tab pages and in floating
 * single-control windows, and picks one of them to run a Money Machine session. For a race that is
 * the default entry, it first refuses when a conflicting session is already running. It also
 * manages the dock panel's WindowDocumentDock documents: it adds child controls under string IDs,
 * renumbers those IDs when the layout is saved to XML, restores the layout from that XML and
 * closes documents. The symbol link channel is kept in _linkChannel and pushed to every linked
 * grid. Menu handlers open widgets as tabs or windows, and a Holly request that arrives before
 * global settings are loaded is completed in GlobalSettingsLoaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.RealTimeStockRace;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid,
                                          IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow,
                                          ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        // Child Controls
        public List<Control> ChildControls { get { return _childControls; } set { _childControls = value; } }

        /// <summary>
        /// Disposes the designer component container only on an explicit dispose (disposing true),
        /// then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Returns a fresh list that is empty when no grid is open. Grids in docked tab pages come
        /// before those in floating windows, so callers that take element 0 prefer a docked grid
        /// when one exists.
        /// </summary>
        public List<UserControl> GetPositionsGridUserControls()
        {
            List<UserControl> results = new List<UserControl>();
            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tab.TheControl is PositionsGrid positionsGrid)
                {
                    results.Add(positionsGrid);
                }
            }
            // Takes a snapshot of the open forms and skips disposed ones, so a window closing
            // during the scan is not returned.
            foreach (var form in Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList())
            {
                if (form.TheControl is PositionsGrid positionsGrid)
                {
                    results.Add(positionsGrid);
                }
            }
            return results;
        }
        /// <summary>
        /// Returns false when no Money Machine engine exists. In one-session-only mode, any running
        /// session counts as a conflict. Otherwise, when entry uses price alerts and some session
        /// already runs on price alerts, the ref flag is set to true and the method returns true.
        /// In every other case the flag is left as the caller passed it, so the caller must set it
        /// first. The last check is per account ID and broker code.
        /// </summary>
        public bool FindRunningMoneyMachineSession(int userAccountID, string brokerInternalCode, bool usePriceAlertsForEntry, ref bool sessionRunningUsingPriceAlerts)
        {
            MoneyMachineEngineClass moneyMachineEngineClass = MoneyMachineEngineClass.Existing;
            if (moneyMachineEngineClass == null)
            {
                return false;
            }
            if (GlobalDataSettings.MoneyMachineOneSessionOnly)
            {
                return moneyMachineEngineClass.AnyRunning;
            }
            if (usePriceAlertsForEntry && moneyMachineEngineClass.AnyRunningUsingPriceAlerts)
            {
                sessionRunningUsingPriceAlerts = true;
                return true;
            }
            return moneyMachineEngineClass.IsRunningOnAccount(userAccountID, brokerInternalCode);
        }

        /// <summary>
        /// Chooses the Positions grid that will run a race-default Money Machine session, or
        /// returns null. It first refuses, with a message, when this race already runs or when the
        /// single allowed session is taken. It then prefers a grid that is already running, then a
        /// configured grid whose settings use the race for entry as the default. Failing both, it
        /// takes the first grid, opening a Positions tab if none exists, and loads or creates
        /// race-default settings on it.
        /// </summary>
        public PositionsGrid GetPositionsGridWithDefaultRaceMoneyMachineSettings(IMoneyMachineRace realTimeStockRaceForm)
        {
            PositionsGrid result = null;
            List<UserControl> positionsGridUserControls = GetPositionsGridUserControls();
            MoneyMachineEngineClass moneyMachineEngineClass = MoneyMachineEngineClass.Existing;
            if (moneyMachineEngineClass != null)
            {

                // A conflict needs all four conditions: the session is auto-trading, its settings
                // use race entry, they are the race default, and it is bound to this same race
                // form. Another race's session does not block this one.
                if (System.Linq.Enumerable.Any(moneyMachineEngineClass.Sessions, (MoneyMachineSessionClass session) => session.AutoTradingRunning && session.MoneyMachineSettings.UseRaceForEntry && session.MoneyMachineSettings.RaceDefault && session.RealTimeStockRaceForm == realTimeStockRaceForm))
                {
                    MessageBox.Show("This Race is already running in a Money Machine sesson.", "CyleNia");
                    return null;
                }
                if (GlobalDataSettings.MoneyMachineOneSessionOnly && moneyMachineEngineClass.AnyRunning)
                {
                    MessageBox.Show("There is already another Money Machine sesson running and only one is allowed.", "CyleNia");
                    return null;
                }
            }
            foreach (UserControl item in positionsGridUserControls)
            {
                PositionsGrid positionsGrid = item as PositionsGrid;
                // A grid whose Money Machine is already running is returned as it is, even if its
                // settings are not race-default ones, and the fallback below is skipped.
                if (positionsGrid != null && positionsGrid.MoneyMachineRunning)
                {
                    result = positionsGrid;
                    break;
                }
            }
            // Set to false only when the race-default search below finds a grid, which marks that
            // the profile loading and creation fallback is not needed.
            bool flag = true;
            if (result == null)
            {
                foreach (UserControl item2 in positionsGridUserControls)
                {
                    if (!(item2 is PositionsGrid positionsGrid))
                    {
                        continue;
                    }
                    // A grid counts as configured when it has a positive profile ID or a non-empty
                    // rule name. Unconfigured grids are ignored here even if their flags are set.
                    if (positionsGrid.MoneyMachineProfileId > 0 || (positionsGrid.MoneyMachineSettings.RuleName != null && positionsGrid.MoneyMachineSettings.RuleName != ""))
                    {
                        if (positionsGrid.MoneyMachineSettings.UseRaceForEntry && positionsGrid.MoneyMachineSettings.RaceDefault)
                        {
                            result = positionsGrid;
                            flag = false;
                            break;
                        }
                    }
                }
            }
            if (result == null && flag)
            {
                // With no grid open, a Positions tab is started and the grid list is read again.
                // If opening the tab still yields no grid, result stays null and is returned.
                if (positionsGridUserControls.Count > 0)
                {
                    result = (PositionsGrid)positionsGridUserControls[0];
                }
                else
                {
                    StartWidget(BrokerManagerWidget.Positions, BrokerManagerWidgetStartType.Tab, null);
                    positionsGridUserControls = GetPositionsGridUserControls();
                    if (positionsGridUserControls.Count > 0)
                    {
                        result = (PositionsGrid)positionsGridUserControls[0];
                    }
                }
                if (result != null)
                {
                    // Tries to load an existing race-default profile on the chosen grid, and
                    // creates new race-default settings and a profile only when that load reports
                    // false.
                    if (!result.GetRaceDefaultMoneyMachineProfile())
                    {
                        result.CreateNewRaceDefaultMoneyMachineSettingsAndProfile();
                    }
                    // The expression !(RuleName != "") is RuleName == "", so the grid is dropped
                    // when it has no positive profile ID and a null or empty rule name. The caller
                    // then gets null even though a grid may have been opened.
                    if (result.MoneyMachineProfileId <= 0 && (result.MoneyMachineSettings.RuleName == null || !(result.MoneyMachineSettings.RuleName != "")))
                    {
                        result = null;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Follows the same three-step choice as the race-default lookup but makes no
        /// session-conflict check and applies no race conditions: a running grid first, then any
        /// configured grid, then the first grid or a newly opened Positions tab.
        /// </summary>
        public PositionsGrid FindPositionsGridWithMoneyMachineSettings()
        {
            PositionsGrid result = null;
            List<UserControl> positionsGridUserControls = GetPositionsGridUserControls();
            foreach (UserControl item in positionsGridUserControls)
            {
                PositionsGrid positionsGrid = item as PositionsGrid;
                if (positionsGrid != null && positionsGrid.MoneyMachineRunning)
                {
                    result = positionsGrid;
                    break;
                }
            }
            if (result == null)
            {
                foreach (UserControl item2 in positionsGridUserControls)
                {
                    if (item2 is PositionsGrid positionsGrid)
                    {
                        if (positionsGrid.MoneyMachineProfileId > 0 || (positionsGrid.MoneyMachineSettings.RuleName != null && positionsGrid.MoneyMachineSettings.RuleName != ""))
                        {
                            result = positionsGrid;
                            break;
                        }
                    }
                }
            }
            if (result == null)
            {
                if (positionsGridUserControls.Count > 0)
                {
                    result = (PositionsGrid)positionsGridUserControls[0];
                }
                else
                {
                    StartWidget(BrokerManagerWidget.Positions, BrokerManagerWidgetStartType.Tab, null);
                    positionsGridUserControls = GetPositionsGridUserControls();
                    if (positionsGridUserControls.Count > 0)
                    {
                        result = (PositionsGrid)positionsGridUserControls[0];
                    }
                }
                if (result != null)
                {
                    // Only the fallback grid gets new Money Machine settings created on it. Grids
                    // found by the two searches keep their existing settings.
                    result.CreateNewMoneyMachineSettings();
                    if (result.MoneyMachineProfileId <= 0 && (result.MoneyMachineSettings.RuleName == null || !(result.MoneyMachineSettings.RuleName != "")))
                    {
                        result = null;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Searches docked tab pages only, not floating windows. There is no break, so when several
        /// treemaps share the account name, the last one found is returned. Returns null when none
        /// matches.
        /// </summary>
        public MoneyMachineTreemapControl GetMoneyMachineTreemapControl(string accountName)
        {

            MoneyMachineTreemapControl result = null;
            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tab.TheControl is MoneyMachineTreemapControl mmTreemapControl)
                {
                    if (mmTreemapControl.AccountName == accountName)
                    {
                        result = mmTreemapControl;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts a Money Machine Messages tab only when no such widget is open in a docked tab or
        /// a floating window, so repeated calls do not open duplicates.
        /// </summary>
        public void OpenMoneyMachineMessagesTab()
        {
            bool foundMmesTab = false;
            foreach (var tab in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
            {
                if (tab.WidgetType == BrokerManagerWidget.MoneyMachineMessages)
                {
                    foundMmesTab = true;
                    break;
                }
            }
            // Floating windows are checked even if a docked tab was already found. That only
            // repeats the search and cannot change the result from true to false.
            foreach (var form in Application.OpenForms.OfType<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (form is FormWithSingleControl window)
                {
                    if (window.WidgetType == BrokerManagerWidget.MoneyMachineMessages)
                    {
                        foundMmesTab = true;
                        break;
                    }
                }
            }
            if (!foundMmesTab)
            {
                StartWidget(BrokerManagerWidget.MoneyMachineMessages, BrokerManagerWidgetStartType.Tab, null);
            }
        }



        #region Menu

        /// <summary>
        /// Each menu item pair opens the same widget, one as a docked tab and the other as a
        /// separate window. The null argument passes no saved definition.
        /// </summary>
        private void hollyAITabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Holly, BrokerManagerWidgetStartType.Tab, null);
        }
        private void hollyAIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.Holly, BrokerManagerWidgetStartType.Window, null);
        }

        private void CalendarToolStripMenuItem_Click(object sender, EventArgs e)
        {


            StartWidget(BrokerManagerWidget.Calendar, BrokerManagerWidgetStartType.Tab, null);
        }
        private void CalendarToolStripMenuItem1_Click(object sender, EventArgs e)
        {

            StartWidget(BrokerManagerWidget.Calendar, BrokerManagerWidgetStartType.Window, null);
        }
        private void PerformanceTabToolStripMenuItem_Click(object sender, EventArgs e)
        {

            StartWidget(BrokerManagerWidget.Performance, BrokerManagerWidgetStartType.Tab, null);
        }
        private void PerformanceToolStripMenuItem_Click(object sender, EventArgs e)
        {

            StartWidget(BrokerManagerWidget.Performance, BrokerManagerWidgetStartType.Window, null);
        }

        public ToolStripControlHost AddPanelToToolBar(Action liveCallback, Action simCallback)
        {
            return null;
        }

        #endregion


        /// <summary>
        /// In dock panel mode this form is hosted inside another Form, and its caption is copied to
        /// that parent so the outer title follows this form's Text.
        /// </summary>
        private void Robot_TextChanged(object sender, EventArgs e)
        {
            if (_dockPanelMode)
            {
                Form parent = (Form)Parent;
                if (parent != null)
                {
                    parent.Text = Text;
                }
            }
        }
        /// <summary>
        /// Expects a comma-separated persist string with exactly three fields. When the first field
        /// equals the WindowDocumentDock type name, it builds a document whose ID is the second
        /// field, with no child control yet. The third field is not used. For example, a string of
        /// the form "&lt;type name&gt;,3,&lt;x&gt;" yields a document with ID "3". Any other shape
        /// returns null.
        /// </summary>
        private IDockContent GetContentFromPersistString(string persistString)
        {
            string[] parsedStrings = persistString.Split(new char[] { ',' });

            if (parsedStrings.Length != 3)
                return null;

            if (parsedStrings[0] == typeof(WindowDocumentDock).ToString())
                return new WindowDocumentDock(null, parsedStrings[1]);

            return null;
        }

        /// <summary>
        /// Registers a child control and shows it in the dock panel. Grids wrapped in a tab page
        /// get the current link channel, and a Positions grid also has its DataGridView added to
        /// _dataGrids. An empty id gets the next free number. A given id reuses the document with
        /// that ID when it is found, replacing its contents, and otherwise creates a new document
        /// under that ID.
        /// </summary>
        public void AddChildControl(Control childControl, string controlText, string id)
        {
            _childControls.Add(childControl);

            if (childControl is TITabPageWithSingleControl)
            {
                if (((TITabPageWithSingleControl)childControl).TheControl != null && ((TITabPageWithSingleControl)childControl).TheControl is PositionsGrid)
                {
                    PositionsGrid pg = ((TITabPageWithSingleControl)childControl).TheControl as PositionsGrid;
                    if (pg != null)
                    {
                        _dataGrids.Add(pg.getDataGridView());
                        pg.SetLinkChannel(_linkChannel);
                    }
                }
                if (((TITabPageWithSingleControl)childControl).TheControl != null && ((TITabPageWithSingleControl)childControl).TheControl is StrategyGrid)
                {
                    StrategyGrid sg = ((TITabPageWithSingleControl)childControl).TheControl as StrategyGrid;
                    if (sg != null)
                    {
                        sg.SetLinkChannel(_linkChannel);
                    }
                }
                if (((TITabPageWithSingleControl)childControl).TheControl != null && ((TITabPageWithSingleControl)childControl).TheControl is HollyGrid)
                {
                    HollyGrid hg = ((TITabPageWithSingleControl)childControl).TheControl as HollyGrid;
                    if (hg != null)
                    {
                        hg.SetLinkChannel(_linkChannel);
                    }
                }
                if (((TITabPageWithSingleControl)childControl).TheControl != null && ((TITabPageWithSingleControl)childControl).TheControl is OrdersGrid)
                {
                    OrdersGrid og = ((TITabPageWithSingleControl)childControl).TheControl as OrdersGrid;
                    if (og != null)
                    {
                        og.SetLinkChannel(_linkChannel);
                    }
                }
                if (((TITabPageWithSingleControl)childControl).TheControl != null && ((TITabPageWithSingleControl)childControl).TheControl is ExecutionsGrid)
                {
                    ExecutionsGrid eg = ((TITabPageWithSingleControl)childControl).TheControl as ExecutionsGrid;
                    if (eg != null)
                    {
                        eg.SetLinkChannel(_linkChannel);
                    }
                }
            }

            // Removing the handler before adding it keeps a single subscription when the same
            // control is added again, so its title is not copied twice per change.
            childControl.TextChanged -= new EventHandler(tab_TextChanged);
            childControl.TextChanged += new EventHandler(tab_TextChanged);

            IDockContent dockContent = null;
            if (string.IsNullOrEmpty(id))
            {
                // GetLastID returns the highest numeric ID, or -1 when there are no documents. For
                // example, IDs "0", "2" and "5" give 5, so the new ID is "6", and an empty panel
                // gives "0".
                int lastId = GetLastID();
                id = (++lastId).ToString();
            }
            else if (!string.IsNullOrEmpty(id))
            {
                dockContent = FindDocumentByID(id);
            }

            if (dockContent != null)
            {
                // Reusing an existing document clears its old controls, so the new control
                // replaces whatever was hosted under that ID, then the document is resized to fit
                // it.
                childControl.Top = 0;
                childControl.Left = 0;
                ((WindowDocumentDock)dockContent).Controls.Clear();
                ((WindowDocumentDock)dockContent).Controls.Add(childControl);
                ((WindowDocumentDock)dockContent).ChildControl = childControl;
                ((WindowDocumentDock)dockContent).Text = controlText;
                ((WindowDocumentDock)dockContent).ForceResize();
            }
            else
            {
                WindowDocumentDock windowdocumentdock = CreateNewDocument(childControl, controlText, id);
                // In SystemMdi style the new document is shown as an MDI child of this form
                // instead of as a docked tab.
                if (dockPanel.DocumentStyle == DocumentStyle.SystemMdi)
                {
                    windowdocumentdock.MdiParent = this;
                    windowdocumentdock.Show();
                }
                else
                {
                    childControl.Top = 0;
                    childControl.Left = 0;
                    ((WindowDocumentDock)windowdocumentdock).Controls.Add(childControl);

                    // A treemap opened while at least one pane exists is docked below the first
                    // pane and takes half of its space. Everything else is shown as a normal
                    // document of the dock panel.
                    if (dockPanel.Panes.Count > 0 && ((TITabPageWithSingleControl)childControl).TheControl != null && ((TITabPageWithSingleControl)childControl).TheControl is MoneyMachineTreemapControl)
                    {
                        windowdocumentdock.Show(dockPanel.Panes[0], DockAlignment.Bottom, 0.50);
                    }
                    else
                    {
                        windowdocumentdock.Show(dockPanel);
                    }
                }
            }
        }
        /// <summary>
        /// Copies a hosted control's new text to its parent's caption, but only when that parent is
        /// a WindowDocumentDock, so the tab title follows the widget's title.
        /// </summary>
        private void tab_TextChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control != null)
            {
                Form parent = control.Parent as Form;
                if (parent != null)
                {
                    if (parent is WindowDocumentDock)
                    {
                        parent.Text = control.Text;
                    }
                }
            }
        }
        private WindowDocumentDock CreateNewDocument(Control childControl, string text, string id)
        {
            return new WindowDocumentDock(childControl, id)
            {
                Text = text
            };
        }
        /// <summary>
        /// Looks through Documents first and then through all Contents, so a content that is not
        /// listed among the documents is still found. Returns the first match by ID, or null when
        /// none matches.
        /// </summary>
        private IDockContent FindDocumentByID(string id)
        {
            IDockContent content = null;
            foreach (IDockContent document in dockPanel.Documents)
            {
                if (document is WindowDocumentDock)
                {
                    if (((WindowDocumentDock)document).ID == id)
                    {
                        content = document;
                        break;
                    }
                }
            }
            if (content == null)
            {
                foreach (IDockContent tab in dockPanel.Contents)
                {
                    if (tab is WindowDocumentDock)
                    {
                        if (((WindowDocumentDock)tab).ID == id)
                        {
                            content = tab;
                            break;
                        }
                    }
                }
            }
            return content;
        }
        /// <summary>
        /// Returns -1 when no WindowDocumentDock exists. An ID that does not parse as an integer
        /// counts as 0, because TryParse sets its output to 0 on failure. For example, IDs "1",
        /// "abc" and "4" give 4.
        /// </summary>
        private int GetLastID()
        {
            int lastId = -1;
            foreach (IDockContent document in dockPanel.Contents)
            {
                if (document is WindowDocumentDock doc)
                {
                    int currentId = 0;
                    int.TryParse(doc.ID, out currentId);
                    if (currentId > lastId)
                    {
                        lastId = currentId;
                    }
                }
            }
            return lastId;
        }
        /// <summary>
        /// Returns the ID of the active document, or an empty string when no WindowDocumentDock is
        /// active. SetDocumentFocus can use that ID later to reactivate the document, as long as
        /// the IDs are not renumbered in between.
        /// </summary>
        private string GetDocumentFocusID()
        {
            string id = "";
            if (dockPanel.ActiveDocument is WindowDocumentDock doc)
            {
                id = doc.ID;
            }
            return id;
        }
        private void SetDocumentFocus(string id)
        {
            foreach (IDockContent tab in dockPanel.Contents)
            {
                if (tab is WindowDocumentDock)
                {
                    if (((WindowDocumentDock)tab).ID == id)
                    {
                        tab.DockHandler.Activate();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// IDs are renumbered before saving, so the stored layout holds compact IDs in Contents
        /// order. For example, "3", "7" and "9" become "0", "1" and "2". The layout is written as
        /// ASCII XML into a memory stream and read back from a copy of its bytes as a string.
        /// </summary>
        private string SaveDockPanelLayout()
        {
            RenumberDockPanelIDs();

            string xmlLayout = "";
            using (MemoryStream ms = new MemoryStream())
            {
                System.Text.Encoding encoding = new System.Text.ASCIIEncoding();
                dockPanel.SaveAsXml(ms, encoding);

                using (StreamReader reader = new StreamReader(new MemoryStream(ms.ToArray())))
                {
                    reader.BaseStream.Position = 0;
                    reader.DiscardBufferedData();
                    xmlLayout = reader.ReadToEnd();
                }
            }
            return xmlLayout;
        }
        private void RenumberDockPanelIDs()
        {
            int id = 0;
            foreach (IDockContent content in dockPanel.Contents)
            {
                if (content is WindowDocumentDock doc)
                {
                    // The post-increment gives the first WindowDocumentDock ID 0, and each later
                    // one gets the next integer. Contents of other types are skipped and do not
                    // use up a number.
                    doc.ID = (id++).ToString();
                }
            }
        }
        /// <summary>
        /// Encodes the string as ASCII, matching the encoding used when saving, and lets the dock
        /// panel rebuild each content through the _deserializeDockContent callback.
        /// </summary>
        public void LoadDockPanelLayoutFromString(string xmlLayout)
        {
            // Load the new layout.
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(xmlLayout)))
            {
                dockPanel.LoadFromXml(ms, _deserializeDockContent);
            }
        }

        /// <summary>
        /// Closes the last entry in Documents and does nothing when there are none. The content is
        /// detached from the panel before it is closed.
        /// </summary>
        private void CloseLastTab()
        {
            IDockContent last = dockPanel.Documents.LastOrDefault();
            if (last != null)
            {
                last.DockHandler.DockPanel = null;
                last.DockHandler.Close();
            }
        }
        /// <summary>
        /// In SystemMdi style the MDI child forms are closed. Otherwise every content is detached
        /// and closed. Detaching takes a content out of the panel's collection, so the loop runs
        /// over a copy to avoid changing the collection it is enumerating.
        /// </summary>
        private void CloseAllDocuments()
        {
            if (dockPanel.DocumentStyle == DocumentStyle.SystemMdi)
            {
                foreach (Form form in MdiChildren)
                {
                    form.Close();
                }
            }
            else
            {
                var tabs = new List<IDockContent>();
                foreach (IDockContent tab in dockPanel.Contents)
                {
                    tabs.Add(tab);
                }
                foreach (IDockContent tab in tabs)
                {
                    tab.DockHandler.DockPanel = null;
                    tab.DockHandler.Close();
                }
            }
        }

        /// <summary>
        /// Runs only when the "oddsmaker" authorization is present and true. Assigning each
        /// non-null alerts property to itself runs its setter again, and the refresh depends on
        /// what that setter does. The strategy list is copied so it can change during the loop.
        /// </summary>
        public void RefreshNow()
        {
            if (GuiEnvironment.Authorizations.Count != 0 && GuiEnvironment.Authorizations.ContainsKey("oddsmaker") && GuiEnvironment.Authorizations["oddsmaker"])
            {
                foreach (TradingStrategy s in _strategies.ToList())
                {
                    if (s.MainAlerts != null)
                        s.MainAlerts = s.MainAlerts;

                    if (s.ExitAlerts != null)
                        s.ExitAlerts = s.ExitAlerts;
                }
            }
        }

        #region Linking
        /// <summary>
        /// The interface call goes to the private method, so the stored channel, the grids and the
        /// form icon are all updated together.
        /// </summary>
        void ISymbolLinkingChannel.SetLinkChannel(string linkChannel)
        {
            SetLinkChannel(linkChannel);
        }
        /// <summary>
        /// The channel is stored first because AddChildControl reads _linkChannel for grids added
        /// later. It is then pushed to the grids already open, and the form icon is updated.
        /// </summary>
        private void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;
            SetAllLinkChannels(linkChannel);
            SymbolLinkingChannelsHelper.SetFormIcon(this, "BPLUS", linkChannel);
        }
        /// <summary>
        /// Sends the channel to each Positions, Executions, Orders, StrategyManager and Holly grid,
        /// first in docked children and then in floating windows. A grid is updated only when both
        /// its widget type and its control type match.
        /// </summary>
        private void SetAllLinkChannels(string linkChannel)
        {
            foreach (TITabPageWithSingleControl childControl in _childControls)
            {
                if (childControl != null && childControl.WidgetType == BrokerManagerWidget.Positions)
                {
                    if (childControl.TheControl is PositionsGrid widget)
                    {
                        widget.SetLinkChannel(linkChannel);
                    }
                }
                if (childControl != null && childControl.WidgetType == BrokerManagerWidget.Executions)
                {
                    if (childControl.TheControl is ExecutionsGrid widget)
                    {
                        widget.SetLinkChannel(linkChannel);
                    }
                }
                if (childControl != null && childControl.WidgetType == BrokerManagerWidget.Orders)
                {
                    if (childControl.TheControl is OrdersGrid widget)
                    {
                        widget.SetLinkChannel(linkChannel);
                    }
                }
                if (childControl != null && childControl.WidgetType == BrokerManagerWidget.StrategyManager)
                {
                    if (childControl.TheControl is StrategyGrid widget)
                    {
                        widget.SetLinkChannel(linkChannel);
                    }
                }
                if (childControl != null && childControl.WidgetType == BrokerManagerWidget.Holly)
                {
                    if (childControl.TheControl is HollyGrid widget)
                    {
                        widget.SetLinkChannel(linkChannel);
                    }
                }
            }
            foreach (var form in Application.OpenForms.OfType<Form>().ToList())
            {
                if (form is FormWithSingleControl tiForm)
                {
                    if (tiForm != null && tiForm.WidgetType == BrokerManagerWidget.Positions)
                    {
                        if (tiForm.TheControl is PositionsGrid widget)
                        {
                            widget.SetLinkChannel(linkChannel);
                        }
                    }
                    if (tiForm != null && tiForm.WidgetType == BrokerManagerWidget.Executions)
                    {
                        if (tiForm.TheControl is ExecutionsGrid widget)
                        {
                            widget.SetLinkChannel(linkChannel);
                        }
                    }
                    if (tiForm != null && tiForm.WidgetType == BrokerManagerWidget.Orders)
                    {
                        if (tiForm.TheControl is OrdersGrid widget)
                        {
                            widget.SetLinkChannel(linkChannel);
                        }
                    }
                    if (tiForm != null && tiForm.WidgetType == BrokerManagerWidget.StrategyManager)
                    {
                        if (tiForm.TheControl is StrategyGrid widget)
                        {
                            widget.SetLinkChannel(linkChannel);
                        }
                    }
                    if (tiForm != null && tiForm.WidgetType == BrokerManagerWidget.Holly)
                    {
                        if (tiForm.TheControl is HollyGrid widget)
                        {
                            widget.SetLinkChannel(linkChannel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the stored channel, which is whatever SetLinkChannel last stored, or the field's
        /// initial value if it was never set.
        /// </summary>
        string ISymbolLinkingChannel.GetLinkChannel()
        {
            return _linkChannel;
        }
        /// <summary>
        /// Does any of The strategies trade to a private list, such as
        /// a favorites list or holdings list?
        /// </summary>
        /// <returns></returns>
        public bool StrategyContainsPrivateList()
        {
            // The loop stops at the first strategy whose main alerts config contains a private
            // list. A strategy with no main alerts passes a null config. The symbol lists are null
            // when no cache manager exists for this connection.
            bool found = false;
            int i = 0;
            var lists = CyleNia.TIProGUI.GuiEnvironment.GetSymbolListsCacheManager(ConnectionMaster)?.GetSymbolLists();
            while (i < UserStrategies.Count && !found)
            {
                found = HandlesStrategyUtils.StrategyConfigContainsPrivateList(UserStrategies[i].MainAlerts?.Config, lists);
                i++;
            }
            return found;
        }
        #endregion Linking

        /// <summary>
        /// These handlers open the daily profit and loss summary or detail chart, as a tab or as a
        /// window.
        /// </summary>
        private void dailyProfitLossSummaryChartTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.DailyProfitLossSummaryChart, BrokerManagerWidgetStartType.Tab, null);
        }
        private void dailyProfitLossDetailChartTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.DailyProfitLossDetailChart, BrokerManagerWidgetStartType.Tab, null);
        }
        private void dailyProfitLossSummaryChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.DailyProfitLossSummaryChart, BrokerManagerWidgetStartType.Window, null);
        }
        private void dailyProfitLossDetailChartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.DailyProfitLossDetailChart, BrokerManagerWidgetStartType.Window, null);
        }

        /// <summary>
        /// Holly items are shown or hidden each time the menu opens, so a change in permission
        /// takes effect without restarting.
        /// </summary>
        private void newToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            bool hollyAiAllowed = GuiEnvironment.HollyAIAllowed();
            hollyAITabToolStripMenuItem.Visible = hollyAiAllowed;
            hollyAIToolStripMenuItem.Visible = hollyAiAllowed;
        }

        /// <summary>
        /// Finishes a Holly request that waited for global settings. A pending tab definition is
        /// loaded as a Holly tab on the UI thread. A pending window is shown by setting full
        /// opacity and a taskbar entry when Holly is allowed, and is closed otherwise. The tab
        /// definition takes priority over the window.
        /// </summary>
        public void GlobalSettingsLoaded()
        {
            try
            {
                if (_waitingHollyAiTabDefinition != null)
                {
                    MiscHelper.InvokeIfRequired(this, delegate
                    {
                        LoadTab(BrokerManagerWidget.Holly, _waitingHollyAiTabDefinition, true);
                    });
                }
                else if (WaitingHollyWindow != null)
                {
                    if (GuiEnvironment.HollyAIAllowed())
                    {
                        MiscHelper.InvokeIfRequired(this, delegate
                        {
                            WaitingHollyWindow.Opacity = 1;
                            WaitingHollyWindow.ShowInTaskbar = true;
                        });
                    }
                    else
                    {
                        WaitingHollyWindow.Close();
                    }
                }
            }
            finally
            {
                // Both pending fields are cleared even if loading throws, so each deferred request
                // is handled at most once.
                _waitingHollyAiTabDefinition = null;
                WaitingHollyWindow = null;
            }
        }

        /// <summary>
        /// Unlike OpenMoneyMachineMessagesTab, these menu handlers do not look for an open messages
        /// widget, so each click opens a new one.
        /// </summary>
        private void moneyMachineMessagesTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.MoneyMachineMessages, BrokerManagerWidgetStartType.Tab, null);
        }

        private void moneyMachineMessagesGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartWidget(BrokerManagerWidget.MoneyMachineMessages, BrokerManagerWidgetStartType.Window, null);
        }
    }
}
