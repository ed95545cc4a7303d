/*
 * Handles the trades grid's double-clicks, account gating and layout persistence. A double-click
 * on a data row sends that trade's symbol to linked windows, and a double-click on a header
 * toggles a local sort. SaveLayout writes pin, sort, column, history, filter, strategy and
 * splitter state into an XML node, and Restore reads most of it back in a similar order.
 * RegisterLayout installs the rule that builds a form and calls Restore. StrategyTradesForm_Shown
 * finishes the restore from the node that Restore kept in _descriptionNode, so Restore has to run
 * before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using LumenWorks.Framework.IO.Csv;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.TIProGUI.Surfer;
using CyleNia.XML;
using System.Linq.Expressions;

namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form, IAccountStatusChanged, ICultureListener, ISnapToGrid, ISaveLayout, IFont, IRowSelect, Surfable, IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel
    {
        /// <summary>
        /// The selected cells are recorded into _selectedRowCellDictionary before ClearSelection
        /// empties the grid's selection. setSelectedRows runs at the end of both the row branch and
        /// the header branch.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            updateSelectedCellDictionary();
            dataGridView1.ClearSelection();
            // A RowIndex of -1 is the WinForms header row, so everything else here is a data-row
            // double-click.
            if (e.RowIndex != -1)
            {
                // Double-click linking happens only when IntegrationSupportSingleClick is false.
                if (!GuiEnvironment.IntegrationSupportSingleClick)
                {
                    // The grid row index is used directly as an index into _rowDatas, so the
                    // grid's row order has to match the list's order.
                    RowData rowData = _rowDatas[e.RowIndex];
                    DoSymbolLinking(rowData);
                }
            }
            else
            {
                // If its a header being clicked we must sort.
                Column columnHeader = dataGridView1.Columns[e.ColumnIndex] as Column;
                if (null != columnHeader && null != columnHeader.ColumnInfo)
                {
                    GuiEnvironment.RecordUseCase("AI.StrategyTrades.Sort." + columnHeader.ColumnInfo.InternalCode, _connectionMaster.SendManager);
                    // A click on a column other than the current sort column turns
                    // _localSortEnabled off, so the sort starts ascending; a repeat click on the
                    // same column flips the direction. For example, clicks on A, A, A, B give
                    // Ascending, Descending, Ascending, then Ascending on B.
                    if (null == _sortByColumn || _sortByColumn != columnHeader.ColumnInfo)
                    {
                        _localSortEnabled = false;
                    }
                    _sortByColumn = columnHeader.ColumnInfo;
                    // The internal code is what SaveLayout writes as LOCALSORTCODE and what
                    // Restore matches against _columns.
                    _importSortBy = _sortByColumn.InternalCode;
                    if (!_localSortEnabled)
                    {
                        _sortType = SortType.Ascending;
                    }
                    else
                    {
                        if (_sortType == SortType.Descending)
                        {
                            _sortType = SortType.Ascending;
                        }
                        else
                        {
                            _sortType = SortType.Descending;
                        }
                    }
                    // Set only after the direction is chosen, so the next click on this same
                    // column toggles.
                    _localSortEnabled = true;
                    // Sorts the rows, then refreshes the header glyphs for the new sort column,
                    // then notifies surfers that the order changed.
                    RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType);
                    RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
                    NotifySurfers();
                }
            }
            setSelectedRows();
        }


        /// <summary>
        /// Rebuilds _selectedRowList from the grid's SelectedRows. A row whose DataBoundItem is not
        /// a RowData adds null, and a RowIndex of -1 makes the _rowDatas lookup throw.
        /// </summary>
        private void updateSelectedRowList(DataGridViewCellEventArgs e)
        {
            _selectedRowList.Clear();
            RowData clickRow = _rowDatas[e.RowIndex];
            foreach (var row in dataGridView1.SelectedRows)
            {
                RowData newRow = ((DataGridViewRow)row).DataBoundItem as RowData;
                _selectedRowList.Add(newRow);
            }
        }

        /// <summary>
        /// Groups the selected cells by their bound RowData into lists of column indexes. For
        /// example, cells (R, 2), (R, 5) and (S, 2) give R → [2, 5] and S → [2], in the order
        /// SelectedCells yields them.
        /// </summary>
        private void updateSelectedCellDictionary()
        {
            _selectedRowCellDictionary.Clear();
            foreach (DataGridViewCell selectedCell in dataGridView1.SelectedCells)
            {
                // This is a hard cast, so a bound item that is not a RowData throws here.
                RowData rowData = (RowData)selectedCell.OwningRow.DataBoundItem;
                if (_selectedRowCellDictionary.ContainsKey(rowData))
                {
                    _selectedRowCellDictionary[rowData].Add(selectedCell.ColumnIndex);
                }
                else
                {
                    var columnIndeces = new List<int>();
                    columnIndeces.Add(selectedCell.ColumnIndex);
                    _selectedRowCellDictionary.Add(rowData, columnIndeces);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the row's Data has an "object" entry that is a StrategyTrade with a
        /// symbol other than the empty string.
        /// </summary>
        private void DoSymbolLinking(RowData rowData)
        {
            if (rowData != null)
            {
                if (rowData.Data.ContainsKey("object"))
                {
                    StrategyTrade strategyTrade = rowData.Data["object"] as StrategyTrade;
                    if (strategyTrade != null)
                    {
                        string symbol = strategyTrade.Symbol;
                        if (symbol != "")
                        {
                            // The row data that is recorded and sent is the one built from the
                            // trade by GetTradeLinkingRowData, not the grid row that was passed
                            // in.
                            rowData = GetTradeLinkingRowData(strategyTrade);
                            RecordExternalLinkUseCase(rowData);

                            GuiEnvironment.LogMessage("[StrategyTradesForm] Symbol Linking on " + symbol);
                            // Falls back to an empty exchange when the cached symbol details have
                            // none.
                            string exchange = _connectionMaster.SymbolDetailsCacheManager.Request(symbol).Exchange ?? "";
                            // The link channel and this window's dock ID go along, so receivers
                            // can tell which channel and window the symbol came from.
                            GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(this));
                        }
                    }
                }
            }
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            // Builds the address on _link from the marketing link plus the user's marketing data,
            // then appends the product=ai parameter.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData;
            _link.LinkData += "product=ai";
            string linkInfo = e.Link.LinkData as string;
            // Opens the clicked link's data only when it is a string; any other LinkData does
            // nothing.
            if (linkInfo != null) System.Diagnostics.Process.Start(linkInfo);
        }

        public void onAccountStatusChanged()
        {
            SetAuthorizedStatus();
        }
        /// <summary>
        /// Three outcomes. Authorized with the "ai" permission set to true shows the grid and
        /// allows surfing and actions. Authorized without it hides the grid and shows the message.
        /// Not authorized brings the marketing panel forward with "No Connection".
        /// </summary>
        private void SetAuthorizedStatus()
        {
            
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.Authorized)
            {

                // The ContainsKey check keeps a missing "ai" entry from throwing and treats it as
                // not permitted.
                if (GuiEnvironment.Authorizations.Count != 0 && GuiEnvironment.Authorizations.ContainsKey("ai") && GuiEnvironment.Authorizations["ai"])
                {
                    _surfingPermitted = true;
                    tableLayoutPanel1.Visible = true;
                    _actions.setAllowed(true);
                }
                else
                {
                    _surfingPermitted = false;
                    tableLayoutPanel1.Visible = false;
                    _actions.setAllowed(false);
                    lblMessage.Text = message;
                    // The marketing link label shows only when a marketing link is configured.
                    if (String.IsNullOrEmpty(GuiEnvironment.MarketingLink))
                    {
                        linkLabel.Visible = false;
                    }
                    else
                    {
                        linkLabel.Visible = true;
                    }
                }
            }
            else
            {
                // This branch leaves _surfingPermitted and the actions' allowed state as they were
                // before.
                pnlMarketing.BringToFront();
                tableLayoutPanel1.Visible = false;
                lblMessage.Text = "No Connection";
                linkLabel.Visible = false;
            }
        }


        /// <summary>
        /// This force that to tell a parent form to snap or not to a grid
        /// when a window is being moved by the user or by the app itself.
        /// </summary>
        /// <param name="enabled"></param>
        public void SetSnapToGrid(bool enabled)
        {
            // The Windows 10 size adjustments are set only when snapping is turned on; turning it
            // off leaves earlier adjustments in place.
            formSnapper1.Enabled = enabled;
            if (GuiEnvironment.RunningWin10 && enabled)
            {
                formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }


        public static void RegisterLayout()
        {

            // The rule builds a form only when the connection named in CONNECTION is found;
            // otherwise the saved entry is skipped without error.
            LayoutManager.Instance().AddRestoreRule(
            FORM_TYPE,
            (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID) =>
            {
                IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(description.Property<string>("CONNECTION", ""));
                if (connectionMaster != null)
                {
                    // The segment defaults to "main" when the node has no SEGMENT_CODE.
                    StrategyTradesForm strategyTradesForm = new StrategyTradesForm(description.Property<string>("SEGMENT_CODE", "main"));
                    strategyTradesForm.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                    strategyTradesForm.RestoredLayout = description;
                }
            }
            );

        }


        #region ISaveLayout Members

        public void SaveLayout(XmlNode parent)
        {
            //Process some subroutines if they are registered.
            if (PreSaveLayoutCode != null)
            {
                // The pre-save hook runs before the base node exists; the later SaveLayoutCode
                // hook receives the new node.
                PreSaveLayoutCode(this);
            }

            XmlNode xmlNode = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            // COL_HEADERS is created here and filled with VISIBILITY children further down.
            XmlNode columnVisibiltyNode = xmlNode.NewNode("COL_HEADERS");

            if (SaveLayoutCode != null)
            {
                SaveLayoutCode(this, xmlNode);
            }
            xmlNode.SetProperty("PINNED", _pinned);

            xmlNode.SetProperty("VIEWING_ALL_STRATGIES", ShowingAllTrades);
            xmlNode.SetProperty("SHOW_TOOL_STRIP", _showingToolStrip);
            // Captures the grid's current column state and writes it under COLUMNS; Restore does
            // the reverse with LoadFrom(node) and SaveTo(grid).
            _columnListState.LoadFrom(dataGridView1);
            _columnListState.SaveTo(xmlNode.NewNode("COLUMNS"));
            xmlNode.SetProperty("LOCALSORTENABLED", _localSortEnabled);
            // LOCALSORTCODE is written only when a sort column exists; Restore treats a missing or
            // empty code as no sort column.
            if (null != _sortByColumn)
            {
                xmlNode.SetProperty("LOCALSORTCODE", _importSortBy);
            }
            xmlNode.SetProperty("LOCALSORTTYPE", _sortType);
            _actions.Save(xmlNode);

            // Takes the first checked item across the three history submenus. Union drops
            // duplicates, and only the item's Name is stored.
            var saveHistoryModeItem = historySInMToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>().Union(historySOutMToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>()).Union(historyAllToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>()).FirstOrDefault(item => item.Checked);
            if (saveHistoryModeItem != null)
            {
                xmlNode.SetProperty("HISTORYMENUITEMSELECTED", saveHistoryModeItem.Name);
                // The date range is saved only for a time-frame item, matched case-insensitively
                // on its name, which is the same test Restore uses.
                if (saveHistoryModeItem.Name.ToLower().Contains("timeframetoolstripmenuitem"))
                {
                    xmlNode.SetProperty("FROMDATE", _fromDateString);
                    xmlNode.SetProperty("TODATE", _toDateString);
                }
            }

            xmlNode.SetProperty("SELECTED_HISTORY_MODE", _selectedHistoryMode.ToString());


            // Write out _columns_selected into visiblity node
            foreach (Column columnObject in
                     dataGridView1.Columns.OfType<Column>().ToList())
            {
                // One VISIBILITY entry is written per Column, keyed by header text.
                XmlElement visibilityNode = columnVisibiltyNode.NewNode("VISIBILITY");
                visibilityNode.SetProperty("HEADER_NAME", columnObject.HeaderText);
                visibilityNode.SetProperty("IS_VISIBLE", columnObject.Visible);
                // INTERNAL_CODE stays empty when the reverse lookup in _dataGridViewColumnsNames
                // finds no ColumnInfo for this column.
                ColumnInfo internalcode = RowDataHelper.GetKeyFromValue(_dataGridViewColumnsNames, columnObject);
                string internalString = "";
                if (internalcode != null)
                {
                    internalString = internalcode.InternalCode;
                }
                visibilityNode.SetProperty("INTERNAL_CODE", internalString);
            }

            /* Write out _currentlyDuplicating
             * if it is true that means we are closing the primary 
             * trade window so the user must have left some filters and strategies
             * seleted. Save off the last state. (only if closing main window)
             * the only way to turn this off is close sub window or "a" button clicks.
             */
            xmlNode.SetProperty("CURRENTLY_DUPLICATING", _currentlyDuplicating);
            XmlNode filterListNode = xmlNode.NewNode("FILTERS");
            // Filters are saved by index, so restoring them depends on the filter list keeping the
            // same order.
            foreach (int checkedIndex in _filtersCheckedListBox.CheckedIndices)
            {
                XmlNode childNode = filterListNode.NewNode("FILTER");
                childNode.SetProperty("INDEX", checkedIndex);
            }
            // CURRENT_VIEW is written only when exactly one filter is checked: index 0 gives OPEN,
            // index 1 gives CLOSED, and any other case writes nothing.
            if (_filtersCheckedListBox.CheckedIndices.Count == 1)
            {
                if (_filtersCheckedListBox.CheckedIndices[0] == 0)
                {
                    xmlNode.SetProperty("CURRENT_VIEW", "OPEN");
                }
                else if (_filtersCheckedListBox.CheckedIndices[0] == 1)
                {
                    xmlNode.SetProperty("CURRENT_VIEW", "CLOSED");
                }
            }
            //need to isolate saving the strategies previously style so levels can default correctly
            if (_currentlyDuplicating)
            {
                // Checked strategies are saved by name, and only while duplicating.
                XmlNode strategyListNode = xmlNode.NewNode("STRATEGIES");
                foreach (string checkedItem in _strategiesCheckedListBox.CheckedItems)
                {
                    XmlNode childNode = strategyListNode.NewNode("STRATEGY");
                    childNode.SetProperty("STRATEGY_NAME", checkedItem);
                }
            }

            xmlNode.SetProperty("SEGMENT_CODE", _segmentCode);

            xmlNode.SetProperty("LTS_PANEL_COLLAPSED", !(showLongTermTradesToolStripMenuItem.Checked));
            xmlNode.SetProperty("MAIN_SPLITTERDISTANCE", splitContainer1.SplitterDistance);
            xmlNode.SetProperty("LTS_GRID_PANEL_COLLAPSED", _longTermStrategyTradesControl.GridPanelCollapsed);
            xmlNode.SetProperty("LTS_GRID_PANEL_SPLITTERDISTANCE", _longTermStrategyTradesControl.GridPanelSplitterDistance);
            xmlNode.SetProperty("SYMBOL_PLUS_LAYOUT", _symbolPlusLayout.ToString());
            // Reset after saving, so a later save omits STRATEGIES unless duplicating is set
            // again.
            _currentlyDuplicating = false;

        }

        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            // Kept for StrategyTradesForm_Shown, which reads CURRENTLY_DUPLICATING, STRATEGIES and
            // the filters from this node later.
            _descriptionNode = description;
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            _dockPanelMode = dockPanelMode;
            _pinned = description.Property("PINNED", false);
            pinnedToolStripMenuItem.Checked = _pinned;

            ShowingAllTrades = description.Property("VIEWING_ALL_STRATGIES", false);
            
            showStrategyToolStripMenuItem.Visible = true;
            _showingToolStrip = description.Property("SHOW_TOOL_STRIP", false);
            showStrategyToolStripMenuItem.Checked = _showingToolStrip;
            showHideStrategyMenu(_showingToolStrip);
            // Reads the saved column state from the COLUMNS node and applies it to the grid.
            _columnListState.LoadFrom(description.Node("COLUMNS"));
            _columnListState.SaveTo(dataGridView1, FORM_TYPE);
            _actions.Load(description);
            actionsToolStripMenuItem.Checked = _actions.InUse();
            // History state is restored only when a menu item name was saved.
            if (description.Property("HISTORYMENUITEMSELECTED", "") != null && description.Property("HISTORYMENUITEMSELECTED", "") != String.Empty)
            {
                // A failed parse leaves _selectedHistoryMode at the enum's default value.
                Enum.TryParse(description.Property("SELECTED_HISTORY_MODE", "None"), out _selectedHistoryMode);
                string historyMenuItemSelectedName = description.Property("HISTORYMENUITEMSELECTED", "");

                var historyMenuItem = historySInMToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>().Union(historySOutMToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>()).Union(historyAllToolStripMenuItem.DropDownItems.OfType<ToolStripMenuItem>()).FirstOrDefault(item => item.Name == historyMenuItemSelectedName);

                if (historyMenuItem != null)
                {
                    // A time-frame item needs both dates. The menus are checked by hand and the
                    // saved range is requested directly, instead of clicking the item.
                    if (historyMenuItemSelectedName.ToLower().Contains("timeframetoolstripmenuitem"))
                    {
                        if (description.Property("FROMDATE", "") != null && description.Property("FROMDATE", "") != String.Empty && description.Property("TODATE", "") != null && description.Property("TODATE", "") != String.Empty)
                        {
                            UncheckAllHistoryMenus();
                            historyMenuItem.Checked = true;
                            if (historyMenuItem.OwnerItem != null)
                            {
                                ToolStripMenuItem ownerItem = historyMenuItem.OwnerItem as ToolStripMenuItem;
                                if (ownerItem != null)
                                {
                                    ownerItem.Checked = true;
                                }
                            }

                            string fromDate = description.Property("FROMDATE", "");
                            string toDate = description.Property("TODATE", "");

                            RequestHistoricalAiTrades(fromDate, toDate);


                        }
                    }
                    else
                    {
                        // Other history items are restored by running their click handlers.
                        historyMenuItem.PerformClick();
                    }

                }

            }

            if (description.Property("LOCALSORTENABLED", "") != null)
            {
                // A missing attribute falls back to "False", but stored text that is not a boolean
                // makes Boolean.Parse throw.
                bool localSortEnable = Boolean.Parse(description.Property("LOCALSORTENABLED", "False"));
                _localSortEnabled = localSortEnable;
            }

            if (description.Property("LOCALSORTTYPE", "") != null)
            {
                // A missing attribute defaults to Descending, and an unknown name makes Enum.Parse
                // throw.
                _sortType = (SortType)Enum.Parse(typeof(SortType), description.Property("LOCALSORTTYPE", "Descending"));
            }
            
            if (description.Property("LOCALSORTCODE", "") != null && description.Property("LOCALSORTCODE", "") != String.Empty)
            {
                _importSortBy = description.Property("LOCALSORTCODE", "");
                // Linear search by internal code; when nothing matches, _sortByColumn keeps its
                // current value.
                foreach (ColumnInfo columnInfo in _columns.ToList())
                {
                    if (columnInfo.InternalCode == _importSortBy)
                    {
                        _sortByColumn = columnInfo;
                        break;
                    }
                }
            }
            // Runs even when no sort column was found, with whatever _sortByColumn holds.
            RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);

            XmlElement columnList = description.Node("COL_HEADERS");
            // Saved visibility is applied only when the saved column order has no more entries
            // than the grid has columns.
            if (_columnListState._columnOrder.Count <= dataGridView1.Columns.Count)
            {
                Dictionary<string, bool> visibliityList = new Dictionary<string, bool>();
                Dictionary<string, string> headerInternalCode = new Dictionary<string, string>();
                foreach (XmlNode visibilityNodes in columnList.Enum())
                {

                    bool isVisility;
                    bool.TryParse(visibilityNodes.Property("IS_VISIBLE", ""), out isVisility);
                    // Dictionary.Add throws if two saved entries share a HEADER_NAME.
                    visibliityList.Add(visibilityNodes.Property("HEADER_NAME", ""), isVisility);
                    headerInternalCode.Add(visibilityNodes.Property("HEADER_NAME", ""), visibilityNodes.Property("INTERNAL_CODE", ""));
                }

                //Set the visibility
                DataGridViewColumnCollection columns = dataGridView1.Columns;
                // For the "GWT" platform every column is hidden first, and only the columns found
                // in _gwtColumnDictionary by saved internal code are shown.
                string platform = description.Property("PLATFORM", "");
                if (platform == "GWT")
                {
                    foreach (DataGridViewColumn column in columns)
                    {
                        column.Visible = false;
                    }
                    foreach (var item in headerInternalCode.ToList())
                    {
                        string code = item.Value;
                        if (_gwtColumnDictionary.ContainsKey(code))
                        {
                            _gwtColumnDictionary[code].Visible = true;
                        }
                    }
                }
                else
                {
                    // Otherwise columns are matched by header text; columns not in the saved list
                    // keep their current visibility.
                    foreach (DataGridViewColumn column in columns)
                    {
                        string headerName = column.HeaderText;
                        if (visibliityList.ContainsKey(headerName))
                        {
                            column.Visible = visibliityList[headerName];
                        }
                    }
                }
                // Records the resulting visible columns as the saved visibility snapshot.
                _savedVisibiltyColumns = RowDataHelper.GetVisibleColumns(_dataGridViewColumns);
            }


            // The stored flag is the inverse of the menu check; when it is missing the default is
            // collapsed, so the menu item ends up unchecked.
            showLongTermTradesToolStripMenuItem.Checked = !(description.Property("LTS_PANEL_COLLAPSED", true));
            // Each default is the control's current value, so a missing attribute leaves that
            // setting unchanged.
            splitContainer1.SplitterDistance = description.Property("MAIN_SPLITTERDISTANCE", splitContainer1.SplitterDistance);
            _longTermStrategyTradesControl.GridPanelCollapsed = description.Property("LTS_GRID_PANEL_COLLAPSED", _longTermStrategyTradesControl.GridPanelCollapsed);
            _longTermStrategyTradesControl.GridPanelSplitterDistance = description.Property("LTS_GRID_PANEL_SPLITTERDISTANCE", _longTermStrategyTradesControl.GridPanelSplitterDistance);

            // Falls back to Off when the value is missing, and the row height is set before the
            // symbol-plus display and menus are refreshed.
            Enum.TryParse<DataCell.SymbolPlusLayoutType>(description.Property("SYMBOL_PLUS_LAYOUT", "Off"), out _symbolPlusLayout);
            DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
            updateSymbolPlus(true);
            setSymbolPlusCurrentOption();
            updateSymbolPlusMenuItem();
            
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return WindowIconCache; }
        }
        #endregion ISaveLayout Members

        #region GUI Events

        public bool Pinned
        {
            get
            {
                return _pinned;
            }
            set
            {
                _pinned = value;
            }
        }

        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _pinned = pinnedToolStripMenuItem.Checked;
        }
        #endregion GUI Events

        #region AI Trade Calcs & Data various methods
        /// <summary>
        /// AI connections and stored AI trades are cleared directly, while the three trade
        /// collections are cleared inside the MethodInvoker passed to InvokeIfRequired.
        /// </summary>
        internal void ClearAllData()
        {
            ClearAiConnections();
            AiUtils.ClearAiTrades();
            MiscHelper.InvokeIfRequired(this, (MethodInvoker)(() =>
            {
                _tradeToRowData.Clear();
                _rowDatas.Clear();
                _strategyTrades.Clear();
            }));
        }
        #endregion AI Trade Calcs & Data various methods

        /// <summary>
        /// Row 0 of tableLayoutPanel1 holds the strategy strip, and a height of 0 hides it. When
        /// shown its height is the font height plus FLOW_LAYOUT_HEIGHT_OFFSET, so a 15-pixel font
        /// gives 15 + FLOW_LAYOUT_HEIGHT_OFFSET.
        /// </summary>
        public void showHideStrategyMenu(bool isChecked)
        {
            if (isChecked)
            {
                tableLayoutPanel1.RowStyles[0].Height = this.Font.GetHeight() + FLOW_LAYOUT_HEIGHT_OFFSET;
            }
            else
            {
                tableLayoutPanel1.RowStyles[0].Height = 0;
            }

        }

        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            contextMenuStrip1.Font = GuiEnvironment.FontSettings;
            _strategiesCheckedListBox.Font = GuiEnvironment.FontSettings;
            _filtersCheckedListBox.Font = GuiEnvironment.FontSettings;
            tableLayoutPanel2.Font = GuiEnvironment.FontSettings;
            flowLayoutPanel1.Font = GuiEnvironment.FontSettings;
            tableLayoutPanelProfitHeader.Font = GuiEnvironment.FontSettings;
            labelTotalProfitValue.Font = GuiEnvironment.FontSettings;
            refreshColumns();
            updateSymbolPlus(false);
            // Set strategy label font
            if (tableLayoutPanel1.RowStyles[0].Height != 0)
            {
                // The strip row is resized only when it is showing, so a hidden strip stays at
                // height 0 after a font change.
                tableLayoutPanel1.RowStyles[0].Height = this.Font.GetHeight() + FLOW_LAYOUT_HEIGHT_OFFSET;
            }

            cboFilters.Font = GuiEnvironment.FontSettings;
            cboStrategies.Font = GuiEnvironment.FontSettings;
            label1.Font = GuiEnvironment.FontSettings;
            label2.Font = GuiEnvironment.FontSettings;
            // Each combo's width is the measured text of its first item plus a scrollbar width, so
            // both combos need at least one item or Items[0] throws.
            cboStrategies.Width = TextRenderer.MeasureText(cboStrategies.Items[0].ToString(),
                                                            cboStrategies.Font).Width + SystemInformation.VerticalScrollBarWidth;
            cboFilters.Width = TextRenderer.MeasureText(cboFilters.Items[0].ToString(),
                                                            cboFilters.Font).Width + SystemInformation.VerticalScrollBarWidth;
            _longTermStrategyTradesControl.MyContextMenuStrip.Font = GuiEnvironment.FontSettings;
            _longTermStrategyTradesControl.FixScrollRightControlsPosition();

        }
        private void saveAsDefaultToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // The default layout file is DEFAULT_STRATEGY_TRADES.WTI in the layout manager's
            // directory.
            string defaultPath = _layoutManager.Directory + "\\" + "DEFAULT_STRATEGY_TRADES" + ".WTI";
            _layoutManager.SaveOne(this, defaultPath);
        }

        private void showStrategyToolStripMenuItem_Click(object sender, System.EventArgs e)
        {

            _showingToolStrip = showStrategyToolStripMenuItem.Checked;
            showHideStrategyMenu(showStrategyToolStripMenuItem.Checked);
        }
        private void StrategyTradesForm_Shown(object sender, EventArgs e)
        {
            hasThisFormShownYet = true;
            loadStrategyComboBox();
            loadFilterComboBox();
            // Both combos need at least one item after loading, or setting index 0 throws.
            cboFilters.SelectedIndex = 0;
            cboStrategies.SelectedIndex = 0;
            // Reads the flag from the node stored by Restore, so this handler depends on Restore
            // having run first.
            _currentlyDuplicating = _descriptionNode.Property("CURRENTLY_DUPLICATING", false);
            // A form opened from a context menu for a single strategy replaces the first combo
            // item with that strategy and gathers only its trades. A context-menu form showing all
            // trades without a strategy does nothing more.
            if (CreatedFromContextMenu && !_showingAllTrades && Strategy != null)
            {

                cboStrategies.Items[0] = Strategy.Strategy;
                gatherTradesFromViewStrategyTrades(Strategy.Strategy);
                updateStrategyComboboxText();
            }
            else if (!(CreatedFromContextMenu && _showingAllTrades && Strategy == null))
            {
                if (_currentlyDuplicating)
                {
                    XmlElement strategyNode = _descriptionNode.Node("STRATEGIES");

                    foreach (XmlElement item in strategyNode.Enum())
                    {
                        // Each saved name checks and gathers trades for the first list item whose
                        // text matches; names with no match are skipped.
                        String strategy_name = item.Property("STRATEGY_NAME", (String)null);
                        for (int i = 0; i < _strategiesCheckedListBox.Items.Count; i++)
                        {

                            if (_strategiesCheckedListBox.Items[i].ToString() == strategy_name)
                            {
                                _strategiesCheckedListBox.SetItemChecked(i, true);
                                gatherTradesFromViewStrategyTrades(strategy_name);
                                break;
                            }
                        }
                    }
                    // Cleared after the saved strategies are applied, so this restore happens only
                    // once; filters, strategies and P&L gradients are processed afterward.
                    _currentlyDuplicating = false;
                    getCheckedFilterFromXML(_descriptionNode);
                    ProcessCheckedFilters();
                    processCheckedStrategies();
                    UpdatePandLGradients();
                    dataGridView1.ClearSelection();
                }
                else
                {
                    // Without duplication only the saved filters are restored and processed.
                    getCheckedFilterFromXML(_descriptionNode);
                    ProcessCheckedFilters();
                }
            }
        }
    }

}



#pragma warning restore CS0618, CS0612
