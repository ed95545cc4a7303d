/*
 * Keeps a positions grid, its row data and the profit chart in step with a bound list of trading
 * positions. Assigning Positions subscribes to the list's ListChanged and BeforeRemove events,
 * hands the list to the active order entry control, and rebuilds everything through DoDataBinding
 * and UpdatePositions. After that, additions, changes and removals are applied one position at a
 * time. Every position keeps a RowData in _positionToRowData, but only those passing
 * PositionMatchesFilter go into _filteredPositions and _filteredPositionsSet, and a grid row and
 * chart point also require PositionMatchesDisplayOption. Price ticks on Last are queued under
 * _updateQueueLock for batched processing, while other property changes are written to the row at
 * once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using EvvoTia.MoneyMachine;
using EvvoTia.MoneyMachine.Adapters;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using static CyleNia.TIProGUI.DataCell;

namespace EvvoTia
{
	#region PositionsGrid control object
	public sealed partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
	{
		bool _hoveringOnHeader;
		private bool _pinned;
		/// <summary>
		/// When true, PositionMatchesDisplayOption rejects positions holding zero shares, so they
		/// stay in the filtered set but get no grid row or chart point.
		/// </summary>
		private bool _hideZeroPositions;
		/// <summary>
		/// _sorting, _sortType and _sortByColumn are passed to RowDataHelper.AddRowData each time a
		/// row is inserted, so new rows follow the current sort.
		/// </summary>
		private bool _sorting;
		private SortType _sortType;
		private ColumnInfo _sortByColumn;
		/// <summary>
		/// Set to true around each insert into or removal from _rowDatas, together with the
		/// matching chart update, and reset to false right after.
		/// </summary>
		private bool _positionsLoading;
		private bool _customQuickButtonsLoaded;
		private Form _parentForm;
		private MoneyMachineSettingsForm _moneyMachineSettingsForm;
		private MoneyMachineEngineClass _moneyMachineEngine;
		private IMoneyMachineHost _moneyMachineHost;
		private bool _moneyMachineRunning;
		private bool _moneyMachinePending;
		private bool _showMoneyMachineSymbolPositionDebug;
		private int _moneyMachineProfileId;
		private System.Timers.Timer _timerMoneyMachineExitCountdown;
		private MoneyMachineManager _moneyMachineManager;
		/// <summary>
		/// Volatile, so DalteVanLinkLoadAborted read on another thread sees the latest write.
		/// </summary>
		private volatile bool _dalteVanLinkLoadAborted;
		/// <summary>
		/// Key for column settings in GlobalDataSettings; when the Symbol column's Format is
		/// "symbolplus", the symbol plus layout is applied after rows change.
		/// </summary>
		const string POSITIONS_FORM_TYPE = "TRADING_STRATEGY_POSITIONS_GRID";
		private bool _showSymbolPlus;
		private IConnectionMaster _connectionMaster;
		private ISendManager _sendManager;
		public OrderEntry OrderEntry;
		public OrderEntryControl OrderEntryControl;
		private ChromiumPositionsControl _chromiumPositionsControl;
		private bool _useBrowserInterface;
		private ChromiumProfitLossControl _chromiumProfitLossSummaryControl;
		private bool _chartTodaysProfitInitialized;
		private DataPoint _chartTodaysProfitLastPoint;
		private bool _currentlyRedrawingProfitChart;
		private bool _thermographsInitialized;
		private Position _currentPosition;
		private bool _ignorecomboBoxAccountsIndexChange;
		private bool _profitGraphVisible;
		private bool _orderEntryVisible;
		private bool _filtersVisible;
		private bool _orderButtonsVisible;
		private DBLayoutPanel _lastRightClickedTableLayoutPanel;
		private Chart _lastRightClickedChart;
		private bool _remainPaused;
		private bool _hideProfitDecimals;
		private bool _moneyMachineLauncherAccountUpdated;
		private bool _exitCountdownStarted;
		private int _exitCountdownSeconds;

		private IContainer components;
		private DataGridView dataGridView1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem closeTabToolStripMenuItem;
		private DBLayoutPanel tableLayoutPanel1;
		private Button buttonFlatten;
		private Button buttonHalf;
		private Button buttonDouble;
		private Button buttonReverse;
		private ComboBox comboBoxAccounts;
		private FlowLayoutPanel flowLayoutPanelFilters;
		private ComboBox comboBoxStrategies;
		private ComboBox comboBoxPositionType;
		private Button buttonSelectAll;
		private Button buttonSelectLong;
		private Button buttonSelectShort;
		private Button buttonLimitOut;
		private Button buttonAdvancedOEP;
		private Label label1;
		private Label labelStrategy;
		private Label labelType;
		private FlowLayoutPanel flowLayoutPanelButtons;
		private Label label2;
		private Label label3;
		private FlowLayoutPanel flowLayoutPanelCharts;
		private Chart chartTotalProfit;
		private DBLayoutPanel tableLayoutPanelInner;
		private DBLayoutPanel tableLayoutPanelTodayPLChartHeader;
		private Label labelTodayProfitValue;
		private Label labelTodayProfitPercentValue;
		private ToolStripMenuItem addStopOrderToolStripMenuItem;
		private ToolStripMenuItem modifyStopOrdersToolStripMenuItem;
		private ToolStripMenuItem addTimeStopToolStripMenuItem;
		private ToolStripMenuItem modifyTimeStopsToolStripMenuItem;
		private ToolStripMenuItem addTargetOrderToolStripMenuItem;
		private ToolStripMenuItem modifyTargetOrdersToolStripMenuItem;
		private DBLayoutPanel tableLayoutPanelStatistics;
		private Label labelAvgWinLossHeading;
		private Label labelProfitFactorHeading;
		private Label labelWinningPercentHeading;
		private Label labelOpenPositionsHeading;
		private Label labelProfitFactorValue;
		private Label labelOpenPositionsValue;
		private Label labelWinningPercentValue;
		private Label labelAvgWinLossValue;
		private ToolStripMenuItem assignToStrategyToolStripMenuItem;
		private CheckBox chkPinned;
		private Label labelExposureValue;
		private Label labelExposureHeading;
		private Label labelClosedProfitValue;
		private Label labelOpenProfitValue;
		private Label labelClosedProfitHeading;
		private Label labelOpenProfitHeading;
		private Label labelSharesClosedValue;
		private Label labelSharesClosedHeading;
		private Label labelSharesOpenValue;
		private Label labelSharesOpenHeading;
		private ToolStripMenuItem saveAsDefaultToolStripMenuItem;
		private ToolStripMenuItem columnsToolStripMenuItem;
		private Label labelTotalProfitValue;
		private Label labelTotalProfitPercentValue;
		private Label labelTotal;
		private Label labelToday;
		private CheckBox chkHideZeroPositions;
		private ToolStripMenuItem hideProfitDecimalsToolStripMenuItem;
		private SplitContainer splitContainetPanelOrderEntry;
		private ToolStripMenuItem symbolPlusToolStripMenuItem;
		private ToolStripMenuItem addPositiontoolStripMenuItem1;
		private ToolStripMenuItem useBrowserInterfaceToolStripMenuItem;
		private ToolStripMenuItem showChromeDevToolsToolStripMenuItem;
		private ToolStripMenuItem showAddTemporaryStopLossStripMenuItem;
		private ToolStripMenuItem totalProfitLossToolStripMenuItem;
		private ToolStripMenuItem todayProfitLossToolStripMenuItem;
		private ToolStripMenuItem horizontalBarsToolStripMenuItem;
		private ToolStripMenuItem verticalBarsToolStripMenuItem;
		private ToolStripMenuItem lightModeToolStripMenuItem;
		private Button buttonMoneyMachineSettings;
		private Button buttonStartStopMoneyMachine;
		private SplitContainer splitContainerDataGrid;
		private MoneyMachineExitStrategyControl moneyMachineExitStrategyControl1;
		private ToolStripMenuItem showMoneyMachineExitStrategyToolStripMenuItem;
		private MoneyMachineSymbolPositionDebugControl moneyMachineSymbolPositionDebugControl1;
		private ToolStripMenuItem showMoneyMachineSymbolPositionDebugOnClickToolStripMenuItem;
		private Label labelMoneyMachineStatus;
		private Button buttonKeepAllPositionsOpen;
		private Button buttonCloseAllPositions;
		private ToolStripMenuItem configureToolStripMenuItem;
		private ToolStripMenuItem showPLGraphsToolStripMenuItem;
		private ToolStripMenuItem showOrderEntryToolStripMenuItem1;
		private ToolStripMenuItem showFiltersToolStripMenuItem1;
		private ToolStripMenuItem showOrderButtonsToolStripMenuItem1;
		private FlowLayoutPanel flowLayoutPanelFiltersLine;
		private FlowLayoutPanel flowLayoutPanelMoneyMachine;
		private Label labelMM;
		private RoundedPanel roundedPanelMoneyMachineStatus;
		private Label labelMoneyMachineStrategy;

		#region properties
		private SymbolPlusLayoutType _symbolPlusLayout;


		public MoneyMachineEngineClass MoneyMachineEngine { get { return _moneyMachineEngine; } }
		public MoneyMachineSettingsClass MoneyMachineSettings { get { return _moneyMachineSettings; } }
		public int MoneyMachineProfileId { get { return _moneyMachineProfileId; } set { _moneyMachineProfileId = value; } }
		public bool DalteVanLinkLoadAborted { get { return _dalteVanLinkLoadAborted; } }

		private bool _attachedToRobot;
		public bool AttachedToRobot { get { return _attachedToRobot; } set { _attachedToRobot = value; } }

		public event ModifyPositionHandler ModifyPosition;
		public event ModifyPositionQuickButtonHandler ModifyPositionQuickButton;
		public event CreatePositionQuickButtonHandler CreatePositionQuickButton;
		public event CancelOrdersHandler CancelOrders;
		public event LimitOutHandler LimitOut;
		public event RobotMessageSentHandler MessageSent;
		public event AddPositionHandler PositionSubmited;

		public void SetLinkChannel(string linkChannel)
		{
			_linkChannel = linkChannel;
		}

		public void SetOrderEntrySymbol(string symbol)
		{
			_orderEntrySymbol = symbol;
		}

		public BindingList<Instrument> Instruments
		{
			get { return _instruments; }
			set { _instruments = value; }
		}



		public BindingList<TradeExecution> Executions { get; set; }

		private bool _usingPinnedCheckBox;

		/// <summary>
		/// The setter swaps subscriptions from the old list to the new one and then rebuilds the
		/// whole display from the new list.
		/// </summary>
		public BindingListWithRemoving<Position> Positions
		{
			get
			{
				return _positions;
			}

			set
			{
				// Detaches from the previous list so its events no longer reach this grid.
				if (_positions != null)
				{
					_positions.ListChanged -= _positions_ListChanged;
					_positions.BeforeRemove -= _positions_BeforeRemove;
				}
				// The new value must not be null, because handlers are attached to it on the next
				// lines.
				_positions = value;
			
				// Removing before adding keeps exactly one subscription even if the same list is
				// assigned again.
				_positions.ListChanged -= _positions_ListChanged;
				_positions.ListChanged += _positions_ListChanged;

				_positions.BeforeRemove -= _positions_BeforeRemove;
				_positions.BeforeRemove += _positions_BeforeRemove;
				// Only the order entry control in use receives the list; _showNewOrderEntryControl
				// chooses between OrderEntryControl and OrderEntry.
				if (_showNewOrderEntryControl) {
					OrderEntryControl.Positions = _positions;
				} else {
					OrderEntry.Positions = _positions;
				}
				
				DoDataBinding();
			}
		}
		#endregion

		public void SetParentForm(Form p)
		{
			_parentForm = p;
		}
		/// <summary>
		/// Setting this shows chkPinned when true and hides it when false.
		/// </summary>
		public bool UsingPinnedCheckBox
		{
			get
			{
				return _usingPinnedCheckBox;
			}

			set
			{
				_usingPinnedCheckBox = value;

				if (_usingPinnedCheckBox)
				{
					chkPinned.Visible = true;

				}
				else
				{
					chkPinned.Visible = false;
				}

			}
		}

		public DataGridView getDataGridView()
		{
			return dataGridView1;
		}

		/// <summary>
		/// Runs on the UI thread. With redraw true it suspends chart layout and redraws the profit
		/// chart. Otherwise it empties the row data, the position lookup, both filtered collections
		/// and the chart.
		/// </summary>
		public void ProfitChartClearRedraw(bool redraw = false)
		{
			MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
			{
				if (redraw)
				{
					chartTotalProfit.SuspendLayout();
					RedrawProfitChart();
				}
				else
				{
					_rowDatas.Clear();
					_positionToRowData.Clear();
					_filteredPositions.Clear();
					PosGridPerfLog.Log(this, "Performance Fix 11: _filteredPositionsSet.Clear() in ProfitChartClearRedraw");
					_filteredPositionsSet.Clear();

					// The browser chart is reset only if it was initialized and a robot form
					// exists that is not closing. Reloading its URL then starts it from scratch.
					// An uninitialized browser chart falls to the else branch, which clears the
					// WinForms chart instead.
					if (_useBrowserProfitLossSummaryChart && _chartTodaysProfitInitialized)
					{
						var robot = RobotUtils.FindExistingRobotForm();
						if (robot != null && !robot.RobotClosing)
						{
							_chromiumProfitLossSummaryControl.ClearProfitLossSummaryDataPoints();
							_chartTodaysProfitInitialized = false;
							_chromiumProfitLossSummaryControl.LoadChartURL();
						}
							
					}
					else
					{
						AiUtils.ClearProfitChart(chartTotalProfit);
					}
				}
			});
		}

		public bool ShowNewOrderEntryControl {
			get { return _showNewOrderEntryControl; }
		}

		/// <summary>
		/// Full rebuild: refilters all positions, recreates every RowData, and inserts the rows and
		/// chart points for positions that pass both the filter and the display option.
		/// </summary>
		private void UpdatePositions()
		{
			UpdateSelectedCellDictionary();
			SuspendLayout();
			dataGridView1.ClearSelection();
			// Refills _filteredPositionsSet, which the loop below reads for membership.
			FilterPositions();
			_rowDatas.Clear();
			_positionToRowData.Clear();
			_displayedPositions.Clear();
			_positionsLoading = true;

			// ToList iterates a copy, so changes to _positions during the loop do not break the
			// enumeration.
			foreach (Position position in _positions.ToList())
			{
				RowData rowData = position.ToRowData();
				if (_filteredPositionsSet.Contains(position) && PositionMatchesDisplayOption(position))
				{
					PosGridPerfLog.Log(this, "Performance Fix 11: position in filteredPositionsSet - adding to rowDatas in UpdatePositions");
					RowDataHelper.AddRowData(_rowDatas, rowData, _sorting, _sortByColumn, _sortType);
					AddPositionToChart(rowData, position);
					_displayedPositions.Add(position);
				}

				// Every position gets a lookup entry, shown or not, so later ItemChanged events
				// can find its RowData. Dictionary.Add throws if the same position appears twice
				// in the list.
				_positionToRowData.Add(position, rowData);
			}
			// The robot form, if one exists, receives exactly the positions now shown in the grid.
			Robot robot = RobotUtils.FindExistingRobotForm();
			if (robot != null)
				robot.ProfitContinuumApplyPositionsFilter(_displayedPositions);

			_positionsLoading = false;

			// Handlers are reattached with remove-then-add so each stays subscribed once.
			_positions.ListChanged -= _positions_ListChanged;
			_positions.ListChanged += _positions_ListChanged;

			_positions.BeforeRemove -= _positions_BeforeRemove;
			_positions.BeforeRemove += _positions_BeforeRemove;
			setSelectedRows();
			if (GlobalDataSettings.GetDataGridColumnSetting(POSITIONS_FORM_TYPE, "Symbol").Format == "symbolplus")
				DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, _symbolPlusLayout);

			ResumeLayout();
		}

		/// <summary>
		/// Rebuilds only after the robot form has historical data. Before that, it just empties the
		/// row data and lookup and returns.
		/// </summary>
		private void DoDataBinding()
		{
			var robot = RobotUtils.FindExistingRobotForm();
			if (robot != null && !robot.ReceivedHistoricalData)
			{
				MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
				{
					_rowDatas.Clear();
					_positionToRowData.Clear();
				});
				return;
			}
			// UpdatePositions runs on the UI thread; the profit chart is redrawn afterwards and
			// thermographs are marked as not initialized.
			MiscHelper.InvokeIfRequired(this, UpdatePositions);
			RedrawProfitChart();
			_thermographsInitialized = false;
		}

		/// <summary>
		/// Raised before the item at e.NewIndex is removed, so the position can still be read from
		/// the list. Indexes outside the list are ignored.
		/// </summary>
		private void _positions_BeforeRemove(object sender, ListChangedEventArgs e)
		{
			if (_positions.ToList().Count > 0 && _positions.ToList().Count > e.NewIndex && e.NewIndex >= 0)
			{
				Position p = _positions[e.NewIndex];

				// The position leaves the filtered collections, the lookup, the grid rows and the
				// chart in that order. When the last row goes, the trade buttons are disabled.
				if (_filteredPositionsSet.Contains(p))
				{
					PosGridPerfLog.Log(this, "Performance Fix 11: removing position from filteredPositions in BeforeRemove");
					_filteredPositions.Remove(p);
					_filteredPositionsSet.Remove(p);
				}
				if (_positionToRowData.ContainsKey(p))
				{
					RowData row = _positionToRowData[p];
					_positionToRowData.Remove(p);

					if (_rowDatas.Contains(row))
					{
						_positionsLoading = true;
						_rowDatas.Remove(row);

						DeletePositionFromChart(row, p);
						_positionsLoading = false;
						if (_rowDatas.Count == 0)
						{
							SetTradeButtonsEnabledStatus(false);
						}
					}
				}
			}
		}

		#region Performance Fix 3 - Deferred Position Grid Updates with 3-Second Batching

		// Performance debug logger for position grid updates
		public static BufferedDebugLogger PosGridPerfLog => _posGridPerfLogger.Value;

		// DIAGNOSTIC COUNTERS
		private long _posGrid_DeferredCount = 0;
		/// <summary>
		/// Incremented with Interlocked so counts stay correct when events arrive on different
		/// threads.
		/// </summary>
		private long _posGrid_ImmediateCount = 0;
		private long _posGrid_TimerBatchTotal = 0;
		private bool _privacy = false;





		/// <summary>
		/// Handles additions and property changes one position at a time. Any exception is caught
		/// and reported through SendMessage with its stack trace rather than thrown back to the
		/// list.
		/// </summary>
		private void _positions_ListChanged(object sender, ListChangedEventArgs e)
		{
			try
			{
				if (e.ListChangedType == ListChangedType.ItemAdded)
				{
					// Guards against an index outside the current list before reading the added
					// position.
					if (_positions.ToList().Count > 0 && _positions.ToList().Count > e.NewIndex && e.NewIndex >= 0)
					{
						var positionAdded = _positions[e.NewIndex];
						if (positionAdded != null)
						{
							// Each added position with a symbol gets a quote feed, whether or not
							// it passes the filter.
							GuiEnvironment.QuoteFeedManager.AddQuoteFeed(positionAdded.Symbol);
						}

						if (PositionMatchesFilter(positionAdded))
						{
							RowData newRow = positionAdded.ToRowData();
							if (!_filteredPositionsSet.Contains(positionAdded))
							{
								PosGridPerfLog.Log(this, "Performance Fix 11: adding position to filteredPositions in ItemAdded");
								_filteredPositions.Add(positionAdded);
								_filteredPositionsSet.Add(positionAdded);
							}

							// A position already in the lookup only has its Data replaced, so no
							// second row is inserted for it.
							if (_positionToRowData.ContainsKey(positionAdded))
							{
								PosGridPerfLog.Log(this, $"Performance Fix 11: position already in. Symbol: {positionAdded.Symbol}, Shares: {positionAdded.Shares}");
								_positionToRowData[positionAdded].Data = newRow.Data;
							}
							else
							{
								PosGridPerfLog.Log(this, $"Performance Fix 11: adding new position. Symbol: {positionAdded.Symbol}, Shares: {positionAdded.Shares}");
								_positionToRowData.Add(positionAdded, newRow);

								// The row and chart point are inserted on the UI thread, and only
								// when the position also passes the display option, for example a
								// nonzero share count while zero positions are hidden.
								if (PositionMatchesDisplayOption(positionAdded))
								{
									MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
									{
										_positionsLoading = true;
										RowDataHelper.AddRowData(_rowDatas, newRow, _sorting, _sortByColumn, _sortType);
										AddPositionToChart(newRow, positionAdded);
										_positionsLoading = false;
									});
								}
							}
						}
						else
						{
							RowData newRow = positionAdded.ToRowData();   // maybe we should be putting something in. This will help if it matches later.
							if (_positionToRowData.ContainsKey(positionAdded))
							{
								_positionToRowData[positionAdded].Data = newRow.Data;
							}
							else
							{
								_positionToRowData.Add(positionAdded, newRow);
							}
						}
						// Reapplies the symbol plus layout after each addition when the Symbol
						// column uses that format.
						if (GlobalDataSettings.GetDataGridColumnSetting(POSITIONS_FORM_TYPE, "Symbol").Format == "symbolplus")
							DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, _symbolPlusLayout);
					}
				}
				else if (e.ListChangedType == ListChangedType.ItemChanged)
				{
					if (_positions.ToList().Count > 0 && _positions.ToList().Count > e.NewIndex && e.NewIndex >= 0)
					{
						var position = _positions[e.NewIndex];
						// Before row data is matched, update the position change from the close before updating data columns
						if (_positionToRowData.ContainsKey(position))
						{

							// Takes the first row in _rowDatas whose symbol equals the position's
							// symbol and copies its change-from-close values onto the position
							// before the row is rebuilt from it.
							var row = _rowDatas.ToList().Where(rd => CommonAlertFields.GetSymbol(rd, "") == position.Symbol).FirstOrDefault();
							if (row != null)
							{
								position.ChangeFromTheClose = row.GetAsDouble("ChangeFromTheClose");
								position.ChangeFromTheClosePercent = row.GetAsDouble("ChangeFromTheClosePercent");
							}

							// From here on, row is the position's own RowData from the lookup.
							row = _positionToRowData[position];
							int rowDataIndex = _rowDatas.IndexOf(row);
							// An index of -1 means the row is not shown now; the data update is
							// skipped, but the filter checks below still run.
							if (rowDataIndex != -1)
							{
								// PERFORMANCE FIX 3 - DEFERRED UPDATE: Queue price tick updates, apply immediately for other changes
								PosGridPerfLog.Log(this, "Performance Fix 3 - ItemChanged deferred price tick");
								// Only changes to Last are deferred. Ten ticks for one row before
								// the batch runs add that row to the queue once, because of the
								// Contains check.
								if (e.PropertyDescriptor != null && e.PropertyDescriptor.Name == "Last")
								{
									// Price tick update - queue for batched processing
									System.Threading.Interlocked.Increment(ref _posGrid_DeferredCount);
									lock (_updateQueueLock)
									{
										// Add to dirty set for deduplication
										_dirtyPositions.Add(position);

										// Only add to row update queue if not already present to prevent duplicates
										if (!_rowDatasChangedQueue.Contains(row))
										{
											_rowDatasChangedQueue.Add(row);
										}
									}
								}
								else
								{
									// Non-price changes (Shares, Entry, etc.) - apply immediately for consistency
									System.Threading.Interlocked.Increment(ref _posGrid_ImmediateCount);
									// Any other property, or a change with no PropertyDescriptor,
									// rebuilds the row's Data from the position now and updates
									// its chart point.
									_rowDatas[rowDataIndex].Data = position.ToRowData().Data;
									UpdatePositionOnChart(row, position);

									// Also track in queue for event firing consistency
									if (!_rowDatasChangedQueue.Contains(row))
									{
										lock (_updateQueueLock)
										{
											_rowDatasChangedQueue.Add(row);
										}
									}

									// Update quick buttons for the selected row
									MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
									{
										UpdateQuickButtonsForSelectedRow(row);
									});
								}
							}

							// The change may have made the position start or stop matching the
							// filter, so membership is checked again.
							if (PositionMatchesFilter(position))
							{
								// A newly matching position joins the filtered collections and
								// gets a row only if it also passes the display option.
								if (!_filteredPositionsSet.Contains(position))
								{
									PosGridPerfLog.Log(this, "Performance Fix 11: adding position to filteredPositions in ItemChanged");
									_filteredPositions.Add(position);
									_filteredPositionsSet.Add(position);
									if (PositionMatchesDisplayOption(position))
									{
										MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
										{
											_positionsLoading = true;
											RowDataHelper.AddRowData(_rowDatas, row, _sorting, _sortByColumn, _sortType);
											AddPositionToChart(row, position);
											_positionsLoading = false;
										});
									}
								}
								else
								// May get here from the symbol change and the $ Share update but if so
								// the row data will feed back to determine where to find it (longpos, shortpos, closed)
								// and if it's not already there, it will simply be added again.  
								{
									// RowDataFoundinRowDatas finds the row by account display name
									// and symbol, not by reference.
									int rowDataFound = RowDataFoundinRowDatas(row);
									// Shares dropped to zero while zero positions are hidden, so
									// the shown row is removed. The index is found again inside
									// the delegate because _rowDatas may change before it runs on
									// the UI thread.
									if (!PositionMatchesDisplayOption(position) && rowDataFound != -1)
									{
										// hide zeros
										MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
										{
											int rowDataRemove = RowDataFoundinRowDatas(row);
											if (rowDataRemove != -1 && rowDataRemove < _rowDatas.Count)
											{
												_positionsLoading = true;
												_rowDatas.RemoveAt(rowDataRemove);
												DeletePositionFromChart(row, position);
												_positionsLoading = false;
											}
										});
									}
									else if (PositionMatchesDisplayOption(position) && rowDataFound == -1)
									{
										MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
										{
											_positionsLoading = true;
											RowDataHelper.AddRowData(_rowDatas, row, _sorting, _sortByColumn, _sortType);
											AddPositionToChart(row, position);
											_positionsLoading = false;
										});
									}

								}
							}
							else
							{
								// Position update filter values to no longer match in _rowDatas
								// or _filteredPositions.
								if (_rowDatas.Contains(row))
								{
									MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
									{
										_positionsLoading = true;
										_rowDatas.Remove(row);
										DeletePositionFromChart(row, position);
										_positionsLoading = false;
									});
								}

								if (_filteredPositionsSet.Contains(position))
								{
									PosGridPerfLog.Log(this, "Performance Fix 11: removing position from filteredPositions in ItemChanged");
									_filteredPositions.Remove(position);
									_filteredPositionsSet.Remove(position);
								}
							}
						}

						// When a position entered by "Money Machine" reaches zero shares, its
						// session, looked up by user account id and broker code, records Last as
						// the exit price. _moneyMachineEngine must be set for this to run.
						if (position.Shares == decimal.Zero && position.Broker != null && position.EntryMethod == "Money Machine")
						{
							var sessionClass = _moneyMachineEngine.GetSessionByUserAccountID(position.Account.UserAccountId, position.Broker.InternalCode());
							if (sessionClass != null)
							{
								sessionClass.UpdateClosedPositionExitPrice(position.Symbol, position.Account.UserAccountId, position.Broker.InternalCode(), position.Last);
							}

						}
					}
				}
				// Updated after every event that does not throw, including event types this
				// handler otherwise ignores.
				_positionsLastUpdated = ServerFormats.Now;
			}

			catch (Exception ex)
			{
				SendMessage("Exception in position list changed: " + ex.Message + ", st=" + ex.StackTrace, "PositionsGrid");
			}
		}


		/// <summary>
		/// Linear scan returning the index of the first row whose stored "object" Position has the
		/// same account display name and symbol. For example, a rebuilt AAPL RowData for the same
		/// account still returns 3 if the shown AAPL row sits at index 3. Returns -1 when nothing
		/// matches or when rowData holds no Position.
		/// </summary>
		int RowDataFoundinRowDatas(RowData rowData)
		{
			int index = -1;
			var positionInside = rowData.Data["object"] as Position;

			if (null != positionInside)
			{
				int rowDataIndex = 0;
				foreach (var row in _rowDatas.ToList())
				{
					Position rowDataPosInternalAcct = row.Data["object"] as Position;
					if (positionInside.Account.DisplayName == rowDataPosInternalAcct.Account.DisplayName
						&& positionInside.Symbol == rowDataPosInternalAcct.Symbol)
					{
						index = rowDataIndex;
						break;
					}
					rowDataIndex++;
				}
			}
			return index;
		}



		/// <summary>
		/// Rebuilds the ordered list and the set together from a copy of all positions; the event
		/// handlers then test membership in the set.
		/// </summary>
		private void FilterPositions()
		{
			_filteredPositions.Clear();
			PosGridPerfLog.Log(this, "Performance Fix 11: _filteredPositionsSet.Clear() in FilterPositions");
			_filteredPositionsSet.Clear();
			foreach (var p in _positions.ToList())
			{
				if (PositionMatchesFilter(p))
				{
					_filteredPositions.Add(p);
					PosGridPerfLog.Log(this, "Performance Fix 11: position added to filteredPositionsSet in FilterPositions");
					_filteredPositionsSet.Add(p);
				}
			}
		}

		/// <summary>
		/// Empty account or strategy selections mean no filtering on that field. Accounts are
		/// compared by PrivacyName.
		/// </summary>
		bool PositionMatchesFilter(Position position)
		{
			RowData rowData = null;
			if (_positionToRowData.ContainsKey(position))
			{
				rowData = _positionToRowData[position];
			}

			var strategyFilterNot = _selectedStrategyNames.Count > 0 && (position.Strategy == null || !_selectedStrategyNames.Contains(position.Strategy.Name));
			// When the position already has a RowData, the strategy name comes from that row's
			// StrategyName column. A position with a null Strategy is still rejected whenever
			// strategies are selected.
			if (rowData != null)
			{
				// There may be strategies in the _positionToRowData for positions outside of the app.
				// Use RowData to eliminate those being loaded here.
				strategyFilterNot = _selectedStrategyNames.Count > 0 &&
					 (position.Strategy == null || !_selectedStrategyNames.Contains(rowData.GetAsString("StrategyName", "")));
			}

			// With only Open selected, zero shares rejects. With only Closed selected, any nonzero
			// shares rejects: Shares=100 fails and Shares=0 passes. Selecting both turns this
			// check off.
			var openClosedPositionsFilterNot = (_selectedPositionTypes.Contains(PositionTypeFilter.Open) && position.Shares == decimal.Zero) ||
				(_selectedPositionTypes.Contains(PositionTypeFilter.Closed) && (Math.Abs(position.Shares) != decimal.Zero ||
													  (Math.Abs(position.Shares) > decimal.Zero && position.SharesTraded == decimal.Zero))) ;
			if (_selectedPositionTypes.Contains(PositionTypeFilter.Open) && _selectedPositionTypes.Contains(PositionTypeFilter.Closed))
				openClosedPositionsFilterNot = false;

			// Long and Short test MostRecentShares. With only Long selected, values of 0 or below
			// fail; with only Short selected, 0 or above fail. So 0 fails either one alone, and
			// selecting both turns the check off.
			var longShortPositionsFilterNot = (_selectedPositionTypes.Contains(PositionTypeFilter.Long) && position.MostRecentShares <= 0) ||
				(_selectedPositionTypes.Contains(PositionTypeFilter.Short) && position.MostRecentShares >= 0);
			if (_selectedPositionTypes.Contains(PositionTypeFilter.Long) && _selectedPositionTypes.Contains(PositionTypeFilter.Short))
				longShortPositionsFilterNot = false;

			
			if ((_selectedAccountNames.Count > 0 && (position.Account == null || !_selectedAccountNames.Contains(position.Account.PrivacyName)))
				|| strategyFilterNot || openClosedPositionsFilterNot || longShortPositionsFilterNot)
			{
				return false;
			}
			return true;

		}

		/// <summary>
		/// Decides whether a filtered position gets a visible row. The only rule is that zero-share
		/// positions are hidden while _hideZeroPositions is set.
		/// </summary>
		bool PositionMatchesDisplayOption(Position position)
		{
			if (_hideZeroPositions && decimal.Zero == position.Shares)
			{
				return false;
			}
			return true;
		}
		#endregion
	}
	#endregion
}
