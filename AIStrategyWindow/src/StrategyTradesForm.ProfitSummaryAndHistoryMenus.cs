/*
 * Sets the localized menu texts, the profit summary header with its risk-mode column visibility,
 * the history submenus and the Symbol Plus layout options of the strategy trades window. Clicking
 * the profit label moves the window into a full-risk profit view through ChangeRiskMode, which
 * stores _profitRiskMode and then refreshes the header, the column visibility and the summed
 * values, in that order. The Last Week, Last 30 Days and Last 60 Days items share one routine: it
 * records the history mode, resets the filters when leaving live mode, computes a date range and
 * requests historical trades. Before that request it clears the checks on all three history
 * submenus, so only the chosen range and its submenu stay checked. Symbol Plus options are built
 * at run time, and each one switches between its own layout and Off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.TIProGUI.Surfer;
using CyleNia.XML;


namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form, IAccountStatusChanged, ICultureListener, ISnapToGrid, ISaveLayout, IFont, IRowSelect, Surfable, IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel

    {
        
        /// <summary>
        /// Reloads every menu caption for the current culture, using "***" when a phrase has no
        /// text. The Live, Today, Yesterday and Time Frame captions are set three times, once for
        /// each history submenu, so all three read alike. Columns comes from _phrases, while the
        /// rest come from _sharedPhrases. refreshColumns runs last, after all the captions are set.
        /// </summary>
        public void CultureChanged()
        {
            liveToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "REAL_TIME"), "TEXT", "***");
            historySOutMLiveToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "REAL_TIME"), "TEXT", "***");
            historyAllLiveToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "REAL_TIME"), "TEXT", "***");

            todayToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TODAY"), "TEXT", "***");
            historySOutMTodayToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TODAY"), "TEXT", "***");
            historyAllTodayToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TODAY"), "TEXT", "***");

            yesterdayToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "YESTERDAY"), "TEXT", "***");
            historySOutMYesterdayToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "YESTERDAY"), "TEXT", "***");
            historyAllYesterdayToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "YESTERDAY"), "TEXT", "***");

            historySInMToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "HISTORY_AI_SINM"), "TEXT", "***");
            historySOutMToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "HISTORY_AI_SOUTM"), "TEXT", "***");
            historyAllToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "HISTORY_AI_ALL"), "TEXT", "***");
            duplicateToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "DUPLICATE"), "TEXT", "***");
            saveAsDefaultToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "SAVE_AS_DEFAULT"), "TEXT", "***");
            showStrategyToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "SHOW_STRATEGIES"), "TEXT", "***");
            columnsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "COLUMNS"), "TEXT", "***");
            actionsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "ACTIONS"), "TEXT", "***");
            pinnedToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "PINNED"), "TEXT", "***");
            timeFrameToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TIME_FRAME"), "TEXT", "***");
            historySOutMTimeFrameToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TIME_FRAME"), "TEXT", "***");
            historyAllTimeFrameToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TIME_FRAME"), "TEXT", "***");
            refreshColumns();
        }
        
        /// <summary>
        /// The mode must be stored before the two refreshes, because SetProfitSummaryLabels picks
        /// which columns to show from _profitRiskMode.
        /// </summary>
        private void ChangeRiskMode(AiUtils.AiRiskMode riskMode)
        {
            _profitRiskMode = riskMode;
            
            SetProfitSummaryLabels();
            SetProfitSummaryValues();
        }

        /// <summary>
        /// Runs on the UI thread through InvokeIfRequired, so it can be called from a data
        /// callback. Each call sets the header to "Profit" with a tooltip, marks it with one
        /// leading bullet and an active background, and then reapplies column visibility for
        /// _profitRiskMode.
        /// </summary>
        private void SetProfitSummaryLabels()
        {
            MiscHelper.InvokeIfRequired(this, delegate()
            {
                
                // A new ToolTip is made on every call and attached to labelTotalProfit.
                ToolTip tooltip = new ToolTip();
                string profitToolTip = "Represents a summation of the percent gains, ";
                labelTotalProfit.Text = "Profit";
                profitToolTip += "not an actual portfolio percentage gain or loss.";
                tooltip.SetToolTip(labelTotalProfit, profitToolTip);

                // The bullet is stripped before it is prepended, so repeated calls leave exactly
                // one "• " in front of the text.
                labelTotalProfit.Text = labelTotalProfit.Text.Replace("• ", "");
                labelTotalProfit.Text = "• " + labelTotalProfit.Text.Trim();
                labelTotalProfit.BackColor = SystemColors.GradientActiveCaption;
                
                SetRiskModeColumnVisibility();
                dataGridView1.Invalidate();

            });
        }

        /// <summary>
        /// Undoes the active look from SetProfitSummaryLabels. It removes the bullet and restores
        /// the light grey that the designer gives this label. It is not marshalled to the UI
        /// thread, so it must be called from the UI thread, as the label click handler does.
        /// </summary>
        private void ClearProfitSummary()
        {
            labelTotalProfit.Text = labelTotalProfit.Text.Replace("• ", "");
            labelTotalProfit.BackColor = Color.FromArgb(255, 233, 233, 233);
        }

        /// <summary>
        /// Builds two lists of column InternalCodes for the current risk mode and applies them to
        /// every grid column in _dataGridViewColumnsNames. Columns named in neither list keep their
        /// current visibility. A mode other than the three handled leaves both lists empty, so
        /// nothing changes.
        /// </summary>
        private void SetRiskModeColumnVisibility()
        {
            List<string> hideColumns = new List<string>();
            List<string> showColumns = new List<string>();

            if (_profitRiskMode == AiUtils.AiRiskMode.Normal)
            {
                hideColumns.Add("Profit");
                hideColumns.Add("ProfitPercent");
                hideColumns.Add("TodayPerformance");
                hideColumns.Add("ClosedProfit");
                hideColumns.Add("ExitTime");
                hideColumns.Add("ExitReason");
                hideColumns.Add("ExitPrice");
                
                showColumns.Add("NonExitProfit");
                showColumns.Add("NonExitProfitPercent");
                showColumns.Add("TodayPerformanceNonExit");
                showColumns.Add("FullRiskProfit");
                showColumns.Add("FullRiskProfitPercent");
                showColumns.Add("TodayPerformanceFullRisk");
            }
            else if (_profitRiskMode == AiUtils.AiRiskMode.NoExitSignal)
            {
                showColumns.Add("Profit");
                showColumns.Add("ProfitPercent");
                showColumns.Add("TodayPerformance");
                showColumns.Add("ClosedProfit");
                
                hideColumns.Add("ExitTime");
                hideColumns.Add("ExitReason");
                hideColumns.Add("ExitPrice");
                
                hideColumns.Add("NonExitProfit");
                hideColumns.Add("NonExitProfitPercent");
                hideColumns.Add("TodayPerformanceNonExit");
                
                showColumns.Add("FullRiskProfit");
                showColumns.Add("FullRiskProfitPercent");
                showColumns.Add("TodayPerformanceFullRisk");
            }
            else if (_profitRiskMode == AiUtils.AiRiskMode.FullRisk)
            {
                showColumns.Add("Profit");
                showColumns.Add("ProfitPercent");
                showColumns.Add("TodayPerformance");
                
                showColumns.Add("ExitTime");
                showColumns.Add("ClosedProfit");
                showColumns.Add("ExitTime");
                showColumns.Add("ExitReason");
                showColumns.Add("ExitPrice");
                
                showColumns.Add("NonExitProfit");
                showColumns.Add("NonExitProfitPercent");
                showColumns.Add("TodayPerformanceNonExit");
                
                hideColumns.Add("FullRiskProfit");
                hideColumns.Add("FullRiskProfitPercent");
                hideColumns.Add("TodayPerformanceFullRisk");
            }

            // The hide list is checked first, so a code that appeared in both lists would be
            // settled by the first branch.
            foreach (KeyValuePair<ColumnInfo, DataGridViewColumn> pair in _dataGridViewColumnsNames)
            {
                ColumnInfo ci = pair.Key;
                if (hideColumns.Contains(ci.InternalCode))
                {
                    pair.Value.Visible = true;
                }
                else if (showColumns.Contains(ci.InternalCode))
                {
                    pair.Value.Visible = false;
                }

            }
        }

        /// <summary>
        /// Marshals to the UI thread and writes the summed profit with a "$" prefix and two
        /// decimals, for example 1234.5 becomes "$1,234.50" under an English culture. The
        /// background comes from the Profit column's gradient for the same total.
        /// </summary>
        private void SetProfitSummaryValues()
        {
            MiscHelper.InvokeIfRequired(this, delegate()
            {
                labelTotalProfitValue.Text = "$" + GetCurrentTotalProfit(AiUtils.AiRiskMode.Normal).ToString("N2");
                labelTotalProfitValue.BackColor = GetColumnBackColor("Profit", GetCurrentTotalProfit(AiUtils.AiRiskMode.Normal));
            });
        }

        /// <summary>
        /// Finds the first grid column of type Column whose ColumnInfo.WireName equals columnCode.
        /// It returns that column's gradient colour for cellValue. It returns black when no column
        /// matches, the column has no GradientInfo, or GetColor throws.
        /// </summary>
        private Color GetColumnBackColor(string columnCode, double cellValue)
        {
            ColumnInfo ci = null;
            foreach (var column in dataGridView1.Columns.OfType<Column>().ToList())
            {
                if (null != column.ColumnInfo && column.ColumnInfo.WireName == columnCode)
                {
                    ci = column.ColumnInfo;
                    break;
                }
            }
            if (null != ci && null != ci.GradientInfo)
            {
                try
                {
                    return ci.GradientInfo.GetColor(cellValue);
                }
                catch (Exception ex)
                {
                    // The exception is swallowed here, so a gradient failure falls through to the
                    // black default instead of breaking the caller's UI update.
                    _ = ex.StackTrace;
                }
            }
            return Color.Black;
        }

        /// <summary>
        /// Tries every AiRiskMode in enum declaration order and switches to the one with the
        /// largest summed percent. The comparison is strict, so on a tie the earlier mode keeps the
        /// lead. For example, sums of 4.0, 6.5 and 6.5 select the second mode.
        /// </summary>
        private void DisplaytBestProfitPercent()
        {
            AiUtils.AiRiskMode mostAggressiveMode = AiUtils.AiRiskMode.NoExitSignal;
            double max = double.MinValue;
            foreach (AiUtils.AiRiskMode riskMode in Enum.GetValues(typeof(AiUtils.AiRiskMode)))
            {
                var currentValue = GetCurrentTotalProfitPercent(riskMode);
                if (currentValue > max)
                {
                    max = currentValue;
                    mostAggressiveMode = riskMode;
                }
            }
            ChangeRiskMode(mostAggressiveMode);
        }

        /// <summary>
        /// Adds FullRiskProfitPercent over a snapshot of _displayedResults, skipping trades where
        /// it is null. Trades at 2.5, null and -1.0 give 1.5, and an empty list gives 0.
        /// </summary>
        private double GetCurrentTotalProfitPercent(AiUtils.AiRiskMode riskMode)
        {
            double percentSum = 0;
            if (_displayedResults.ToList().Count > 0)
            {
                foreach (StrategyTrade trade in _displayedResults.ToList())
                {
                    if (trade.FullRiskProfitPercent != null)
                    {
                        percentSum = percentSum + (double)trade.FullRiskProfitPercent;
                    }
                }
            }
            return percentSum;
        }

        /// <summary>
        /// Same summation as the percent total, but over FullRiskProfit. Nulls are skipped and an
        /// empty result set returns 0.
        /// </summary>
        private double GetCurrentTotalProfit(AiUtils.AiRiskMode riskMode)
        {
            double dSum = 0;
            if (_displayedResults.ToList().Count > 0)
            {
                foreach (StrategyTrade trade in _displayedResults.ToList())
                {
                    if (trade.FullRiskProfit != null)
                    {
                        dSum = dSum + (double)trade.FullRiskProfit;
                    }
                }
            }
            return dSum;
        }

        /// <summary>
        /// Toggles the header between the saved column layout and the full-risk profit view. Both
        /// branches first clear the bullet styling. After either branch the filters are reapplied
        /// and the row selection, together with its cached rows and cells, is cleared, so no
        /// selection points at rows that may be gone.
        /// </summary>
        private void LabelAggressiveTotalProfit_Click(object sender, EventArgs e)
        {
            if (_enableAggressiveTotalProfit)
            {
                ClearProfitSummary();
                LoadSavedVisibilityColumns();
            }
            else
            {
                ClearProfitSummary();
                _enableAggressiveTotalProfit = true;
                _profitRiskMode = AiUtils.AiRiskMode.FullRisk;
                ChangeRiskMode(_profitRiskMode);
            }

            ProcessCheckedFilters();
            _selectedRowList.Clear();
            _selectedRowCellDictionary.Clear();
            dataGridView1.ClearSelection();
        }

        /// <summary>
        /// Restores column visibility from _savedVisibiltyColumns, replacing whatever
        /// SetRiskModeColumnVisibility last showed or hid.
        /// </summary>
        private void LoadSavedVisibilityColumns()
        {
            RowDataHelper.ApplyVisibleColumns(null, _columns, _savedVisibiltyColumns,
                _dataGridViewColumnsNames);
        }

        /// <summary>
        /// In dock panel mode the form sits inside a host form, so its title is copied to that
        /// host. The null check covers the case where the form has not yet been placed in a host.
        /// </summary>
        private void StrategyTradesForm_TextChanged(object sender, EventArgs e)
        {
            if (_dockPanelMode)
            {
                Form parentForm = (Form)Parent;
                if (parentForm != null)
                {
                    parentForm.Text = this.Text;
                }
            }
        }

        /// <summary>
        /// Panel2 of the split starts collapsed in the designer, so the long-term trades area
        /// appears only while this item is checked.
        /// </summary>
        private void showLongTermTradesToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            splitContainer1.Panel2Collapsed = !showLongTermTradesToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Moves the grid into history mode for the last days. On the first move away from live
        /// mode it saves the live filter caption in _cboLiveFiltersSelection, clears the checked
        /// filters and renames the first filter entry to "None".
        /// </summary>
        private void convenientTimeFrameAiData(ToolStripMenuItem toolStrip, int days)
        {
            if (!HistoryModeSelected)
            {
                _cboLiveFiltersSelection = cboFilters.Items[0].ToString();
                ClearFiltersCheckedListBox();

                cboFilters.Items[0] = @"None";
            }

            // Worked example for days 7 on a Wednesday: if IsPostMarket reports false, start is
            // the Tuesday eight days earlier at midnight. Once IsPostMarket reports true, start is
            // the previous Wednesday. The end date is always tomorrow's date, so today's trades
            // fall inside the range.
            DateTime currDateTime = GuiEnvironment.GetNowInMarketTimeZone();

            DateTime prevDateTime = currDateTime.AddDays(-days);
            if (!GuiEnvironment.IsPostMarket(currDateTime))
            {
                prevDateTime = prevDateTime.AddDays(-1);
            }

            var startDt = prevDateTime.Date;
            var endDate = currDateTime.Date.AddDays(1);


            // Unchecks all three history submenus, then checks the clicked range and its parent
            // submenu, so only the active choice is shown.
            HistoryModeSelected = true;
            UncheckAllHistoryMenus();
            toolStrip.Checked = true;
            if (toolStrip.OwnerItem != null)
            {
                var check = toolStrip.OwnerItem as ToolStripMenuItem;
                if (check != null)
                {
                    check.Checked = true;
                }
            }

            // While a history range is shown, the strategy selector is locked and only filters can
            // change.
            cboStrategies.Enabled = false;
            cboFilters.Enabled = true;

            RequestHistoricalAiTrades(startDt.ToString(_tradeDateFormat), endDate.ToString(_tradeDateFormat));
        }

        /// <summary>
        /// Handles Last Week, Last 30 Days and Last 60 Days under Signals In The Money. The day
        /// count comes from the designer Tag (7, 30 or 60). Clicking the range that is already
        /// checked does nothing, so the same range is not requested again. The mode is set before
        /// the shared routine runs.
        /// </summary>
        private void convenientTimeFrameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tsItem = sender as ToolStripMenuItem;

            if (tsItem != null)
            {
                object obj = tsItem.Tag;
                int timeFrameInDays;
                if (obj is int)
                {
                    timeFrameInDays = (int) obj;
                    if (!tsItem.Checked)
                    {
                        _selectedHistoryMode = HistoryMode.SignalsIn;
                        convenientTimeFrameAiData(tsItem, timeFrameInDays);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the Signals In handler, but it records HistoryMode.SignalsOut for the Signals
        /// Out Of The Money ranges.
        /// </summary>
        private void convenientSingsOutTimeFrameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tsItem = sender as ToolStripMenuItem;

            if (tsItem != null)
            {
                object obj = tsItem.Tag;
                int timeFrameInDays;
                if (obj is int)
                {
                    timeFrameInDays = (int) obj;
                    if (!tsItem.Checked)
                    {
                        _selectedHistoryMode = HistoryMode.SignalsOut;
                        convenientTimeFrameAiData(tsItem, timeFrameInDays);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same as the Signals In handler, but it records HistoryMode.All for the All Signals
        /// ranges.
        /// </summary>
        private void convenientAllTimeFrameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tsItem = sender as ToolStripMenuItem;

            if (tsItem != null)
            {
                object obj = tsItem.Tag;
                int timeFrameInDays;
                if (obj is int)
                {
                    timeFrameInDays = (int) obj;
                    if (!tsItem.Checked)
                    {
                        _selectedHistoryMode = HistoryMode.All;
                        convenientTimeFrameAiData(tsItem, timeFrameInDays);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the check mark on every menu item in the three history submenus and on the three
        /// submenu items themselves. Items that are not ToolStripMenuItem, such as separators, are
        /// skipped.
        /// </summary>
        private void UncheckAllHistoryMenus()
        {
            foreach (var item in historySInMToolStripMenuItem.DropDownItems)
            {
                ToolStripMenuItem tsItem = item as ToolStripMenuItem;
                if (tsItem != null)
                {
                    tsItem.Checked = false;
                }
            }
            historySInMToolStripMenuItem.Checked = false;

            foreach (var item in historySOutMToolStripMenuItem.DropDownItems)
            {
                ToolStripMenuItem tsItem = item as ToolStripMenuItem;
                if (tsItem != null)
                {
                    tsItem.Checked = false;
                }
            }
            historySOutMToolStripMenuItem.Checked = false;
            
            foreach (var item in historyAllToolStripMenuItem.DropDownItems)
            {
                ToolStripMenuItem tsItem = item as ToolStripMenuItem;
                if (tsItem != null)
                {
                    tsItem.Checked = false;
                }
            }
            historyAllToolStripMenuItem.Checked = false;
        }

        /// <summary>
        /// Each time the window is activated, the long-term trade tiles are refreshed with a true
        /// argument.
        /// </summary>
        private void StrategyTradesForm_Activated(object sender, EventArgs e)
        {
            _longTermStrategyTradesControl.AddUpdateStrategyTradeTiles(true);
        }
        
        /// <summary>
        /// Keeps the top Symbol Plus item checked whenever any layout other than Off is active, so
        /// the top item mirrors the state of its dropdown.
        /// </summary>
        private void updateSymbolPlusMenuItem()
        {
            var firstOption = symbolPlusToolStripMenuItem;

            // checked when any layout other than Off is selected
            bool isChecked = (_symbolPlusLayout != DataCell.SymbolPlusLayoutType.Off);
            firstOption.Checked = isChecked;
        }

        /// <summary>
        /// Unchecks the first checked option only. The click handlers in addSymbolPlusOptions
        /// uncheck the current option before checking a new one, so at most one is checked at a
        /// time.
        /// </summary>
        private void uncheckCurrentSymbolPlusOption()
        {
            var options = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>();
            
            var currentOption = options.FirstOrDefault(item => item.Checked);
            if (currentOption != null)
            {
                currentOption.Checked = false;
            }
        }

        /// <summary>
        /// Finds the option whose Tag matches _symbolPlusLayout and clicks it. Off has no option,
        /// so Off does nothing. Clicking an option that is already checked switches the layout to
        /// Off, so the match must be unchecked for this to apply the layout.
        /// </summary>
        private void setSymbolPlusCurrentOption()
        {
            var options = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>();
            
            var currentOption = options.FirstOrDefault(item => (DataCell.SymbolPlusLayoutType) item.Tag == _symbolPlusLayout);
            if (currentOption != null)
            {
                currentOption.PerformClick();
            }
        }

        /// <summary>
        /// Clears the dropdown first, so calling this again does not add the options twice. Each of
        /// the four options toggles: if unchecked it applies its layout and becomes the only
        /// checked option, and if checked it switches the layout to Off. Every click then resets
        /// the row height for the new layout, refreshes the cells and syncs the top item's check.
        /// </summary>
        private void addSymbolPlusOptions()
        {
            symbolPlusToolStripMenuItem.DropDownItems.Clear();
            var normalLayout = new ToolStripMenuItem("Normal");
            normalLayout.Tag = DataCell.SymbolPlusLayoutType.Normal;
            normalLayout.Click += (c, e) =>
            {
                if (!normalLayout.Checked)
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.Normal  );
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.Normal;

                    uncheckCurrentSymbolPlusOption();
                    normalLayout.Checked = true;
                }
                else
                {
                    uncheckCurrentSymbolPlusOption();
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.Off);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.Off;
                }
                DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
                updateSymbolPlus(false);
                updateSymbolPlusMenuItem();
            };


            var logoOnly = new ToolStripMenuItem("Logo Only");
            logoOnly.Tag = DataCell.SymbolPlusLayoutType.LogoOnly;
            logoOnly.Click += (c, e) =>
            {
                if (!logoOnly.Checked)
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.LogoOnly);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.LogoOnly;

                    uncheckCurrentSymbolPlusOption();
                    logoOnly.Checked = true;
                }
                else
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.Off);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.Off;
                    uncheckCurrentSymbolPlusOption();
                }
                DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
                updateSymbolPlus(false);
                updateSymbolPlusMenuItem();
            };
            
            var noLogo = new ToolStripMenuItem("No Logo");
            noLogo.Tag = DataCell.SymbolPlusLayoutType.NoLogo;
            noLogo.Click += (c, e) =>
            {
                if (!noLogo.Checked)
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NoLogo);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NoLogo;
                    uncheckCurrentSymbolPlusOption();
                    noLogo.Checked = true;
                }
                else
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.Off);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.Off;
                    uncheckCurrentSymbolPlusOption();
                }
                DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
                updateSymbolPlus(false);
                updateSymbolPlusMenuItem();

            };
            
            var symbolLogo = new ToolStripMenuItem("Symbol/Logo");
            symbolLogo.Tag = DataCell.SymbolPlusLayoutType.SymbolLogo;
            symbolLogo.Click += (c, e) =>
            {
                if (!symbolLogo.Checked)
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.SymbolLogo);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.SymbolLogo;
                    uncheckCurrentSymbolPlusOption();
                    symbolLogo.Checked = true;
                }
                else
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.Off);
                    _symbolPlusLayout = DataCell.SymbolPlusLayoutType.Off;
                    uncheckCurrentSymbolPlusOption();
                }
                DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
                updateSymbolPlus(false);
                updateSymbolPlusMenuItem();
            };
            
            symbolPlusToolStripMenuItem.DropDownItems.Add(normalLayout);
            symbolPlusToolStripMenuItem.DropDownItems.Add(logoOnly);
            symbolPlusToolStripMenuItem.DropDownItems.Add(noLogo);
            symbolPlusToolStripMenuItem.DropDownItems.Add(symbolLogo);
        }

        /// <summary>
        /// Returning to Live from the Signals Out submenu sets the mode to None before switching
        /// back, and does nothing if Live is already checked.
        /// </summary>
        private void historySOutMLiveToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!historySOutMLiveToolStripMenuItem1.Checked)
            {
                _selectedHistoryMode = HistoryMode.None;
                LiveAiData(historySOutMLiveToolStripMenuItem1);   
            }
        }

        private void historyAllLiveToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!historyAllLiveToolStripMenuItem1.Checked)
            {
                _selectedHistoryMode = HistoryMode.None;
                LiveAiData(historyAllLiveToolStripMenuItem1);   
            }
        }
        
        /// <summary>
        /// Like the other single-day items, this records the submenu's history mode before loading,
        /// and skips the load when the item is already checked.
        /// </summary>
        private void historySOutMTodayToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!historySOutMTodayToolStripMenuItem1.Checked)
            {
                _selectedHistoryMode = HistoryMode.SignalsOut;
                todayAiData(historySOutMTodayToolStripMenuItem1);
            }
        }

        private void historyAllTodayToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!historyAllTodayToolStripMenuItem1.Checked)
            {
                _selectedHistoryMode = HistoryMode.All;
                todayAiData(historyAllTodayToolStripMenuItem1);
            }
        }

        private void historySOutMYesterdayToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!historySOutMYesterdayToolStripMenuItem1.Checked)
            {
                _selectedHistoryMode = HistoryMode.SignalsOut;
                yesterdayAiData(historySOutMYesterdayToolStripMenuItem1);
            }
        }

        private void historyAllYesterdayToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!historyAllYesterdayToolStripMenuItem1.Checked)
            {
                _selectedHistoryMode = HistoryMode.All;
                yesterdayAiData(historyAllYesterdayToolStripMenuItem1);
            }
        }

        /// <summary>
        /// The previous mode is saved because timeFrameAiData may return false. In that case the
        /// earlier mode is put back, so a time frame that is not applied leaves the mode unchanged.
        /// </summary>
        private void historySOutMTimeFrameToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var currentMode = _selectedHistoryMode;
            _selectedHistoryMode = HistoryMode.SignalsOut;
            var result = timeFrameAiData(historySOutMTimeFrameToolStripMenuItem1);
            if (!result)
            {
                _selectedHistoryMode = currentMode;
            }
        }

        private void historyAllTimeFrameToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var currentMode = _selectedHistoryMode;
            _selectedHistoryMode = HistoryMode.All;
            var result = timeFrameAiData(historyAllTimeFrameToolStripMenuItem1);
            if (!result)
            {
                _selectedHistoryMode = currentMode;
            }
        }

        /// <summary>
        /// When the top item is checked, clicking the checked option switches the layout Off.
        /// Otherwise the option whose text is "Normal" is clicked, which turns that layout on. The
        /// text must match the caption built in addSymbolPlusOptions.
        /// </summary>
        private void symbolPlusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (symbolPlusToolStripMenuItem.Checked)
            {
                var currentOption = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>()
                    .ToList().FirstOrDefault(item => item.Checked);
                if (currentOption != null)
                {
                    currentOption.PerformClick();
                }
            }
            else
            {
                var currentOption = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>().ToList().FirstOrDefault(item => item.Text == "Normal");
                if (currentOption != null)
                {
                    currentOption.PerformClick();
                }
            }
        }
    }
}
