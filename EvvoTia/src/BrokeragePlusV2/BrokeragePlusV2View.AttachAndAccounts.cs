using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ModernTheme;
using static System.Math;
using EvvoTia;

namespace EvvoTia.BrokeragePlusV2
{
	public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
	{
		/// <summary>The little colour dot — just a circle, so it reads as "a colour" and can't be mistaken for a button or a bullet.</summary>
		private static ControlTemplate BuildSwatchTemplate()
		{
			RelativeSource toButton = new RelativeSource(RelativeSourceMode.TemplatedParent);
			FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));
			root.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
			FrameworkElementFactory halo = new FrameworkElementFactory(typeof(Border));
			halo.SetValue(Border.CornerRadiusProperty, new CornerRadius(14.5));
			halo.SetValue(Border.BorderThicknessProperty, new Thickness(1));
			halo.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { RelativeSource = toButton });
			root.AppendChild(halo);
			FrameworkElementFactory dot = new FrameworkElementFactory(typeof(Border));
			dot.SetValue(FrameworkElement.WidthProperty, 23.0);
			dot.SetValue(FrameworkElement.HeightProperty, 23.0);
			dot.SetValue(Border.CornerRadiusProperty, new CornerRadius(11.5));
			dot.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = toButton });
			root.AppendChild(dot);
			FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
			content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
			content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			root.AppendChild(content);
			return new ControlTemplate(typeof(Button)) { VisualTree = root };
		}

		private void UpdateSwatchSelection()
		{
			foreach (Button swatch in accentSwatchPanel.Children.OfType<Button>())
			{
				// Swatches without a Color tag are never shown as selected.
				bool selected = swatch.Tag is Color && (Color)swatch.Tag == _accentColor;
				// A ring in the body colour, plus a dark tick, so the chosen one is unmistakable.
				if (selected) swatch.SetResourceReference(Control.BorderBrushProperty, "TextBrush");
				else swatch.BorderBrush = Brushes.Transparent;
				swatch.Content = selected ? new TextBlock { Text = "✓", FontSize = CaptionRow, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(16, 24, 32)) } : null;
			}
		}

		internal static BrokeragePlusV2View Shared(BrokeragePlusV2Engine robot)
		{
			// The first robot passed in wins. Later calls return the existing view and ignore
			// their argument until Rebuild or DisposeShared clears it.
			if (_shared != null) return _shared;
			BrokeragePlusV2View view = new BrokeragePlusV2View();
			_shared = view;
			view.AttachRobot(robot);
			return view;
		}
		internal static BrokeragePlusV2View Rebuild(BrokeragePlusV2Engine robot)
		{
			_shared?.Detach();
			_shared = null;
			return Shared(robot);
		}
		internal static BrokeragePlusV2View Existing { get { return _shared; } }
		internal static void DisposeShared()
		{
			BrokeragePlusV2View view = _shared;
			// The static is cleared before detaching, so a Shared call made during the teardown
			// builds a fresh view instead of handing back the one being torn down.
			_shared = null;
			if (view == null) return;
			view.Detach();
			BrokeragePlusV2PanelWindow.CloseAllQuietly();
		}

		internal void TakeHost(System.Windows.Forms.Form host)
		{
			HostForm = host;
			// Only Docked or Sliding is accepted as the restore mode; any other saved value keeps
			// the current default.
			if (Enum.TryParse(BrokeragePlusV2Settings.Instance.TicketRestoreMode, out TicketMode restorable) && (restorable == TicketMode.Docked || restorable == TicketMode.Sliding)) _ticketRestoreMode = restorable;
			if (Enum.TryParse(BrokeragePlusV2Settings.Instance.TicketMode, out TicketMode wanted)) SetTicketMode(wanted);
			UpdateWindowTitle();
			RefreshLinkChannelChoices();
		}

		internal void ReleaseHost()
		{
			CloseTicketFloatWindow();
			HostForm = null;
		}

		public void AttachRobot(BrokeragePlusV2Engine robot)
		{
			_robot = robot;
			_robot.AccountsList.ListChanged += Accounts_ListChanged;
			_robot.PositionsList.ListChanged += Positions_ListChanged;
			_robot.OrdersList.ListChanged += Orders_ListChanged;
			// Seeding has to happen after the orders handler is hooked but before any of its
			// events are handled. Otherwise the orders already in the list would be announced as
			// fresh rejections at attach time.
			SeedRejectionsAlreadyThere();
			_robot.ExecutionsList.ListChanged += Executions_ListChanged;
			_robot.MessagesList.ListChanged += Messages_ListChanged;
			FlushMomentumNotes();
			PushChartTradeDefaults();
			AttachStrategies();
			Privacy.Changed += OnPrivacyChanged;
			UpdatePrivacyIcon();
			StartPriceRefresh();
			// Build from whatever is there now (prior-session positions and accounts come back during attach)
			RebuildAccounts();
			RebuildMessages();
			foreach (string key in _extraPositionsPanes.Keys.ToList()) RebuildExtraPositionsPane(key);
			foreach (IBroker broker in _robot.Brokers) Brokers.Add(new BrokerRowViewModel(broker));
			RecomputeConnectionStatus();
			RefreshEquityCurveTrackedTab();
			UpdateEquityCurves();
			UpdateWindowTitle();
			AttachPoppedPanes();
			ApplyMomentumVisible();
			WatchChartFlatten(true);

			// The heartbeat: once a second, refresh everything time-relative and check the equity alert.
			_refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			// The timer is only created at attach, and Detach stops it and nulls it. Attaching
			// twice without a detach leaves the first timer running.
			_refreshTimer.Tick += delegate { RefreshTick(); CheckEquityAlert(); };
			_refreshTimer.Start();
		}

		public void Detach()
		{
			WatchChartFlatten(false);
			DetachPoppedPanes();
			if (_refreshTimer != null) { _refreshTimer.Stop(); _refreshTimer = null; }
			StopAllPositionsTickerFeeds();
			StopOrdersMatrix();
			CloseFillActions();
			CloseTicketFloatWindow();
			if (_robot != null)
			{
				_robot.AccountsList.ListChanged -= Accounts_ListChanged;
				_robot.PositionsList.ListChanged -= Positions_ListChanged;
				_robot.OrdersList.ListChanged -= Orders_ListChanged;
				_robot.ExecutionsList.ListChanged -= Executions_ListChanged;
				_robot.MessagesList.ListChanged -= Messages_ListChanged;
			}
			_ticketQuote.Detach();
			Privacy.Changed -= OnPrivacyChanged;
			MomentumFeed.Updated -= ShowMomentum;
			MomentumFeed.Empty -= ShowMomentumEmpty;
			ModernThemeService.Changed -= OnSharedThemeChanged;
			TimoWatchdog.Alarm -= OnTimoAlarm;
			MomentumFeed.Note -= MomentumNote;
			StopMomentumStaleTimer();
			MomentumFeed.Want(this, false, null);
			_newTicket?.Dispose();
			_newTicket = null;
			DetachStrategies();
			_priceTimer?.Stop(); _priceTimer = null;
			_moneyMachineTimer?.Stop(); _moneyMachineTimer = null;
			_strategiesTimer?.Stop(); _strategiesTimer = null;
			foreach (AccountRowViewModel a in Accounts) a.Detach();
			foreach (PositionRowViewModel p in Positions) p.Detach();
			foreach (OrderRowViewModel o in Orders) { o.PropertyChanged -= OrderRow_PropertyChanged; o.Detach(); }
			foreach (ExecutionRowViewModel e in Executions) e.Detach();
			foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
			{
				foreach (PositionRowViewModel r in pane.Positions) r.Detach();
				pane.CardRows?.Detach();
				pane.TileRows?.Detach();
				StopAllExtraPositionsTickerFeeds(pane);
			}
		}

		// ---- incremental updates ----------------------------------------------------

		private static bool IsStructuralChange(ListChangedType type)
			=> type == ListChangedType.ItemAdded || type == ListChangedType.ItemDeleted
			|| type == ListChangedType.Reset || type == ListChangedType.PropertyDescriptorAdded
			|| type == ListChangedType.PropertyDescriptorDeleted;

		private void Accounts_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => Accounts_ListChanged(sender, e))); return; }
			if (IsStructuralChange(e.ListChangedType)) RebuildAccounts();
		}

		// A position's shares changing is exactly "this account's symbol list grew or shrank". Price ticks
		// and the rest of a position's changes don't touch the list and mustn't rebuild it.
		private void Positions_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => Positions_ListChanged(sender, e))); return; }
			// Only a change to Shares counts as a position's own change; a null PropertyDescriptor
			// is taken the same way because it doesn't say which property changed.
			bool own = e.ListChangedType == ListChangedType.ItemChanged && (e.PropertyDescriptor == null || e.PropertyDescriptor.Name == "Shares");
			if (!IsStructuralChange(e.ListChangedType) && !own) return;
			foreach (string key in _extraPositionsPanes.Keys.ToList()) RebuildExtraPositionsPane(key);
			SyncAccountSymbolLists();
		}

		private void Orders_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => Orders_ListChanged(sender, e))); return; }
			// A brand-new symbol starts watching here
			if (TickerVerbose || TickerCustom) SyncAccountSymbolLists();
			if (IsStructuralChange(e.ListChangedType)) RebuildOrders();
			// Not gated on the structural-change filter - a rejection can arrive as an item replace.
			AnnounceOrderRejections();
		}

		/// <summary>Alert on any order that ended the wrong way, once, with what was asked and what came back.</summary>
		private void AnnounceOrderRejections()
		{
			if (_robot == null) return;
			try
			{
				foreach (TradeOrder order in _robot.OrdersList.ToList())
				{
					if (order == null) continue;
					bool refused = TradeOrderStatus.Rejected == order.Status;
					bool reasoned = !string.IsNullOrWhiteSpace(order.ErrorReason);
					if (!refused && !reasoned) continue;
					// One announcement per order per outcome.
					if (!_rejectionsSaid.Add(KeyFor(order))) continue;
					string direction = (order.Buy ? "Buy " : "Sell ") + order.Shares.ToString("N0") + " " + order.Symbol;
					string why = reasoned ? " - " + order.ErrorReason.Trim() : "";
					TicketAlert((refused ? "REJECTED  " : "ORDER PROBLEM  ") + direction.Trim() + why);
				}
			}
			catch (Exception) { }
		}

		/// <summary>Orders that are already rejected when we start must not speak - no one is waiting on them.</summary>
		private void SeedRejectionsAlreadyThere()
		{
			try
			{
				foreach (TradeOrder order in _robot.OrdersList.ToList())
					if (order != null) _rejectionsSaid.Add(KeyFor(order));
			}
			catch (Exception) { }
		}

		/// <summary>
		/// When OrderId is null the symbol stands in, so two id-less orders on one symbol with the
		/// same status and reason share one key and only the first is announced.
		/// </summary>
		private static string KeyFor(TradeOrder order) => (order.OrderId ?? order.Symbol ?? "") + "|" + order.Status.ToString() + "|" + order.ErrorReason;

		private void Executions_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => Executions_ListChanged(sender, e))); return; }
			// The fill is announced before the rebuild. NewIndex indexes the engine's list, not
			// the shown rows.
			if (e.ListChangedType == ListChangedType.ItemAdded) AnnounceNewFill(e.NewIndex);
			if (IsStructuralChange(e.ListChangedType)) RebuildExecutions();
		}

		private void Messages_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess()) { Dispatcher.Invoke((Action)(() => Messages_ListChanged(sender, e))); return; }
			// If the insert can't place the message (bad index or null item), control falls
			// through to the rebuild. That rebuild is taken because ItemAdded is a structural
			// change.
			if (e.ListChangedType == ListChangedType.ItemAdded && InsertMessage(e.NewIndex)) return;
			if (IsStructuralChange(e.ListChangedType)) RebuildMessages();
		}

		// A newly-recorded message goes straight into its place among the shown rows instead of rebuilding
		// them, dropping the oldest to hold the cap. One older than everything shown leaves the window
		// exactly where it is.
		private bool InsertMessage(int index)
		{
			if (_robot == null || index < 0 || index >= _robot.MessagesList.Count) return false;
			RobotMessage msg = _robot.MessagesList[index];
			if (msg == null) return false;
			int at = MessageInsertIndex(Messages.Select(m => m.TimeStamp), msg.TimeStamp);
			// At or past the cap the message would be trimmed right away, so it is skipped.
			// Returning true still stops the caller from doing a full rebuild.
			if (at >= MessagesShown) return true;  // older than everything shown: nothing on screen moves
			Messages.Insert(at, msg);
			while (Messages.Count > MessagesShown) Messages.RemoveAt(Messages.Count - 1);
			return true;
		}

		/// <summary>
		/// Where a new message lands among the shown ones, which the window keeps newest-first: above
		/// every message stamped the same time or earlier, and below anything newer.
		/// </summary>
		public static int MessageInsertIndex(System.Collections.Generic.IEnumerable<DateTime> shownNewestFirst, DateTime stamp)
		{
			int index = 0;
			foreach (DateTime shownStamp in shownNewestFirst)
			{
				// Using <= puts a message with the same stamp above the shown ones. For example,
				// with shown stamps 10:05, 10:03 and 10:01 and a new 10:03, the result is 1. A
				// stamp newer than all gives 0, and one older than all gives the shown count.
				if (shownStamp <= stamp) return index;
				index++;
			}
			return index;
		}

		// ---- collection rebuilds ------------------------------------------------------

		private void RebuildAccounts()
		{
			// Remember the live objects, rather than rebuilding and copying back by name.
			Account previousFocus = FocusedAccount?.Model;
			Account previousTicket = TicketAccount?.Model;
			// Filter ticks are keyed by the Account object itself. An account that comes back as a
			// new object after a reset starts unticked.
			Dictionary<Account, bool> picks = Accounts.ToDictionary(a => a.Model, a => a.IsFilterSelected);

			// Old rows are detached before the clear so that none of them stays subscribed to its
			// model.
			foreach (AccountRowViewModel removed in Accounts) removed.Detach();
			Accounts.Clear();
			foreach (Account account in _robot.AccountsList.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase))
			{
				AccountRowViewModel row = new AccountRowViewModel(account);
				if (picks.TryGetValue(account, out bool kept)) row.IsFilterSelected = kept;
				Accounts.Add(row);
			}
			RebuildGridAccounts();
			// The ticket is only kept if the same Account instance is still present; otherwise it
			// becomes null.
			TicketAccount = previousTicket == null ? null : Accounts.FirstOrDefault(a => ReferenceEquals(a.Model, previousTicket));
			FollowViewedAccountWithTicket();
			AccountRowViewModel refocused = previousFocus != null ? Accounts.FirstOrDefault(a => ReferenceEquals(a.Model, previousFocus)) : null;
			// If the previously focused account is gone, focus falls to the first account in name
			// order, or to null when there are no accounts.
			FocusedAccount = refocused ?? Accounts.FirstOrDefault();
			AnyAccountConnected = Accounts.Any(a => a.IsConnected);
			SimulatedTradingConnected = _robot.SimulatedTradingConnected;
			RecomputeConnectionStatus();
			UpdateWindowTitle();
			RecomputeHero();
			UpdateEquityCurves();
			UpdatePnlDetailChart();
			// The filters have to be repopulated before RebuildOrders and RebuildExecutions, which
			// read the combos' current selection.
			PopulateOrdersAccountFilter();
			PopulateExecutionsAccountFilter();
			foreach (string key in _extraPositionsPanes.Keys.ToList()) RebuildExtraPositionsPane(key);
			RebuildOrders();
			RebuildExecutions();
			SyncAccountSymbolLists();
			// Breadcrumb only when the counts change.
			if (_lastAccountCount != Accounts.Count || _lastEngineAccountCount != _robot.AccountsList.Count)
			{
				_lastAccountCount = Accounts.Count;
				_lastEngineAccountCount = _robot.AccountsList.Count;
				_robot.Note("[Accounts] view sees " + Accounts.Count + " of the engine's " + _robot.AccountsList.Count
					+ "; host " + (HostForm == null ? "none" : "yes") + ", panes " + _extraPositionsPanes.Count + ".");
			}
		}

		// ---- account filter for the all-accounts panels --------------------------------

		/// <summary>
		/// The accounts the active Positions panel is showing. null when there is no such panel -
		/// the filter then falls back to everything.
		/// </summary>
		private HashSet<string> FollowedAccounts()
		{
			ExtraPositionsPane pane = ActivePositionsPane();
			return pane != null ? EffectiveAccounts(pane) : null;
		}

		/// <summary>The given items, narrowed to the account the combo names (blank → everything shown,  Follow Positions → the followed panel's accounts).</summary>
		private IEnumerable<T> ByChosenAccount<T>(IEnumerable<T> source, ComboBox picker, Func<T, Account> accountOf)
		{
			string chosen = picker?.SelectedItem as string;
			// A blank or missing selection means no filtering.
			if (string.IsNullOrEmpty(chosen) || chosen == AllAccountsLabel) return source;	// blank = All accounts
			if (chosen == FollowPositionsLabel)
			{
				HashSet<string> scope = FollowedAccounts();
				// When no Positions pane is active, Follow Positions shows everything rather than
				// nothing.
				return scope != null ? source.Where(x => accountOf(x) != null && scope.Contains(accountOf(x).Name)) : source;
			}
			return source.Where(x => accountOf(x) != null && accountOf(x).Name == chosen);
		}

		private void RefreshFollowers()
		{
			if (_robot == null) return;
			FollowViewedAccountWithTicket();
			if ((ordersAccountCombo?.SelectedItem as string) == FollowPositionsLabel) RebuildOrders();
			if ((executionsAccountCombo?.SelectedItem as string) == FollowPositionsLabel) RebuildExecutions();
		}

		/// <summary>All the connected accounts, plus the two modes at the top. Keeps the choice whenever that account is still connected.</summary>
		private void PopulateOrdersAccountFilter()
		{
			object previous = ordersAccountCombo.SelectedItem;
			ordersAccountCombo.Items.Clear();
			ordersAccountCombo.Items.Add(AllAccountsLabel);
			ordersAccountCombo.Items.Add(FollowPositionsLabel);
			ordersAccountCombo.ItemTemplate = ordersAccountCombo.ItemTemplate ?? ShownAccountTemplate();
			foreach (AccountRowViewModel a in ConnectedAccounts) ordersAccountCombo.Items.Add(a.Name);
			// Orders fall back to Follow Positions when the old choice is gone, while fills fall
			// back to All accounts. The previous pick survives only if that account is still
			// connected.
			ordersAccountCombo.SelectedItem = previous != null && ordersAccountCombo.Items.Contains(previous) ? previous : FollowPositionsLabel;
		}

		private void PopulateExecutionsAccountFilter()
		{
			object previous = executionsAccountCombo.SelectedItem;
			executionsAccountCombo.Items.Clear();
			executionsAccountCombo.Items.Add(AllAccountsLabel);
			executionsAccountCombo.Items.Add(FollowPositionsLabel);
			executionsAccountCombo.ItemTemplate = executionsAccountCombo.ItemTemplate ?? ShownAccountTemplate();
			foreach (AccountRowViewModel a in ConnectedAccounts) executionsAccountCombo.Items.Add(a.Name);
			executionsAccountCombo.SelectedItem = previous != null && executionsAccountCombo.Items.Contains(previous) ? previous : AllAccountsLabel;
		}

		/// <summary>One place for how an account reads - privacy mode writes over every one of these.</summary>
		private static DataTemplate ShownAccountTemplate()
		{
			FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
			// The converter goes through Privacy.ShownName, so the combo shows the masked name
			// while the item stays the real account name that the filters compare.
			text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new MmAccountShownConverter(Privacy.ShownName) });
			return new DataTemplate { VisualTree = text };
		}

		private void OrdersAccountCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) { if (_robot == null) return; RebuildOrders(); }
		private void ExecutionsAccountCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) { if (_robot == null) return; RebuildExecutions(); }

		// ---- Show panel accounts: the filter's tick-boxes ------------

		private void AccountFilterCheck_Changed(object sender, RoutedEventArgs e) => ApplyAccountFilterChange();

		private void AccountFilterSelectAll_Click(object sender, RoutedEventArgs e)
		{
			foreach (AccountRowViewModel a in Accounts) a.IsFilterSelected = true;
			ApplyAccountFilterChange();
		}

		private void AccountFilterSelectNone_Click(object sender, RoutedEventArgs e)
		{
			foreach (AccountRowViewModel a in Accounts) a.IsFilterSelected = false;
			ApplyAccountFilterChange();
		}

		private void ApplyAccountFilterChange()
		{
			if (_robot == null) return;
			RecomputeHero();
		}

		/// <summary>
		/// Keep each account's symbol list equal to the set of symbols it shows: its own positions
		/// (quantity nonzero) plus, in verbose or custom ticker mode, its own live orders.
		///
		/// Only a set that differs from what was last pushed goes to the server, so a steady book causes
		/// no server traffic at all. While the symbol list cache isn't ready yet, this waits for it and
		/// runs again once it is.
		/// </summary>
		private void SyncAccountSymbolLists()
		{
			// With no connection, or with the ticker off, nothing is pushed and no server lists
			// are created.
			if (_robot?.ConnectionMaster == null || TickerOff) return;
			if (_symbolListsCache == null) _symbolListsCache = GuiEnvironment.GetSymbolListsCacheManager(_robot.ConnectionMaster);
			if (!_symbolListsCache.Ready)
			{
				// The handler unhooks itself only once the cache reports Ready. Earlier not-ready
				// updates leave it in place so it can fire again.
				SymbolListsReadyUpdate onReady = null;
				onReady = (CyleNia.TIProGUI.SymbolListsCacheManager sender) =>
				{
					// Each not-ready call before Ready adds another waiting handler and another
					// refresh.
					if (!_symbolListsCache.Ready) return;
					_symbolListsCache.SymbolListsReadyUpdate -= onReady;
					SyncAccountSymbolLists();
				};
				_symbolListsCache.SymbolListsReadyUpdate += onReady;
				_symbolListsCache.RefreshFromServer();
				return;
			}
			foreach (AccountRowViewModel account in Accounts)
			{
				int listId = TickerListIdFor(account);
				// If a list can't be found or created (id 0), this account is skipped, and the
				// same thing is tried again on the next sync.
				if (listId <= 0) continue;
				HashSet<string> wanted = new HashSet<string>(_robot.PositionsList
					.Where(p => p.Account != null && p.Account.Name == account.Name && p.Shares != 0m).Select(p => p.Symbol));
				if (TickerVerbose || TickerCustom)
					wanted.UnionWith(_robot.OrdersList.ToList().Where(o => o.Account != null && o.Account.Name == account.Name && o.IsLive && !string.IsNullOrEmpty(o.Symbol)).Select(o => o.Symbol));
				// Only push a change when the desired set actually differs from what we last set.
				if (_accountListSymbols.TryGetValue(listId, out HashSet<string> existing) && existing.SetEquals(wanted)) continue;
				_accountListSymbols[listId] = wanted;
				_symbolListsCache.SetAllSymbols(listId, wanted);
			}
			MarkStrayTickerLists();
			RefreshAllPositionsTickers();
		}

		/// <summary>The list's name on the server: "BP2 - " and the account's own PrivateName; a sim account
		/// uses its name, and the broker's code and account id stand in when no PrivateName is set.</summary>
		private static string TickerListName(AccountRowViewModel account)
		{
			if (account == null) return "";
			// Sim accounts are always named by Name, with no PrivateName and no broker fallback.
			if (account.IsSim) return "BP2 - " + account.Name;
			string privateName = account.Model?.PrivateName;
			// A PrivateName that equals Name is treated as unset, so that the list name doesn't
			// clash with the legacy name.
			bool haveName = !string.IsNullOrWhiteSpace(privateName) && privateName != account.Name;
			// The fallback name is built from the broker code (or "ACCT" when there is none) and
			// the account id.
			return "BP2 - " + (haveName ? privateName : (account.Model?.Broker?.InternalCode() ?? "ACCT") + "_" + account.UserAccountId);
		}

		/// <summary>The name used before PrivateName: a list found under it is renamed, not orphaned.</summary>
		private static string LegacyTickerListName(AccountRowViewModel account) => "BP2 - " + account?.Name;

		private static string TickerListKey(AccountRowViewModel account)
			=> (account?.Model?.Broker?.InternalCode() ?? "PAP") + "|" + (account?.UserAccountId ?? 0);

		/// <summary>The server list that holds this account's symbols: the one remembered for it, else one
		/// found by its name or its old name, else a new one. 0 when none could be had.</summary>
		private int TickerListIdFor(AccountRowViewModel account)
		{
			if (account == null) return 0;
			string key = TickerListKey(account);
			// Once a list id is cached for a key, it is returned without checking whether the list
			// still exists on the server.
			if (_accountSymbolListIds.TryGetValue(key, out int known)) return known;
			string wanted = TickerListName(account);
			List<SymbolListsCacheManager.SymbolListInfo> lists = _symbolListsCache.GetSymbolLists().ToList();
			int saved = SavedTickerListId(key);
			// The saved id is used first, but only if it still appears on the server and no other
			// account has claimed it.
			SymbolListsCacheManager.SymbolListInfo found = saved > 0 && !ClaimedTickerList(saved) ? lists.FirstOrDefault(l => l.Id == saved) : null;
			if (found == null)
				found = lists.FirstOrDefault(l => l.Id > 0 && l.Name == wanted && !ClaimedTickerList(l.Id))
					?? lists.FirstOrDefault(l => l.Id > 0 && l.Name == LegacyTickerListName(account) && !ClaimedTickerList(l.Id));
			int listId;
			if (found != null)
			{
				listId = found.Id;
				// A list found by its legacy name or its saved id is brought up to the current
				// name.
				if (found.Name != wanted)
				{
					_symbolListsCache.RenameList(listId, wanted);
					_robot?.Note("[Ticker] Symbol List " + listId + " renamed to \"" + wanted + "\"");
				}
			}
			else
			{
				listId = _symbolListsCache.CreateList(wanted);
				// On a failed create nothing is cached, so the next sync tries again.
				if (listId <= 0) return 0;
			}
			_accountSymbolListIds[key] = listId;
			RememberTickerListId(key, listId);
			return listId;
		}
	}
}
