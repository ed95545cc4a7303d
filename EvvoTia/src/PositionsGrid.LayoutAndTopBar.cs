/*
 * Persists and restores the positions grid's column layout, sorting, panel visibility, filter
 * selections, chart options and money-machine settings as XML, and rebuilds the account and
 * strategy filter lists in the top bar. Restore reads each property into a field and mirrors it
 * onto the matching menu checkmark. Saved account and strategy filters are held in pending lists
 * until DataBindAccounts and DataBindStrategies merge them with whatever is already checked when
 * those lists are rebound. Save writes the same keys back, turning displayed account names into
 * private names and strategy names into ids. The context-menu, hover and selection handlers read
 * the selected row's Position through GetPosition to decide which menu items and trade buttons to
 * show or enable.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using WeifenLuo.WinFormsUI.Docking;
using DataGridViewIconColumn = System.Windows.Forms.DataGridViewImageColumn;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using static System.Windows.Forms.DataFormats;

namespace EvvoTia
{
	public partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
	{
		/// <summary>
		/// Each property falls back to its given default when absent. Order matters: the column
		/// state is applied before RefreshColumns, and the sort column is looked up in _columns
		/// only after that refresh. Any exception is caught and not rethrown, so the steps after
		/// the failing one are skipped and the grid keeps whatever was restored up to that point.
		/// </summary>
		public void Restore(XmlNode description)
		{
			try
			{
				// A missing property uses "Off". A stored text that is not a valid enum name makes
				// TryParse set the field to the enum's default value.
				Enum.TryParse(XmlHelper.Property(description, "SYMBOL_PLUS_LAYOUT", "Off"), out _symbolPlusLayout);
				setSymbolPlusOption(_symbolPlusLayout);

				if (XmlHelper.Node(description, "COLUMNS") != null)
				{
					// The loaded column state is flagged as newer and then pushed onto the grid,
					// with the row height set for the current layout before that.
					_columnListState.LoadFrom(XmlHelper.Node(description, "COLUMNS"));
					_columnListState.isNewer = true;
                    DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);

                    _columnListState.SaveTo(dataGridView1, POSITIONS_FORM_TYPE);
				}
				RefreshColumns(true);

		        //Remove any 'special' column from normal users
		        if (GuiEnvironment.DevelopmentMode == false)
		        {
		            // ToList takes a snapshot of the columns. Outside development mode the
		            // AdvancedExitEnabled column is hidden even when the saved layout shows it.
		            foreach (Column column in dataGridView1.Columns.OfType<Column>().ToList())
		            {
			            if (column.ColumnInfo.WireName.Equals("AdvancedExitEnabled"))
			            {
				            column.Visible = false;
			            }
		            }
		        }

				Pinned = XmlHelper.Property(description, "PINNED", false);
				_sorting = XmlHelper.Property(description, "SORTING", false);
                _hideProfitDecimals = XmlHelper.Property(description, "HIDE_PROFIT_DECIMALS", false);
                hideProfitDecimalsToolStripMenuItem.Checked = _hideProfitDecimals;
				_hideZeroPositions = XmlHelper.Property(description, "HIDE_ZERO_POSITIONS", false);
				chkHideZeroPositions.Checked = _hideZeroPositions;

				if (_sorting)
				{
					// SORTTYPE defaults to DESCENDING when missing.
					_sortType =
					XmlHelper.PropertyEnum(description, "SORTTYPE", SortType.DESCENDING);
					string columnName = XmlHelper.Property(description, "SORTINGBY", "");
					if (columnName != "")
					{
						// If several columns share the internal code, the last match wins. If none
						// match, _sortByColumn keeps whatever value it had before.
						foreach (ColumnInfo column in _columns.ToList())
						{
							if (column.InternalCode == columnName)
							{
								_sortByColumn = column;
							}
						}

						if (columnName != "")
						{
							RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
							RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
						}
						else
						{
							_sorting = false;
						}
					}
					else
					{
						_sorting = false;
					}
				}

				// All four panels default to visible when their keys are absent.
				_profitGraphVisible = XmlHelper.Property(description, "SHOW_PANDL_PANEL", true);
				_filtersVisible = XmlHelper.Property(description, "SHOW_FILTERS_PANEL", true);
				_orderButtonsVisible = XmlHelper.Property(description, "SHOW_BUTTONS_PANEL", true);
				_orderEntryVisible = XmlHelper.Property(description, "SHOW_ORDER_ENTRY", true);

				// Only one of the two order entry controls is driven, chosen by
				// _showNewOrderEntryControl.
				if (_showNewOrderEntryControl)
				{
					OrderEntryControl.Visible = _orderEntryVisible;
				}
				else
				{
					OrderEntry.Visible = _orderEntryVisible;
				}
				
				showFiltersToolStripMenuItem1.Checked = _filtersVisible;
				showOrderButtonsToolStripMenuItem1.Checked = _orderButtonsVisible;
				showPLGraphsToolStripMenuItem.Checked = _profitGraphVisible;
				showOrderEntryToolStripMenuItem1.Checked = _orderEntryVisible;

                // These are account private names. They are only stored here; DataBindAccounts
                // later matches them against loaded accounts and checks the boxes.
                if (XmlHelper.Node(description, "ACCOUNT_FILTERS") != null && XmlHelper.Node(description, "ACCOUNT_FILTERS").HasChildNodes)
				{
                    foreach (XmlNode node in XmlHelper.Node(description, "ACCOUNT_FILTERS").ChildNodes)
					{
                        var accountName = XmlHelper.Property(node, "ACCOUNT", "");
                        _savedSelectedAccountsFilters.Add(accountName);
					}
				}
				
                if (XmlHelper.Node(description, "TYPE_FILTERS") != null && XmlHelper.Node(description, "TYPE_FILTERS").HasChildNodes)
				{
                    foreach (XmlNode node in XmlHelper.Node(description, "TYPE_FILTERS").ChildNodes)
					{
                        // Type filters take effect at once. Each distinct type is added once and
                        // checked in the list box if it is listed there, and a missing TYPE falls
                        // back to Open.
                        var positionTypeFilter = XmlHelper.PropertyEnum(node, "TYPE", PositionTypeFilter.Open);
                        if (!_selectedPositionTypes.Contains(positionTypeFilter))
                        {
                            _selectedPositionTypes.Add(positionTypeFilter);
							var positionTypeFilterIndex = _positionTypeCheckedListBox.Items.IndexOf(positionTypeFilter);
							if (positionTypeFilterIndex != -1)
							{
								_positionTypeCheckedListBox.SetItemChecked(positionTypeFilterIndex, true);
							}
						}
					}

					UpdateTypeFilterText();
				}
				
                // Strategy ids are only stored here; DataBindStrategies resolves them to names
                // once strategies are loaded.
                if (XmlHelper.Node(description, "STRATEGY_FILTERS") != null && XmlHelper.Node(description, "STRATEGY_FILTERS").HasChildNodes)
				{
                    foreach (XmlNode node in XmlHelper.Node(description, "STRATEGY_FILTERS").ChildNodes)
					{
                        var strategyId = XmlHelper.Property(node, "STRATEGY_ID", "");
                        _savedSelectedStrategiesIdFilter.Add(strategyId);
					}
				}
				
				_useBrowserInterface = XmlHelper.Property(description, "SHOW_BAR_CHART", false);
				_chromiumPositionsControl.ShowTodayPL = XmlHelper.Property(description, "TODAY_PL", false);
				_chromiumPositionsControl.VerticalChart = XmlHelper.Property(description, "VERTICAL_CHART", false);
				_chromiumPositionsControl.LightMode = XmlHelper.Property(description, "CHART_LIGHT_MODE", false);

                // The settings are stored as JSON. Saved times are moved to today and keep their
                // time of day, e.g. a StartTime saved as yesterday 09:35 becomes today 09:35.
                if (XmlHelper.Property(description, "MONEY_MACHINE_SETTINGS", "") != "")
				{
                    _moneyMachineSettings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(XmlHelper.Property(description, "MONEY_MACHINE_SETTINGS", ""));

                    //update the time on any start and end saved time
                    if (_moneyMachineSettings.StartTime.HasValue && _moneyMachineSettings.StartTime.Value.Date != GuiEnvironment.GetNowInLocalTimeZone().Date)
                    {
                        _moneyMachineSettings.StartTime = GuiEnvironment.GetNowInLocalTimeZone().Date.Add(_moneyMachineSettings.StartTime.Value.TimeOfDay);
                    }

                    if (_moneyMachineSettings.EntryCutoffTime.HasValue && _moneyMachineSettings.EntryCutoffTime.Value.Date != GuiEnvironment.GetNowInLocalTimeZone().Date)
                    {
                        _moneyMachineSettings.EntryCutoffTime = GuiEnvironment.GetNowInLocalTimeZone().Date.Add(_moneyMachineSettings.EntryCutoffTime.Value.TimeOfDay);
                    }
				}

                if (XmlHelper.Property(description, "MONEY_MACHINE_PROFILE_ID", "") != "")
                {
                    // A non-numeric id makes TryParse set _moneyMachineProfileId to 0.
                    Int32.TryParse(XmlHelper.Property(description, "MONEY_MACHINE_PROFILE_ID", ""), out _moneyMachineProfileId);
                }

                // Today/total and vertical/horizontal are opposite menu pairs, so each pair is set
                // from one flag.
                useBrowserInterfaceToolStripMenuItem.Checked = _useBrowserInterface;
				todayProfitLossToolStripMenuItem.Checked = _chromiumPositionsControl.ShowTodayPL;
				totalProfitLossToolStripMenuItem.Checked = !_chromiumPositionsControl.ShowTodayPL;
				verticalBarsToolStripMenuItem.Checked = _chromiumPositionsControl.VerticalChart;
				horizontalBarsToolStripMenuItem.Checked = !_chromiumPositionsControl.VerticalChart;
				lightModeToolStripMenuItem.Checked = _chromiumPositionsControl.LightMode;
				
				// The browser view is switched on only when the saved flag is set; otherwise the
				// grid view stays.
				if (_useBrowserInterface)
				{
					ShowHideBrowserControl();
				}

                UpdateParentTitle();
			}
			catch (Exception e)
			{
				e.ToString();
			}
		}

		/// <summary>
		/// Captures the grid's current column state before writing it, so the saved layout reflects
		/// user changes. SORTINGBY is written only when a sort column exists, while SORTTYPE is
		/// always written.
		/// </summary>
		public void Save(XmlNode parent)
		{
			_columnListState.LoadFrom(dataGridView1);
			_columnListState.SaveTo(XmlHelper.NewNode(parent, "COLUMNS"));
			XmlHelper.SetProperty(parent, "SORTING", _sorting.ToString());
			XmlHelper.SetProperty(parent, "PINNED", Pinned);
            XmlHelper.SetProperty(parent, "HIDE_PROFIT_DECIMALS", _hideProfitDecimals);
			XmlHelper.SetProperty(parent, "HIDE_ZERO_POSITIONS", _hideZeroPositions);

			if (null != _sortByColumn)
			{
				XmlHelper.SetProperty(parent, "SORTINGBY", _sortByColumn.InternalCode);
			}

			XmlHelper.SetProperty(parent, "SORTTYPE", _sortType.ToString());
			XmlHelper.SetProperty(parent, "SHOW_PANDL_PANEL", _profitGraphVisible);
			XmlHelper.SetProperty(parent, "SHOW_FILTERS_PANEL", _filtersVisible);
			XmlHelper.SetProperty(parent, "SHOW_BUTTONS_PANEL", _orderButtonsVisible);
			XmlHelper.SetProperty(parent, "SHOW_ORDER_ENTRY", _orderEntryVisible);

			var accountFilterNode = XmlHelper.NewNode(parent, "ACCOUNT_FILTERS");
			// Selected names are the privacy names shown in the list. They are saved as private
			// names, and names that match no account are dropped.
			foreach (var accountName in _selectedAccountNames)
			{
				var accountPrivateName = _accounts.FirstOrDefault(account => account.PrivacyName == accountName)?.PrivateName ?? "";
				if (accountPrivateName != "")
				{
					XmlHelper.SetProperty(XmlHelper.NewNode(accountFilterNode, "ACCOUNT_FILTER"), "ACCOUNT", accountPrivateName);
				}
			}
			
			var typeFilterNode = XmlHelper.NewNode(parent, "TYPE_FILTERS");
			foreach (var typeFilter in _selectedPositionTypes.ToList())
			{
				XmlHelper.SetProperty(XmlHelper.NewNode(typeFilterNode, "TYPE_FILTER"), "TYPE", typeFilter.ToString());
			}
			
			var strategyFilterNode = XmlHelper.NewNode(parent, "STRATEGY_FILTERS");
			// Strategy names are saved as ids through GetStrategyByName, and names that resolve to
			// no strategy are skipped.
			foreach (var strategyName in _selectedStrategyNames.ToList())
			{
				var strategy = GetStrategyByName(strategyName);
				if (strategy != null)
				{
					XmlHelper.SetProperty(XmlHelper.NewNode(strategyFilterNode, "STRATEGY_FILTER"), "STRATEGY_ID", strategy.Id);
				}
			}
			
			XmlHelper.SetProperty(parent, "SYMBOL_PLUS_LAYOUT", _symbolPlusLayout.ToString());
			XmlHelper.SetProperty(parent, "SHOW_BAR_CHART", _useBrowserInterface);
			XmlHelper.SetProperty(parent, "TODAY_PL", _chromiumPositionsControl.ShowTodayPL);
			XmlHelper.SetProperty(parent, "VERTICAL_CHART", _chromiumPositionsControl.VerticalChart);
			XmlHelper.SetProperty(parent, "CHART_LIGHT_MODE", _chromiumPositionsControl.LightMode);
			// Stored as a JSON string, which Restore deserializes and moves to today's date.
			XmlHelper.SetProperty(parent, "MONEY_MACHINE_SETTINGS", JsonConvert.SerializeObject(_moneyMachineSettings));
			XmlHelper.SetProperty(parent, "MONEY_MACHINE_PROFILE_ID", _moneyMachineProfileId);
		}

		/// <summary>
		/// Matches by substring rather than equality. It returns the first strategy in _strategies
		/// whose non-blank name is contained in strategyName, e.g. a strategy "Breakout" matches
		/// "Breakout 2" if it is listed first. It returns null when nothing matches.
		/// </summary>
		private TradingStrategy GetStrategyByName(string strategyName)
		{
			TradingStrategy strategy = null;
			foreach (var tradingStrategy in _strategies.ToList())
			{
				if (tradingStrategy != null && string.IsNullOrWhiteSpace(tradingStrategy.Name) == false)
				{
					if (strategyName.Contains(tradingStrategy.Name))
					{
						strategy = tradingStrategy;
						return strategy;
					}
				}
			}
			return strategy;
		}

		/// <summary>
		/// True when any account has a broker with internal code "PAP" that reports connected;
		/// accounts without a broker are skipped.
		/// </summary>
		private bool IsAnySimulatedAccountConnected
		{
			get
			{
				return _accounts.Where(a => a.Broker != null && a.Broker.InternalCode() == "PAP" && a.Broker.IsConnected()).FirstOrDefault() != null;
			}
		}
		#region Menus for context and headers

		/// <summary>
		/// Removes the tab that hosts this control from its parent.
		/// </summary>
		private void closeTabToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TabPageWithSingleControl.RemoveTabFromParent(Parent);
		}

		private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
		{
			// Adding a position is allowed only while such a "PAP" account is connected.
			addPositiontoolStripMenuItem1.Enabled = IsAnySimulatedAccountConnected;

			//hide the close tab context menu if the user right clicked on the datagridview header
			if (_hoveringOnHeader)
			{
				closeTabToolStripMenuItem.Visible = false;
			}

			// With exactly one row selected in grid mode, the position menu is built and the robot
			// strategy hook gets that row's symbol. Otherwise the hook gets an empty symbol and
			// the position-specific items are hidden.
			if (dataGridView1.SelectedRows.Count == 1 && !_useBrowserInterface)
			{
				if (GuiEnvironment.RobotStrategyMenuCode != null)
				{
					Position position = GetPosition(dataGridView1.SelectedRows[0]);
					if (position != null)
					{
						BuildPositionContextmenu();
						GuiEnvironment.RobotStrategyMenuCode(contextMenuStrip1, position.Symbol, "PositionsGrid", null);
					}
					else
					{
						GuiEnvironment.RobotStrategyMenuCode(contextMenuStrip1, "", "PositionsGrid", null);
					}
				}
			}
			else
			{
				GuiEnvironment.RobotStrategyMenuCode(contextMenuStrip1, "", "PositionsGrid", null);
				addStopOrderToolStripMenuItem.Visible = false;
				addTargetOrderToolStripMenuItem.Visible = false;
				addTimeStopToolStripMenuItem.Visible = false;
				modifyStopOrdersToolStripMenuItem.Visible = false;
				modifyTargetOrdersToolStripMenuItem.Visible = false;
				modifyTimeStopsToolStripMenuItem.Visible = false;
				assignToStrategyToolStripMenuItem.Visible = false;
			}

			// In browser mode the grid-only options do not apply, so they are hidden.
			if (_useBrowserInterface)
			{
				hideProfitDecimalsToolStripMenuItem.Visible = false;
				columnsToolStripMenuItem.Visible = false;
			}
			else
			{
				hideProfitDecimalsToolStripMenuItem.Visible = true;
				columnsToolStripMenuItem.Visible = true;
			}

			// The exit strategy item appears only while the money machine runs and the single
			// selected position belongs to its account and broker.
			if (_moneyMachineRunning && dataGridView1.SelectedRows.Count == 1 && !_useBrowserInterface)
			{
				var position = GetPosition(dataGridView1.SelectedRows[0]);
				if (position != null && position.Account.UserAccountId == _moneyMachineSettings.UserAccountId && position.Broker.InternalCode() == _moneyMachineSettings.BrokerInternalCode)
				{
					showMoneyMachineExitStrategyToolStripMenuItem.Visible = true;
				}
				else
				{
					showMoneyMachineExitStrategyToolStripMenuItem.Visible = false;
				}
			}
			else
			{
				showMoneyMachineExitStrategyToolStripMenuItem.Visible = false;
			}
		}

		#endregion Menus for context and headers

		private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			// Row index -1 is the header row; the flag tells the context menu the right-click came
			// from the header.
			_hoveringOnHeader = e.RowIndex == -1;
			if (e.RowIndex != -1)
			{
				// Records the hovered position. Rows without a Position leave the previous value
				// in place.
				var row = dataGridView1.Rows[e.RowIndex].DataBoundItem as RowData;
				if (row != null)
				{
					Position position = row.Data["object"] as Position;
					if (position != null)
					{
						_currentPosition = position;
					}
				}
			}
		}

		private void dataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			// Both values are cleared whenever the pointer leaves any cell.
			_hoveringOnHeader = false;
			_currentPosition = null;
		}

		#region TopBar

		/// <summary>
		/// Rebuilds the account checklist on the UI thread and keeps existing and saved selections.
		/// List-change events are suppressed, and _ignorecomboBoxAccountsIndexChange is set during
		/// the rebuild so selection handlers ignore the intermediate changes.
		/// </summary>
		private void DataBindAccounts()
		{
			_accounts.RaiseListChangedEvents = false;
			MiscHelper.InvokeIfRequired(this, delegate
			{
				_ignorecomboBoxAccountsIndexChange = true;

				//save current accounts filters
				var currentSelectedAccounts = new List<string>();
				
				// Checked items are privacy names; each one is mapped back to its account name by
				// a reverse lookup in the dictionary.
				foreach (var accountPrivacyNameObject in _accountCheckedListBox.CheckedItems)
				{
					var accountPrivacyName = accountPrivacyNameObject as string;
					if (string.IsNullOrWhiteSpace(accountPrivacyName) == false && _accountPrivacyNameDictionary.ContainsValue(accountPrivacyName))
					{
						var accountName = _accountPrivacyNameDictionary.FirstOrDefault(x => x.Value == accountPrivacyName).Key;
						if (string.IsNullOrWhiteSpace(accountName) == false)
						{
							currentSelectedAccounts.Add(accountName);
						}
					}
				}
				
				//add any saved accounts
				foreach (var accountPrivacyName in _savedSelectedAccountsFilters)
				{
					// Saved private names from Restore are turned into current account names and
					// added to the selection.
					var accountName = _accounts.FirstOrDefault(account => account.PrivateName == accountPrivacyName)?.Name ?? "";
					if (accountName != "" && currentSelectedAccounts.Contains(accountName) == false)
					{
						currentSelectedAccounts.Add(accountName);
					}
				}

				// The pending saved filters are dropped once the selection count equals their
				// count, e.g. two saved names, nothing checked and both accounts loaded gives 2 ==
				// 2. With only one of them loaded, 1 != 2, so they are kept for the next bind.
				if (currentSelectedAccounts.Count == _savedSelectedAccountsFilters.Count)
				{
					_savedSelectedAccountsFilters.Clear();
				}
				
				_accountCheckedListBox.Items.Clear();
				_accountPrivacyNameDictionary.Clear();
				foreach (var account in _accounts.ToList())
				{
					// Items are shown by privacy name but checked by account name. The dictionary
					// keeps the first privacy name for each account name.
					_accountCheckedListBox.Items.Add(account.PrivacyName, currentSelectedAccounts.Contains(account.Name));
					if (!_accountPrivacyNameDictionary.ContainsKey(account.Name))
					{
						_accountPrivacyNameDictionary.Add(account.Name, account.PrivacyName);
					}

					if (_moneyMachineSettings != null && account.UserAccountId == _moneyMachineSettings.UserAccountId && account.Broker.InternalCode() == _moneyMachineSettings.BrokerInternalCode)
					{
						UpdateMoneyMachineLauncherAccount();
					}
				}

				// The selected names and combo label are recomputed only after the list is fully
				// rebuilt.
				ResetSelectedAccountNames();
				_ignorecomboBoxAccountsIndexChange = false;

				if (_showNewOrderEntryControl)
				{
					OrderEntryControl.Accounts = _accounts;
				}
				else
				{
					OrderEntry.Accounts = _accounts;
				}
				
                UpdateParentTitle();
			});
			_accounts.RaiseListChangedEvents = true;
		}

		/// <summary>
		/// Copies the checked privacy names into _selectedAccountNames and relabels the combo's
		/// first item. Its width is the text width plus 20 pixels, e.g. three checked accounts show
		/// "3 Accounts". UpdateSelectedAccount runs only when exactly one account is checked.
		/// </summary>
		private void ResetSelectedAccountNames()
		{
			_selectedAccountNames.Clear();
			foreach (string accountPrivacyName in _accountCheckedListBox.CheckedItems.OfType<string>())
			{
				_selectedAccountNames.Add(accountPrivacyName);
			}
			if (_selectedAccountNames.Count == 0)
			{
				comboBoxAccounts.Items[0] = "All Accounts";
				comboBoxAccounts.Width = TextRenderer.MeasureText("All Accounts", comboBoxAccounts.Font).Width + 20;
			}
			else if (_selectedAccountNames.Count == 1)
			{
				comboBoxAccounts.Items[0] = _selectedAccountNames.First().ToString();
				comboBoxAccounts.Width = TextRenderer.MeasureText(_selectedAccountNames.First().ToString(), comboBoxAccounts.Font).Width + 20;
				UpdateSelectedAccount();
			}
			else
			{
				comboBoxAccounts.Items[0] = _selectedAccountNames.Count.ToString() + " Accounts";
				comboBoxAccounts.Width = TextRenderer.MeasureText(_selectedAccountNames.Count.ToString() + " Accounts", comboBoxAccounts.Font).Width + 20;
			}
		}

		/// <summary>
		/// Finds the account by user id and broker code. If the checked set is anything other than
		/// exactly that account, it asks the user, and on Yes rebuilds the list with only that
		/// account checked.
		/// </summary>
		private void SelectSingleAccount(int userAccountId, string brokerInternalCode)
		{
			var accountPrivacyName = _accounts.ToList().Where(x => x.UserAccountId == userAccountId && x.Broker.InternalCode() == brokerInternalCode).FirstOrDefault()?.PrivacyName;
			if (accountPrivacyName != null)
			{
				if (_accountCheckedListBox.CheckedItems.Count == 0 || _accountCheckedListBox.CheckedItems.Count > 1 || (_accountCheckedListBox.CheckedItems.Count == 1 && _accountCheckedListBox.CheckedItems[0].ToString() != accountPrivacyName))
				{
					if (MessageBox.Show("Select only the Money Machine account (" + accountPrivacyName + ") on Positions?", "CyleNia", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						_accountCheckedListBox.Items.Clear();
						_accountPrivacyNameDictionary.Clear();
						foreach (var account in _accounts.ToList())
						{
							_accountCheckedListBox.Items.Add(account.PrivacyName, account.PrivacyName == accountPrivacyName);
							if (!_accountPrivacyNameDictionary.ContainsKey(account.Name))
							{
								_accountPrivacyNameDictionary.Add(account.Name, account.PrivacyName);
							}
						}
						ResetSelectedAccountNames();
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the strategy checklist, keeping checked names and adding names for saved ids.
		/// Unlike the account filters, the saved strategy ids are not cleared here, so they are
		/// merged again on every bind.
		/// </summary>
		private void DataBindStrategies()
		{
			_strategies.RaiseListChangedEvents = false;
			List<string> checkedStrategies = new List<string>();
			MiscHelper.InvokeIfRequired(this, delegate
			{
				foreach (object strategyObject in _strategyCheckedListBox.CheckedItems)
				{
					var strategy = strategyObject as string;
					if (string.IsNullOrWhiteSpace(strategy) == false)
					{
						checkedStrategies.Add(strategy);
					}
				}
				_strategyCheckedListBox.Items.Clear();
				
				foreach (var strategyId in _savedSelectedStrategiesIdFilter)
				{
					var strategyName = _strategies.FirstOrDefault(strategy => strategy.Id == strategyId)?.Name ?? "";
					if (strategyName != "" && checkedStrategies.Contains(strategyName) == false)
					{
						checkedStrategies.Add(strategyName);
					}
				}

				foreach (var strategy in _strategies.ToList())
				{
					_strategyCheckedListBox.Items.Add(strategy.Name, checkedStrategies.Contains(strategy.Name));
				}

				//adding the AI strategies manually
				foreach (var aiStrategy in _ai_strategies.ToList())
				{
					_strategyCheckedListBox.Items.Add(aiStrategy, checkedStrategies.Contains(aiStrategy));
				}

				_selectedStrategyNames.Clear();
				foreach (var strategyName in _strategyCheckedListBox.CheckedItems.OfType<string>())
				{
					_selectedStrategyNames.Add(strategyName);
				}

				if (_selectedStrategyNames.Count == 0)
				{
					comboBoxStrategies.Items[0] = "All Strategies";
				}
				else if (_selectedStrategyNames.Count == 1)
				{
					// A single selection shows "1 Strategy" rather than the strategy's name,
					// unlike the account combo.
					comboBoxStrategies.Items[0] = _selectedStrategyNames.Count.ToString() + " Strategy";
				}
				else
				{
					comboBoxStrategies.Items[0] = _selectedStrategyNames.Count.ToString() + " Strategies";
				}
			});

			//rebuild strategy menu items for quick add of position to strategy
			assignToStrategyToolStripMenuItem.DropDownItems.Clear();
			// Only regular strategies get assign-to-strategy menu items; each one is wired to
			// menuItem_Click.
			foreach (TradingStrategy strategy in _strategies.ToList())
			{
				TradingStrategyMenuItem strategyMenuItem = new TradingStrategyMenuItem(strategy);
				strategyMenuItem.Click += new EventHandler(menuItem_Click);
				assignToStrategyToolStripMenuItem.DropDownItems.Add(strategyMenuItem);
			}

			_strategies.RaiseListChangedEvents = true;
		}

		/// <summary>
		/// Assigns the clicked strategy to the position of every selected row; rows without a
		/// Position are skipped.
		/// </summary>
		private void menuItem_Click(object sender, EventArgs e)
		{
			TradingStrategyMenuItem menuItem = sender as TradingStrategyMenuItem;
			if (menuItem != null && menuItem.Strategy != null && dataGridView1.SelectedRows.Count > 0)
			{
				foreach (DataGridViewRow row in dataGridView1.SelectedRows)
				{
					Position position = GetPosition(row);
					if (position != null)
					{
						position.Strategy = menuItem.Strategy;
					}
				}
			}
		}

		#endregion TopBar
		
		/// <summary>
		/// Trade buttons are enabled when at least one selected position has nonzero shares, e.g.
		/// selecting a closed position (0 shares) and an open one (100 shares) enables them.
		/// </summary>
		private void dataGridView1_SelectionChanged(object sender, EventArgs e)
		{
			if (dataGridView1.SelectedRows.Count > 0)
			{
				int openPositions = 0;

				foreach (DataGridViewRow row in dataGridView1.SelectedRows)
				{
					var rowData = row.DataBoundItem as RowData;
					if (rowData != null && rowData.Data.ContainsKey("object"))
					{
						var position = rowData.Data["object"] as Position;
						if (position != null)
						{
							if (position.Shares != 0)
							{
								openPositions++;
							}
						}
					}
				}

				SetTradeButtonsEnabledStatus(openPositions > 0);
			}
			else
			{
				SetTradeButtonsEnabledStatus(false);
			}
		}
		
		/// <summary>
		/// Acts only when exactly one row is selected and its symbol equals the given row's symbol;
		/// otherwise the buttons keep their current state.
		/// </summary>
		private void UpdateQuickButtonsForSelectedRow(RowData row)
		{
			//enable or disable the trading buttons depending on the position size of the selected row
			if (dataGridView1.SelectedRows.Count == 1)
			{
				var rowData = dataGridView1.SelectedRows[0].DataBoundItem as RowData;
				if (rowData != null && rowData.Data.ContainsKey("object") && rowData.GetSymbol() == row.GetSymbol())
				{
					var position = rowData.Data["object"] as Position;
					if (position != null)
					{
						SetTradeButtonsEnabledStatus(position.Shares != 0);
					}
				}
			}
		}

		/// <summary>
		/// Returns the Position stored under the "object" key of the row's RowData. It returns null
		/// for a null row, a row not bound to RowData, a missing key, or a value that is not a
		/// Position.
		/// </summary>
		private Position GetPosition(DataGridViewRow row)
		{
			if (row == null)
			{
				return null;
			}
			var rowData = row.DataBoundItem as RowData;
			if (rowData != null && rowData.Data.ContainsKey("object"))
			{
				return rowData.Data["object"] as Position;
			}

			return null;
		}
	}
}
