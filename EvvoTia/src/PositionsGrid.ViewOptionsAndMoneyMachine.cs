/*
 * Handles the positions grid's view options and the start and stop controls for its Money Machine
 * sessions. The account selection sets the account combo box's label and width and the order
 * entry's account. Each symbol-plus menu item carries its layout in Tag; clicking one changes the
 * grid layout and _symbolPlusLayout, updates the check marks, then RefreshColumns reapplies the
 * saved column state. The chart menu items set flags on _chromiumPositionsControl and reload its
 * page. _moneyMachineRunning and _moneyMachinePending hold the READY, pending and running states;
 * the status label, the start/stop button, the settings form and the launcher are kept in step
 * with them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.RealTimeStockRace;
using AddPositionV2 = EvvoTia.AddPositionV2;

namespace EvvoTia
{
    public partial class PositionsGrid : UserControl
    {
        /// <summary>
        /// Select accounts based on _selectedAccountNames
        /// </summary>
        private void UpdateSelectedAccount()
        {
            // Item 0 of the combo box serves as the summary label, and the box is resized to fit
            // it with 20 pixels of padding. An empty selection means every account, so the order
            // entry's account is cleared to null.
            if(_selectedAccountNames.Count == 0)
            {
                comboBoxAccounts.Items[0] = "All Accounts";
                comboBoxAccounts.Width = TextRenderer.MeasureText("All Accounts", comboBoxAccounts.Font).Width + 20;

                // Only one of the two order entry editors is updated, chosen by
                // _showNewOrderEntryControl; the other keeps its previous account.
                if (_showNewOrderEntryControl)
                {
                    OrderEntryControl.SelectedAccount = null;
                }
                else
                {
                    OrderEntry.SelectedAccount = null;
                }
            }
            else if(_selectedAccountNames.Count == 1)
            {
                comboBoxAccounts.Items[0] = _selectedAccountNames.First().ToString();
                comboBoxAccounts.Width = TextRenderer.MeasureText(_selectedAccountNames.First().ToString(), comboBoxAccounts.Font).Width + 20;
                // The Account object for the single name comes from the robot form. If no robot
                // form is found, the label changes but the order entry keeps whatever account it
                // had.
                Robot extension = RobotUtils.FindExistingRobotForm();
                if (extension != null)
                {
                    if(_showNewOrderEntryControl)
                    {
                        OrderEntryControl.SelectedAccount = extension.GetAccount(_selectedAccountNames.First().ToString());
                    }
                    else
                    {
                        OrderEntry.SelectedAccount = extension.GetAccount(_selectedAccountNames.First().ToString());
                    }
                }
            }
            else
            {
                // The label shows a count, for example three names give "3 Accounts". The new
                // control is told that several accounts are selected, while the old control just
                // has its account cleared.
                comboBoxAccounts.Items[0] = _selectedAccountNames.Count.ToString() + " Accounts";
                comboBoxAccounts.Width = TextRenderer.MeasureText(_selectedAccountNames.Count.ToString() + " Accounts", comboBoxAccounts.Font).Width + 20;
                if(_showNewOrderEntryControl)
                {
                    OrderEntryControl.MultipleAccountsSelected();
                }
                else
                {
                    OrderEntry.SelectedAccount = null;
                }
            }
        }

        private void hideProfitDecimalsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the menu item's current check state into _hideProfitDecimals. Nothing is
            // redrawn here, so the flag only affects code that reads it later.
            _hideProfitDecimals = hideProfitDecimalsToolStripMenuItem.Checked;
        }

        private void RefreshColumns(bool restoringLayout = false)
        {
            dataGridView1.SuspendLayout();
            // A width of -1 means no saved width was found. The width is applied at the end only
            // when it differs from -1.
            int symbolPlusColumnWidth = -1;
            // Finds the first grid column whose format is "symbolplus". Cast<Column> requires
            // every grid column to be a Column, otherwise the enumeration throws.
            Column symbolPlusColumn = dataGridView1.Columns.Cast<Column>().FirstOrDefault((gridColumn) => {return gridColumn.ColumnInfo.Format == "symbolplus";});
            // The saved width is read before _columnListState.LoadFrom runs, so it comes from the
            // state as it stood before the grid was loaded into it.
            if(symbolPlusColumn != null && restoringLayout)
            {
                symbolPlusColumnWidth = _columnListState.GetColumnStateWidth(symbolPlusColumn.ColumnInfo.InternalCode);
            }
            // Round trip: the state is loaded from the grid and marked newer, row heights are set
            // for the layout, the state is written back for POSITIONS_FORM_TYPE, and then the
            // symbol-plus layout is applied on top.
            _columnListState.LoadFrom(dataGridView1);
            _columnListState.isNewer = true;
            DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
            _columnListState.SaveTo(dataGridView1, POSITIONS_FORM_TYPE);
            DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, _symbolPlusLayout);
            if (symbolPlusColumn != null)
            {
                // A fresh column is built for the current layout only to read its MinimumWidth.
                // The grid's existing column keeps its identity and gets only the width values.
                Column basicSymbolPlusColumn = DataCell.GetColumn(symbolPlusColumn.ColumnInfo, _connectionMaster, this, null, false, null, null, _symbolPlusLayout);
                dataGridView1.Columns[symbolPlusColumn.Index].MinimumWidth = basicSymbolPlusColumn.MinimumWidth;
                // After a menu-driven layout change (restoringLayout false) the column snaps to
                // its new minimum width. When restoring, the saved width is used if one was found;
                // otherwise the width is left as it is.
                if(!restoringLayout)
                {
                    dataGridView1.Columns[symbolPlusColumn.Index].Width = basicSymbolPlusColumn.MinimumWidth;
                }
                else if(symbolPlusColumnWidth != -1)
                {
                    dataGridView1.Columns[symbolPlusColumn.Index].Width = symbolPlusColumnWidth;
                }
            }
            dataGridView1.ResumeLayout();
        }

        private void updateSymbolPlus()
        {
            // The parent item shows checked for every layout except NoSymbolPlus.
            symbolPlusToolStripMenuItem.Checked = _symbolPlusLayout != DataCell.SymbolPlusLayoutType.NoSymbolPlus;
        }

        private void uncheckCurrentSymbolPlusOption()
        {
            // Cast<ToolStripMenuItem> requires every drop-down item to be a ToolStripMenuItem.
            // Only the first checked item is cleared.
            ToolStripMenuItem checkedMenuItem = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>().ToList().Where((item) => item.Checked).FirstOrDefault();
            if(checkedMenuItem != null)
            {
                checkedMenuItem.Checked = false;
            }
        }

        private void setSymbolPlusOption(DataCell.SymbolPlusLayoutType symbolPlusOption)
        {
            // Each item's Tag is unboxed to the layout enum to match it. PerformClick runs that
            // item's Click handler, so the toggle applies: if the item is already checked, the
            // layout turns off instead.
            ToolStripMenuItem menuItemToClick = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>().ToList().Where((item) => (DataCell.SymbolPlusLayoutType)item.Tag == symbolPlusOption).FirstOrDefault();
            if (menuItemToClick != null)
            {
                menuItemToClick.PerformClick();
            }
        }

        private void AddSymbolPlusOptions()
        {
            // All four layout items follow the same pattern. Clicking an unchecked item selects
            // its layout; clicking the checked item switches symbol plus off.
            ToolStripMenuItem symbolPlusNormalMenuItem = new ToolStripMenuItem("Normal");
            symbolPlusNormalMenuItem.Tag = DataCell.SymbolPlusLayoutType.NormalLayout;
            symbolPlusNormalMenuItem.Click += (a, b)
                    =>
                {
                    // uncheckCurrentSymbolPlusOption runs while this item is still unchecked. It
                    // therefore clears only the previously checked sibling, and this item's check
                    // is flipped on afterwards.
                    if (!symbolPlusNormalMenuItem.Checked)
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NormalLayout);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NormalLayout;
                        uncheckCurrentSymbolPlusOption();
                    }
                    else
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NoSymbolPlus);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NoSymbolPlus;
                    }
                    // The item's own check is flipped after the layout change. RefreshColumns runs
                    // without restoringLayout, so the symbol-plus column is reset to its minimum
                    // width. The parent check then follows the new layout.
                    symbolPlusNormalMenuItem.Checked = !symbolPlusNormalMenuItem.Checked;
                    RefreshColumns();
                    updateSymbolPlus();
                };

            // Same toggle as the Normal item, for the LogoOnly layout.
            ToolStripMenuItem symbolPlusLogoOnlyMenuItem = new ToolStripMenuItem("Logo Only");
            symbolPlusLogoOnlyMenuItem.Tag = DataCell.SymbolPlusLayoutType.LogoOnly;
            symbolPlusLogoOnlyMenuItem.Click += (a, b)
                    =>
                {
                    if (!symbolPlusLogoOnlyMenuItem.Checked)
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.LogoOnly);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.LogoOnly;
                        uncheckCurrentSymbolPlusOption();
                    }
                    else
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NoSymbolPlus);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NoSymbolPlus;
                    }
                    symbolPlusLogoOnlyMenuItem.Checked = !symbolPlusLogoOnlyMenuItem.Checked;
                    RefreshColumns();
                    updateSymbolPlus();
                };

            // Same toggle as the Normal item, for the NoLogo layout.
            ToolStripMenuItem symbolPlusNoLogoMenuItem = new ToolStripMenuItem("No Logo");
            symbolPlusNoLogoMenuItem.Tag = DataCell.SymbolPlusLayoutType.NoLogo;
            symbolPlusNoLogoMenuItem.Click += (a, b)
                    =>
                {
                    if (!symbolPlusNoLogoMenuItem.Checked)
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NoLogo);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NoLogo;
                        uncheckCurrentSymbolPlusOption();
                    }
                    else
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NoSymbolPlus);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NoSymbolPlus;
                    }
                    symbolPlusNoLogoMenuItem.Checked = !symbolPlusNoLogoMenuItem.Checked;
                    RefreshColumns();
                    updateSymbolPlus();
                };
            // Same toggle as the Normal item, for the SymbolLogo layout.
            ToolStripMenuItem symbolPlusSymbolLogoMenuItem = new ToolStripMenuItem("Symbol/Logo");
            symbolPlusSymbolLogoMenuItem.Tag = DataCell.SymbolPlusLayoutType.SymbolLogo;
            symbolPlusSymbolLogoMenuItem.Click += (a, b)
                    =>
                {
                    if (!symbolPlusSymbolLogoMenuItem.Checked)
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.SymbolLogo);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.SymbolLogo;
                        uncheckCurrentSymbolPlusOption();
                    }
                    else
                    {
                        DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, DataCell.SymbolPlusLayoutType.NoSymbolPlus);
                        _symbolPlusLayout = DataCell.SymbolPlusLayoutType.NoSymbolPlus;
                    }
                    symbolPlusSymbolLogoMenuItem.Checked = !symbolPlusSymbolLogoMenuItem.Checked;
                    RefreshColumns();
                    updateSymbolPlus();
                };
            // The order of these calls is the order the items appear in the drop-down.
            symbolPlusToolStripMenuItem.DropDownItems.Add(symbolPlusNormalMenuItem);
            symbolPlusToolStripMenuItem.DropDownItems.Add(symbolPlusLogoOnlyMenuItem);
            symbolPlusToolStripMenuItem.DropDownItems.Add(symbolPlusNoLogoMenuItem);
            symbolPlusToolStripMenuItem.DropDownItems.Add(symbolPlusSymbolLogoMenuItem);
        }

        private void addPositiontoolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Paper accounts are those whose broker internal code is "PAP". Accounts with no
            // broker are skipped rather than causing a null dereference.
            List<Account> paperAccounts = _accounts.Where((a) => a.Broker != null && a.Broker.InternalCode() == "PAP").ToList();
            // Selected names are matched against PrivacyName. With no selection, null is passed to
            // the dialog rather than an empty list.
            List<Account> selectedPaperAccounts = _selectedAccountNames.Count > 0 ? paperAccounts.Where((a) => _selectedAccountNames.Contains(a.PrivacyName)).ToList() : null;
            AddPositionV2.AddPositionResult addPositionResult = AddPositionV2.AddPositionDialog.Show(paperAccounts, selectedPaperAccounts, null);
            // A null result means the dialog produced no position. The event fires only when it
            // has subscribers.
            if(addPositionResult != null)
            {
                PositionSubmited?.Invoke(addPositionResult.Account, addPositionResult.Symbol, addPositionResult.EntryPrice, addPositionResult.EntryDate, addPositionResult.IsLong, addPositionResult.Shares);
            }
        }

        public void ShowContextMenu()
        {
            // The menu opens at the current mouse position. The body is passed to
            // MiscHelper.InvokeIfRequired together with this control.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                contextMenuStrip1.Show(Cursor.Position);
            });
        }

        public void HideContextMenu()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                contextMenuStrip1.Hide();
            });
        }

        public void EnableShowChromeDevToolsMenuItem()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                // The item is made visible only in development mode. Otherwise the call leaves the
                // menu unchanged.
                if (GuiEnvironment.DevelopmentMode)
                {
                    showChromeDevToolsToolStripMenuItem.Visible = true;
                }
            });
        }

        public void EnableShowAddTemporaryStopLossStripMenuItem()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                if (GuiEnvironment.DevelopmentMode)
                {
                    showAddTemporaryStopLossStripMenuItem.Visible = true;
                }
            });
        }

        private void useBrowserInterfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Toggles between the grid and the browser view, applies the change at once, then
            // closes the context menu.
            _useBrowserInterface = !_useBrowserInterface;
            ShowHideBrowserControl();
            contextMenuStrip1.Hide();
        }

        private void showChromeDevToolsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _chromiumPositionsControl.ShowDevTools();
        }

        private void showAddTemporaryStopLossItem_Click(object sender, EventArgs e)
        {
            // _remainPaused stays true while the dialogs are open. On every normal return through
            // this method it is reset and UnPauseSurfing is called.
            _remainPaused = true;
            // Acts only when exactly one row is selected; with none or several, the method just
            // unpauses.
            if (dataGridView1.SelectedRows.Count == 1)
            {
                Position position = GetPosition(dataGridView1.SelectedRows[0]);
                if(position != null)
                {
                    if(position.Shares == 0)
                    {
                        MessageBox.Show(position.Symbol + " has no shares.");
                    }
                    else
                    {
                        // The row index is captured before the modal dialog opens and is passed to
                        // DoExternalLinking with the chosen price.
                        int rowIndex = dataGridView1.SelectedRows[0].Index;
                        SelectPriceForm selectPriceForm = new SelectPriceForm(position.Instrument, position.AverageCost);
                        if(selectPriceForm.ShowDialog() == DialogResult.OK)
                        {
                            // Price is nullable, so it is checked before being cast to decimal. A
                            // cancelled dialog or a null price sends nothing.
                            if (selectPriceForm.Price != null)
                            {
                                DoExternalLinking(rowIndex, new TemporaryStopLossModel() { Price = (decimal)selectPriceForm.Price, AccountName = position.Account.Name });
                            }
                        }
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }

        private void ShowHideBrowserControl()
        {
            // Only one of the two views is visible at a time. The z-order is changed along with
            // the visibility.
            if(_useBrowserInterface)
            {
                dataGridView1.Visible = false;
                _chromiumPositionsControl.Visible = true;
                _chromiumPositionsControl.BringToFront();
            }
            else
            {
                dataGridView1.Visible = true;
                _chromiumPositionsControl.Visible = false;
                _chromiumPositionsControl.SendToBack();
            }
        }

        private void AddPositionToChart(RowData rowData, Position position)
        {
            // A position is added if it holds shares, or if it was created after
            // _positionsLastUpdated. This lets a new position with zero shares still appear.
            if (position.Shares != 0  || position.Created > _positionsLastUpdated)
            {
                _chromiumPositionsControl.AddPosition(rowData.GetSymbol(), rowData.GetCompanyName(),
                    position.Account.DisplayName, position.AverageCost, position.Last, position.Shares,
                    position.Exposure, position.TotalProfit, position.TodayProfit);
            }
        }

        private void UpdatePositionOnChart(RowData rowData, Position position)
        {
            // Updates are skipped for flat positions; the chart keeps their last values.
            if (position.Shares != 0)
            {
                _chromiumPositionsControl.UpdatePosition(rowData.GetSymbol(), position.Account.DisplayName,
                    position.AverageCost, position.Last, position.Shares, position.Exposure,
                    position.TotalProfit, position.TodayProfit);
            }
        }

        private void DeletePositionFromChart(RowData rowData, Position position)
        {
            // Deletion is unconditional. It uses the same symbol and account display name key as
            // the add and update calls.
            _chromiumPositionsControl.DeletePosition(rowData.GetSymbol(), position.Account.DisplayName);
        }

        private void totalProfitLossToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The two P&L items act like radio buttons. Clicking the checked one does nothing, so
            // exactly one stays checked and the chart reloads only on a real change.
            if (!totalProfitLossToolStripMenuItem.Checked)
            {
                totalProfitLossToolStripMenuItem.Checked = true;
                todayProfitLossToolStripMenuItem.Checked = false;
                SetBarChartProfitLoss();
            }
        }

        private void todayProfitLossToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!todayProfitLossToolStripMenuItem.Checked)
            {
                todayProfitLossToolStripMenuItem.Checked = true;
                totalProfitLossToolStripMenuItem.Checked = false;
                SetBarChartProfitLoss();
            }
        }
        private void SetBarChartProfitLoss()
        {
            // Each chart setting is pushed to the browser control and the positions page is
            // reloaded, so the chart picks up the new flag.
            _chromiumPositionsControl.ShowTodayPL = todayProfitLossToolStripMenuItem.Checked;
            _chromiumPositionsControl.LoadPositionsURL();
        }

        private void horizontalBarsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same radio-style pairing as the P&L items, for bar orientation.
            if (!horizontalBarsToolStripMenuItem.Checked)
            {
                horizontalBarsToolStripMenuItem.Checked = true;
                verticalBarsToolStripMenuItem.Checked = false;
                SetBarChartOrientation();
            }
        }

        private void verticalBarsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!verticalBarsToolStripMenuItem.Checked)
            {
                verticalBarsToolStripMenuItem.Checked = true;
                horizontalBarsToolStripMenuItem.Checked = false;
                SetBarChartOrientation();
            }
        }

        private void SetBarChartOrientation()
        {
            _chromiumPositionsControl.VerticalChart = verticalBarsToolStripMenuItem.Checked;
            _chromiumPositionsControl.LoadPositionsURL();
        }

        private void lightModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Light mode has no partner item; its current check state is sent to the chart as it
            // is.
            SetBarChartLightMode();
        }

        private void SetBarChartLightMode()
        {
            _chromiumPositionsControl.LightMode = lightModeToolStripMenuItem.Checked;
            _chromiumPositionsControl.LoadPositionsURL();
        }
        private void symbolPlusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When the parent shows checked, clicking the checked child runs that child's
            // toggle-off branch and sets NoSymbolPlus. Otherwise the Normal child is clicked,
            // which selects NormalLayout when it is unchecked.
            if (symbolPlusToolStripMenuItem.Checked)
            {
                ToolStripMenuItem checkedMenuItem = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>().ToList().Where((item) => item.Checked).FirstOrDefault();
                if (checkedMenuItem != null)
                {
                    checkedMenuItem.PerformClick();
                }
            }
            else
            {
                ToolStripMenuItem normalLayoutMenuItem = symbolPlusToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>().ToList().Where((item) => (DataCell.SymbolPlusLayoutType)item.Tag == DataCell.SymbolPlusLayoutType.NormalLayout).FirstOrDefault();
                if (normalLayoutMenuItem != null)
                {
                    normalLayoutMenuItem.PerformClick();
                }
            }
        }
        public void ShowMoneyMachineSettings()
        {
            // Settings require at least one connected account. A profile id of 0 means no profile
            // exists yet, so fresh settings are created first.
            if (Accounts.Count > 0)
            {
                if (_moneyMachineProfileId == 0)
                {
                    CreateNewMoneyMachineSettings();
                }
                // A new form is built on every call and kept in _moneyMachineSettingsForm, so the
                // launcher and the start/stop paths can refresh it while it is open. ShowDialog
                // blocks until it closes.
                _moneyMachineSettingsForm = new MoneyMachineSettingsForm(_connectionMaster, this, _moneyMachineSettings);
                _moneyMachineSettingsForm.ProfileId = _moneyMachineProfileId;
                _moneyMachineSettingsForm.ShowDialog();
            }
            else
            {
                MessageBox.Show("You must be connected to paper trading or another broker to access Money Machine Settings.", "Fabrikam");
            }
        }

        public void UpdateMoneyMachineSettingsFormFromLauncher()
        {
            // Skips the refresh when the form was never opened or has already been closed and
            // disposed.
            if(_moneyMachineSettingsForm != null && !_moneyMachineSettingsForm.IsDisposed)
            {
                _moneyMachineSettingsForm.UpdateSettingsFromLauncher();
            }
        }

        private void buttonMoneyMachineSettings_Click(object sender, EventArgs e)
        {
            ShowMoneyMachineSettings();
        }

        public bool MoneyMachineRunning
        {
            get
            {
                return _moneyMachineRunning;
            }
        }

        /// <summary>
        /// Implements three states. From pending, a call cancels the scheduled start. From ready,
        /// it tries to start a session. From running, it stops the sessions, passing forcedStop to
        /// the engine. The work is passed to MiscHelper.InvokeIfRequired.
        /// </summary>
        public bool StartStopMoneyMachine(bool forcedStop=false, IMoneyMachineRace realTimeStockRaceForm=null)
        {
            bool started = false;
            MiscHelper.InvokeIfRequired(this, () =>
            {
                if (!_moneyMachineRunning)
                {
                    // Pending means a start time was scheduled. The auto-trading timer is stopped
                    // and the UI returns to READY without a session ever having run.
                    if (_moneyMachinePending)
                    {
                        _moneyMachineEngine.StopMoneyMachineSessionsAutoTradingTimer(_moneyMachineHost);
                        labelMoneyMachineStatus.Text = "READY";
                        labelMoneyMachineStatus.ForeColor = Color.Red;
                        buttonStartStopMoneyMachine.BackgroundImage = global::EvvoTia.Properties.Resources.start_green;
                        labelMoneyMachineStrategy.Text = "";
                        _moneyMachinePending = false;
                    }
                    else
                    {
                        bool sessionFound = false;
                        bool usingPriceAlerts = false;
                        // The robot form is asked whether a session already runs for this account
                        // and broker. It reports through usingPriceAlerts whether that session
                        // uses price alerts, and this picks the message shown below.
                        Robot robot = RobotUtils.FindExistingRobotForm();
                        if (robot != null)
                        {
                            sessionFound = robot.FindRunningMoneyMachineSession(_moneyMachineSettings.UserAccountId, _moneyMachineSettings.BrokerInternalCode, _moneyMachineSettings.UsePriceAlertsForEntry, ref usingPriceAlerts);
                        }
                        if (!sessionFound)
                        {
                            // The engine reports its outcome as a string code. A code not handled
                            // below changes nothing except the launcher refresh at the end.
                            string retVal = _moneyMachineEngine.StartMoneyMachineSession(_moneyMachineSettings, _moneyMachineHost, realTimeStockRaceForm, null, null);
                            if (retVal == "started")
                            {
                                started = true;
                                MoneyMachineStarted();
                            }
                            else if (retVal == "pendingstart")
                            {
                                // For a pending start the button shows stop, so the next click
                                // takes the pending branch and cancels the start.
                                UpdateMoneyMachinePendingStatus();
                                buttonStartStopMoneyMachine.BackgroundImage = global::EvvoTia.Properties.Resources.stop_red;
                                ShowMoneyMachineStrategy();
                                _moneyMachinePending = true;
                            }
                            else if (retVal == "notstarted")
                            {
                                MessageBox.Show("Wait for all positions to load before running the Money Machine.", "Fabrikam");
                            }
                            else if (retVal == "savesettings")
                            {
                                MessageBox.Show("Before running the Money Machine, Confirm and Save the Settings.", "Fabrikam");
                                // The settings dialog opens right after the message, so the user
                                // can confirm and save before trying again.
                                ShowMoneyMachineSettings();
                            }
                            else if (retVal == "accountnotfound")
                            {
                                MessageBox.Show("Selected Money Machine account not found or not connected.", "Fabrikam");
                            }
                            else if (retVal == "noconfig")
                            {
                                MessageBox.Show("No Money Machine Configuration found. Open Settings and add a Configuration via the Strategy menu.", "Fabrikam");
                            }
                        }
                        else
                        {
                            // When only one session is allowed overall, the message is generic.
                            // Otherwise it says whether the other session uses price alerts or
                            // runs for this account.
                            MessageBox.Show("There is another Money Machine Session" + (GlobalDataSettings.MoneyMachineOneSessionOnly ? " running." : (usingPriceAlerts ? " running using Price Alerts for Entries." : " running for this account.")), "Fabrikam");
                        }
                    }
                }
                else
                {
                    // Stopping resets the label, button and strategy text, hides the debug menu
                    // items, clears both state flags and refreshes an open settings form so its
                    // strategy fields reflect the stopped state.
                    _moneyMachineEngine.StopMoneyMachineSessions(_moneyMachineHost, forcedStop);
                    labelMoneyMachineStatus.Text = "READY";
                    labelMoneyMachineStatus.ForeColor = Color.Red;
                    buttonStartStopMoneyMachine.BackgroundImage = global::EvvoTia.Properties.Resources.start_green;
                    labelMoneyMachineStrategy.Text = "";
                    showMoneyMachineExitStrategyToolStripMenuItem.Visible = false;
                    showMoneyMachineSymbolPositionDebugOnClickToolStripMenuItem.Visible = false;
                    _moneyMachineRunning = false;
                    _moneyMachinePending = false;
                    HideMoneyMachineSymbolPositionDebug();
                    if(_moneyMachineSettingsForm != null && !_moneyMachineSettingsForm.IsDisposed)
                    {
                        _moneyMachineSettingsForm.EnableDisableStrategyFields();
                        _moneyMachineSettingsForm.UpdateFromAttachedRace();
                    }
                }
                // The launcher form is refreshed after every branch, including the ones that only
                // show a message.
                UpdateMoneyMachineLauncherForm();
            });
            // True when a session started or a start is now scheduled. Callers get false after a
            // stop, a cancelled pending start or any failure.
            return started || _moneyMachinePending;
        }

        public void UpdateMoneyMachinePendingStatus()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                // StartTime is nullable and .Value requires it to be set. "hh:mm tt" gives
                // twelve-hour time, so a 9:30 morning start reads "STARTING AT 09:30 AM".
                labelMoneyMachineStatus.Text = "STARTING AT " + _moneyMachineSettings.StartTime.Value.ToString("hh:mm tt");
                labelMoneyMachineStatus.ForeColor = Color.Blue;
            });
        }

        public void MoneyMachineStarted()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                labelMoneyMachineStatus.Text = "RUNNING";
                labelMoneyMachineStatus.ForeColor = Color.Green;
                buttonStartStopMoneyMachine.BackgroundImage = global::EvvoTia.Properties.Resources.stop_red;
                ShowMoneyMachineStrategy();

                if (GuiEnvironment.DevelopmentMode)
                {
                    showMoneyMachineSymbolPositionDebugOnClickToolStripMenuItem.Visible = true;
                }

                // With _moneyMachineRunning set, the next StartStopMoneyMachine call takes the
                // stop branch. _exitCountdownStarted is cleared for the new session.
                _moneyMachineRunning = true;
                _moneyMachinePending = false;
                _exitCountdownStarted = false;
                if (_moneyMachineSettingsForm != null && !_moneyMachineSettingsForm.IsDisposed)
                {
                    _moneyMachineSettingsForm.EnableDisableStrategyFields();
                    _moneyMachineSettingsForm.UpdateFromAttachedRace();
                }
                // The grid is narrowed to the session's own account, identified by user account id
                // and broker code.
                SelectSingleAccount(_moneyMachineSettings.UserAccountId, _moneyMachineSettings.BrokerInternalCode);
            });
        }

        private void GetMoneyMachineProfiles()
        {
            // Profiles arrive asynchronously; the callback stores the response in
            // GlobalDataSettings whenever it comes back.
            _moneyMachineManager.GetAllProfiles((profilesResponse) =>
            {
                LoadMoneyMachineProfiles(profilesResponse);
            });
        }

        private void LoadMoneyMachineProfiles(string profilesMessage)
        {
            GlobalDataSettings.LoadMoneyMachineProfiles(profilesMessage);
        }

        public bool GetRaceDefaultMoneyMachineProfile()
        {
            // Every stored profile is deserialized from its Settings JSON. The loop does not
            // break, so if several profiles are race defaults that use the race for entry, the
            // last one wins.
            bool raceDefaultLoaded = false;
            if (GlobalDataSettings.MoneyMachineProfilesRoot != null && GlobalDataSettings.MoneyMachineProfilesRoot.Profiles != null)
            {
                foreach (MoneyMachineProfile profileItem in GlobalDataSettings.MoneyMachineProfilesRoot.Profiles)
                {
                    MoneyMachineSettingsClass moneyMachineSettings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profileItem.Settings.ToString());
                    if (moneyMachineSettings.UseRaceForEntry && moneyMachineSettings.RaceDefault)
                    {
                        _moneyMachineProfileId = profileItem.Id;
                        _moneyMachineSettings = moneyMachineSettings;
                        raceDefaultLoaded = true;
                    }
                }
            }
            return raceDefaultLoaded;
        }

        public void CreateNewRaceDefaultMoneyMachineSettingsAndProfile()
        {
            // Order matters: the settings are built from the race default rule, the paper account
            // is filled in, and a unique name is generated before the profile is sent to the
            // server. The response goes to ProfileSaved.
            CreateMoneyMachineSettingsFromRaceDefaultRule();
            SetupPaperAccountInMoneyMachineSettings();
            string newProfileName = GenerateNewProfileName("Race Default");
            // The description is the new profile name, a hyphen and the rule name; the whole
            // settings object is sent as JSON.
            _moneyMachineManager.AddProfile(
                _moneyMachineSettings.BrokerInternalCode,
                _moneyMachineSettings.UserAccountId.ToString(),
                newProfileName,
                newProfileName + "-" + _moneyMachineSettings.RuleName,
                false,
                JsonConvert.SerializeObject(_moneyMachineSettings),
                (profileResponse) =>
                {
                    ProfileSaved(profileResponse);
                });
        }

    }
}
