/*
 * Runs the simulated accounts list (add, reset, delete), builds the option menus for pane groups,
 * adds manual positions and keeps a few layout settings. A reset of a deletable account confirms
 * on a card, then StartReset fills the _resetting, _resetName, _resetValue and _resetSince fields,
 * deletes the account and starts a 300 ms DispatcherTimer that ticks AccountGoneTick.
 * WaitForAccountToReturn swaps in a timer that ticks AccountBackTick. The one account that can't
 * be deleted is emptied instead: a paper_clear_account command goes to the server, and its reply
 * is handled on the UI thread, followed by a disconnect and reconnect. The pane menu is rebuilt
 * into a new Popup on every click, so its labels and ticks match the settings at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.SymbolPlus;
using CyleNia.XML;
using EvvoTia.AddPositionV2;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        #region The accounts list

        /// <summary>
        /// Opens the add-account card only while simulated trading is connected, and passes it the
        /// names of the current sim accounts. The account is created only when the card's confirm
        /// delegate runs.
        /// </summary>
        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null || !_robot.SimulatedTradingConnected)
                return;
            IBroker broker = _robot.GetSimulatedTrading;
            if (broker == null)
                return;
            List<string> existing = Accounts
                .Where(a => a != null && a.IsSim)
                .Select(a => a.Name)
                .ToList();
            AddAccountCard card = new AddAccountCard(existing);
            ShowAccountCard(card, delegate
            {
                // The connection is checked again at confirm time rather than reusing the broker
                // captured above, because it may have dropped while the card was open.
                IBroker current = _robot?.SimulatedTradingConnected == true ? _robot.GetSimulatedTrading : null;
                if (current == null)
                    return;
                current.AddAccount(card.AccountName, card.AccountValue);
            });
        }

        /// <summary>
        /// Works through its checks in order: the row allows a reset, sim trading is up, the
        /// optional refusal hook is silent, and then either the root-account path, the Money
        /// Machine guard or the one-reset-at-a-time guard applies. Only after all of these does the
        /// confirm card appear.
        /// </summary>
        private void ResetAccount_Click(object sender, RoutedEventArgs e)
        {
            AccountRowViewModel row = ((FrameworkElement)sender).DataContext as AccountRowViewModel;
            if (row == null || !row.CanReset)
                return;
            if (_robot == null || !_robot.SimulatedTradingConnected)
                return;
            IBroker broker = _robot.GetSimulatedTrading;
            if (broker == null)
                return;
            // Refusal is an optional hook: a null hook or a null answer lets the reset go on, and
            // any string is shown as the reason it was refused.
            string refusal = AccountResets.Refusal?.Invoke(row.Name);
            if (refusal != null)
            {
                TellAboutAccount(AccountCardSign.Info, AccountWords.ResetRefusedHead(row.Name), refusal);
                return;
            }
            // The root paper account can't be deleted, so it is cleared on the server instead.
            if (!row.CanDelete)
            {
                ResetRootPaperAccount(row);
                return;
            }
            // The same guards run again in StartReset, because a Money Machine session or another
            // reset can start while the confirm card is waiting.
            if (MachineTradesOn(row))
            {
                TellAboutAccount(AccountCardSign.Info, "Stop the Money Machine first", AccountWords.StopMachineBody(row.Name));
                return;
            }
            if (_resetting.HasValue)
            {
                TellAboutAccount(AccountCardSign.Info, "One reset at a time", AccountWords.StillResettingBody(_resetName));
                return;
            }
            // Worked out once here, so the figure shown on the card is the same one that
            // StartReset stores in _resetValue.
            int opening = OpeningBalance(row.Model);
            ShowAccountCard(
                AccountCard.Confirm(AccountWords.ResetHead(row.Name), AccountWords.ResetBody(opening),
                    AccountWords.WithCost(AccountWords.ResetNote(row.Name), row.Name), AccountWords.ResetLabel(row.Name)),
                delegate { StartReset(row, opening); });
        }

        /// <summary>
        /// True while a Money Machine session is auto trading on this account.
        /// </summary>
        private static bool MachineTradesOn(AccountRowViewModel row)
        {
            // Treats a missing engine or session list as "not trading". Sessions match on
            // UserAccountId, and null sessions or settings never match.
            List<MoneyMachineSessionClass> sessions = MoneyMachineEngineClass.Existing?.Sessions;
            if (sessions == null)
                return false;
            return sessions.Any(s => s?.AutoTradingRunning == true
                && s.MoneyMachineSettings?.UserAccountId == row.UserAccountId);
        }

        /// <summary>
        /// Runs from the confirm card, so it re-checks the connection and both guards before doing
        /// anything.
        /// </summary>
        private void StartReset(AccountRowViewModel row, int opening)
        {
            if (_robot == null || !_robot.SimulatedTradingConnected)
                return;
            IBroker broker = _robot.GetSimulatedTrading;
            if (broker == null)
                return;
            if (MachineTradesOn(row))
            {
                TellAboutAccount(AccountCardSign.Info, "Stop the Money Machine first", AccountWords.StopMachineBody(row.Name));
                return;
            }
            if (_resetting.HasValue)
            {
                TellAboutAccount(AccountCardSign.Info, "One reset at a time", AccountWords.StillResettingBody(_resetName));
                return;
            }
            // The reset state is set before DeleteAccount, so a second reset click made during the
            // delete is refused by the _resetting check.
            _resetting = row.UserAccountId;
            _resetName = row.Name;
            _resetValue = opening;
            _resetSince = DateTime.UtcNow;
            ResetNotice = "Account " + row.Name + " is being reset...";
            _robot.Note("[Accounts] Resetting " + row.Name + " - deleting it, then adding it back.");
            // Deleting is only the first half. The timer polls every 300 ms from here on, because
            // DeleteAccount does not report back to this code.
            broker.DeleteAccount(row.UserAccountId);
            WaitForAccountToGo();
        }

        /// <summary>
        /// Offers the server-side clear only when this is the sole sim account. With others
        /// present, it points the user to the back office and gives the count of those others.
        /// </summary>
        private void ResetRootPaperAccount(AccountRowViewModel row)
        {
            List<AccountRowViewModel> others = Accounts
                .Where(a => a != null && a.IsSim && a.UserAccountId != row.UserAccountId)
                .ToList();
            if (others.Count > 0)
            {
                TellAboutAccount(AccountCardSign.Info, "Reset it from the back office", AccountWords.BackOfficeBody(row.Name, others.Count));
                return;
            }
            ShowAccountCard(
                AccountCard.Confirm(AccountWords.ResetHead(row.Name), AccountWords.ResetOnlyBody,
                    AccountWords.WithCost(null, row.Name), AccountWords.ResetLabel(row.Name)),
                delegate { ClearRootPaperAccount(row); });
        }

        /// <summary>
        /// Counts the other sim accounts again, because one may have been added while the confirm
        /// card was open. In that case it falls back to ResetRootPaperAccount, which shows the
        /// back-office card instead.
        /// </summary>
        private void ClearRootPaperAccount(AccountRowViewModel row)
        {
            if (_robot == null || !_robot.SimulatedTradingConnected)
                return;
            if (Accounts.Any(a => a != null && a.IsSim && a.UserAccountId != row.UserAccountId))
            {
                ResetRootPaperAccount(row);
                return;
            }
            // Holds the account for AccountClearReplied, which reads this field and sets it back
            // to null.
            _clearing = row.Model;
            _robot.Note("[Accounts] Clearing " + row.Name + " on the server.");
            _robot.ConnectionMaster.SendManager.SendMessage(
                TalkWithServer.CreateMessage("command", "paper_command", "subcommand", "paper_clear_account"),
                AccountClearReplied, false, null, null);
        }

        /// <summary>
        /// Reads the type of the first node in the reply. A null body or a parse error leaves type
        /// empty, and the user is then told there was no answer. The work that follows is queued on
        /// the Dispatcher, because it touches the view and the robot.
        /// </summary>
        private void AccountClearReplied(byte[] body, object clientId)
        {
            Account account = _clearing;
            _clearing = null;
            string type = "";
            try
            {
                if (body != null)
                    type = XmlHelper.Property(XmlHelper.Node(XmlHelper.Get(body), 0), "type", "");
            }
            catch (Exception)
            {
            }
            Dispatcher.BeginInvoke(new Action(delegate
            {
                string name = account?.Name ?? "the account";
                // Only "account_clear" counts as success. An empty type is logged as "- no
                // answer."; a type such as "error" is logged as "- it said error.".
                if ("account_clear" != type)
                {
                    _robot?.Note("[Accounts] The server would not clear " + name
                        + (string.IsNullOrEmpty(type) ? " - no answer." : " - it said " + type + "."));
                    TellAboutAccount(AccountCardSign.Warning, AccountWords.NotResetHead(account?.Name), AccountWords.ServerRefusedBody(type));
                    return;
                }
                // Drops the robot's copy of the account, records an Emptied reset and forgets the
                // account's play-log entries by name.
                _robot?.ForgetAccount(account);
                AccountResets.Record(new Action<string>(_robot.Note), AccountResetKind.Emptied, name, null, DateTime.UtcNow);
                EvvoTia.MoneyMachine.TimoPlayLog.ForgetAccount(name);
                IBroker broker = _robot?.GetSimulatedTrading;
                if (broker == null)
                    return;
                // Reconnect so the emptied account is read back fresh.
                try
                {
                    broker.Disconnect();
                }
                catch (Exception)
                {
                }
                try
                {
                    _robot?.BeginConnect(broker);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// ResetInProgress is worked out from this field, so both change notices are raised
        /// together, and neither is raised when the value is the same.
        /// </summary>
        public string ResetNotice
        {
            get { return _resetNotice; }
            private set
            {
                if (_resetNotice == value)
                    return;
                _resetNotice = value;
                OnPropertyChanged("ResetNotice");
                OnPropertyChanged("ResetInProgress");
            }
        }

        /// <summary>
        /// True whenever the notice text is non-empty, so setting ResetNotice to null or "" ends
        /// the in-progress state.
        /// </summary>
        public bool ResetInProgress
        {
            get { return !string.IsNullOrEmpty(_resetNotice); }
        }

        /// <summary>
        /// What the account started with: its value less what it has made or lost, else its value, else
        /// the default paper balance.
        /// </summary>
        private static int OpeningBalance(Account account)
        {
            if (account == null)
                return DefaultPaperBalance;
            // Example: value 105,000, realized +3,000 and unrealized +2,000 give 100,000. If
            // losses are counted back wrongly, for example value 500 with realized -800, the
            // result (1,300) can still pass; a result below 1, such as value 500 with realized
            // +800 (giving -300), falls back to the value 500. Math.Round rounds halves to even by
            // default.
            double opening = account.AccountValue - account.RealizedProfit - account.UnrealizedProfit;
            if (opening >= 1d)
                return (int)Math.Round(opening);
            if (account.AccountValue >= 1d)
                return (int)Math.Round(account.AccountValue);
            return DefaultPaperBalance;
        }

        private void WaitForAccountToGo()
        {
            // Stops any earlier timer before replacing it, so only one reset timer ever ticks.
            _resetTimer?.Stop();
            _resetTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _resetTimer.Tick += AccountGoneTick;
            _resetTimer.Start();
        }

        private void WaitForAccountToReturn()
        {
            // The name, value and start time are captured when this is called, so AccountBackTick
            // sees them even if the fields change later. This start time is separate from
            // _resetSince.
            string name = _resetName;
            int value = _resetValue;
            DateTime since = DateTime.UtcNow;
            _resetTimer?.Stop();
            _resetTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _resetTimer.Tick += (s, e) => AccountBackTick(name, value, since);
            _resetTimer.Start();
        }

        /// <summary>
        /// Only rows with CanDelete are offered. The broker is fetched again when the user
        /// confirms, and deletion happens only if sim trading is still connected at that point.
        /// </summary>
        private void DeleteAccount_Click(object sender, RoutedEventArgs e)
        {
            AccountRowViewModel row = ((FrameworkElement)sender).DataContext as AccountRowViewModel;
            if (row == null || !row.CanDelete)
                return;
            if (_robot == null || !_robot.SimulatedTradingConnected)
                return;
            IBroker broker = _robot.GetSimulatedTrading;
            if (broker == null)
                return;
            ShowAccountCard(
                AccountCard.Confirm(AccountWords.DeleteHead(row.Name),
                    "The account and everything on it are deleted. This can't be undone.", null,
                    AccountWords.DeleteLabel(row.Name)),
                delegate
                {
                    IBroker current = _robot?.SimulatedTradingConnected == true ? _robot.GetSimulatedTrading : null;
                    if (current == null)
                        return;
                    current.DeleteAccount(row.UserAccountId);
                });
        }
        #endregion

        #region Pane menus

        /// <summary>
        /// These five pane kinds get menu rows of their own above the shared rows.
        /// </summary>
        private static bool PaneHasContentActions(PaneInstance instance)
        {
            return instance != null
                && (instance.Kind == PaneKind.Positions
                    || instance.Kind == PaneKind.EquityCurve
                    || instance.Kind == PaneKind.PnlDetail
                    || instance.Kind == PaneKind.FocusChart
                    || instance.Kind == PaneKind.Strategies);
        }

        /// <summary>
        /// Picks the rows by pane kind. Focus chart and strategies hand off and return without
        /// adding a separator here. Equity curve and P&amp;L detail get the premarket row, plus
        /// alert rows for the equity curve only. Every other kind that passed the check is
        /// Positions and gets the rows below.
        /// </summary>
        private void AppendPaneContentActions(StackPanel list, Popup popup, PaneInstance instance)
        {
            if (!PaneHasContentActions(instance))
                return;
            if (instance.Kind == PaneKind.FocusChart)
            {
                AppendFocusChartActions(list, popup, instance);
                return;
            }
            if (instance.Kind == PaneKind.Strategies)
            {
                AppendStrategiesActions(list, popup);
                return;
            }
            if (instance.Kind == PaneKind.EquityCurve || instance.Kind == PaneKind.PnlDetail)
            {
                bool equity = instance.Kind == PaneKind.EquityCurve;
                EquityCurvePane curve;
                // A null InstanceId is looked up as "". A missing curve leaves curve null, and the
                // saved setting is used in its place.
                _equityCurves.TryGetValue(instance.InstanceId ?? "", out curve);
                BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
                // The P&L detail pane always reads the saved setting, never a live curve.
                bool on = equity
                    ? (curve == null ? settings.EquityCurveShowPremarket : curve.ShowPremarket)
                    : settings.PnlDetailShowPremarket;
                Button premarket = new Button
                {
                    Content = (on ? "✓  " : "     ") + "Show Premarket",
                    Style = (Style)FindResource("MenuRow"),
                    ToolTip = "Keep the premarket on this chart after the 9:30 ET open"
                };
                // Passes the state the label was built from, so the toggle flips what the user
                // saw.
                premarket.Click += (s, e) => ToggleShowPremarket(popup, equity, curve, settings, on);
                list.Children.Add(premarket);
                if (equity)
                {
                    Button alert = new Button
                    {
                        Content = EquityAlertMenuLabel(),
                        Style = (Style)FindResource("MenuRow"),
                        ToolTip = "Tell me when P&L crosses a level. Watches the measure and accounts the curve is on now, and only while ver2 is open."
                    };
                    alert.Click += (s, e) => OpenEquityAlert(popup, curve);
                    list.Children.Add(alert);
                    // Clear alert is listed only while an alert is saved.
                    if (settings.EquityAlertSet)
                    {
                        Button clear = new Button { Content = "Clear alert", Style = (Style)FindResource("MenuRow") };
                        clear.Click += (s, e) => ClearEquityAlert(popup);
                        list.Children.Add(clear);
                    }
                }
                list.Children.Add(new Separator());
                return;
            }

            // Enabled only while SimulatedTradingConnected on this view is true, through a
            // binding, so the row greys out without the menu being rebuilt.
            Button addPosition = new Button { Content = "Add Manual Position…", Style = (Style)FindResource("MenuRow") };
            addPosition.SetBinding(UIElement.IsEnabledProperty, new Binding("SimulatedTradingConnected") { Source = this });
            addPosition.Click += (s, e) => AddManualPositionFromMenu(popup, instance);
            list.Children.Add(addPosition);
            ExtraPositionsPane pane;
            // The view, rapid bar, cents, symbol layout and race rows need the pane object.
            // Without it, only Add Manual Position and the closing separator are shown.
            if (_extraPositionsPanes.TryGetValue(instance.InstanceId, out pane))
            {
                AddPositionsViewRow(list, popup, pane, "View as Table", PositionsView.Table, "Every figure, compared column by column");
                AddPositionsViewRow(list, popup, pane, "View as Cards", PositionsView.Cards, "One position at a time, read at a glance");
                AddPositionsViewRow(list, popup, pane, "View as Tiles", PositionsView.Tiles, "Fewer figures, larger - for watching rather than working");
                AddPositionsViewRow(list, popup, pane, "View as Bars", PositionsView.Bars, "Every position against the others - the longest bar is the one that matters");
                list.Children.Add(new Separator());
                Button rapid = new Button
                {
                    Content = pane.RapidVisible ? "Hide Rapid Bar" : "Show Rapid Bar",
                    Style = (Style)FindResource("MenuRow")
                };
                rapid.Click += (s, e) => ToggleRapidBar(popup, pane);
                list.Children.Add(rapid);
                Button cents = new Button
                {
                    Content = (MoneyConverter.ShowCents ? "✓  " : "     ") + "Show Cents",
                    Style = (Style)FindResource("MenuRow"),
                    ToolTip = "Money with cents (+$1,234.56), or rounded to whole dollars (+$1,235)"
                };
                cents.Click += (s, e) => ToggleShowCents(popup);
                list.Children.Add(cents);
                list.Children.Add(new Separator());
                // Adds one row for each layout choice, with that choice's label and tooltip.
                foreach (var (layout, label, tip) in PositionsSymbolCell.Choices)
                    AddSymbolLayoutRow(list, popup, label, layout, tip);
                // The race row exists only when the Next-Gen Stock Race hook has been set.
                if (GuiEnvironment.OpenNextGenStockRaceOn != null)
                {
                    list.Children.Add(new Separator());
                    Button race = new Button
                    {
                        Content = "Launch Stock Race (Next-Gen)",
                        Style = (Style)FindResource("MenuRow"),
                        ToolTip = "Race this tab's open positions against each other, from the moment the race starts"
                    };
                    race.Click += (s, e) => RaceThisTabFromMenu(popup, pane);
                    list.Children.Add(race);
                }
            }
            // Separates the content rows from the pop-out and Add Tab rows that
            // BuildGroupActionsButton appends.
            list.Children.Add(new Separator());
        }

        /// <summary>
        /// Races the distinct, non-blank symbols of the pane's positions. With none, a message box
        /// is shown instead. The title is "Positions" for a blank label or "All accounts", and
        /// otherwise the label plus " Positions", for example "Main Positions".
        /// </summary>
        private void RaceThisTab(ExtraPositionsPane pane)
        {
            Action<IEnumerable<string>, string, System.Windows.Forms.Form> openRace = GuiEnvironment.OpenNextGenStockRaceOn;
            if (openRace == null || pane == null)
                return;
            List<string> symbols = pane.Positions
                .Select(row => row.Symbol)
                .Where(symbol => !string.IsNullOrWhiteSpace(symbol))
                .Distinct()
                .ToList();
            if (symbols.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(OwnerWindow, "There are no open positions on this tab to race.", "Stock Race");
                return;
            }
            string accountLabel = pane.AccountLabel;
            string title = string.IsNullOrWhiteSpace(accountLabel) || "All accounts" == accountLabel
                ? "Positions"
                : accountLabel + " Positions";
            openRace(symbols, title, OwnerWindow);
            // The note gives a singular or plural count, for example "1 symbol" or "4 symbols".
            _robot?.Note("[Race] launched \"Stock Race - " + title + "\" from the "
                + (string.IsNullOrWhiteSpace(accountLabel) ? "Positions" : accountLabel) + " tab, "
                + symbols.Count + (1 == symbols.Count ? " symbol" : " symbols"));
        }

        /// <summary>
        /// Read from the saved setting on every access, so nothing caches the layout.
        /// </summary>
        private SymbolPlusLayout SymbolLayout
        {
            get { return PositionsSymbolCell.FromSetting(BrokeragePlusV2Settings.Instance.PositionsSymbolLayout); }
        }

        /// <summary>
        /// Saves first, then rebuilds the symbol cells of every positions grid.
        /// </summary>
        private void SetSymbolLayout(SymbolPlusLayout layout)
        {
            BrokeragePlusV2Settings.Instance.PositionsSymbolLayout = PositionsSymbolCell.ToSetting(layout);
            BrokeragePlusV2Settings.Instance.Save();
            ApplySymbolLayout();
        }

        /// <summary>
        /// Looks up the converters once, then updates the open and closed grids of every positions
        /// pane. Only a first column that is a DataGridTemplateColumn is given the new cell
        /// template and minimum width. Row height is set either way.
        /// </summary>
        private void ApplySymbolLayout()
        {
            SymbolPlusLayout layout = SymbolLayout;
            IValueConverter logoFallback = (IValueConverter)FindResource("SymbolLogoFallback");
            IValueConverter logoBrush = (IValueConverter)FindResource("SymbolLogoBrush");
            IValueConverter pnlBrush = (IValueConverter)FindResource("PnLBrush");
            IValueConverter money = (IValueConverter)FindResource("Money");
            foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
            {
                foreach (DataGrid grid in new DataGrid[] { pane.Grid, pane.ClosedGrid })
                {
                    if (grid == null)
                        continue;
                    grid.RowHeight = PositionsRowHeight();
                    DataGridTemplateColumn symbolColumn = grid.Columns.FirstOrDefault() as DataGridTemplateColumn;
                    if (symbolColumn != null)
                    {
                        symbolColumn.CellTemplate = PositionsSymbolCell.Template(layout, logoFallback, logoBrush, CompactMoneyFor(grid, money), pnlBrush);
                        symbolColumn.MinWidth = PositionsSymbolCell.MinWidth(layout);
                    }
                }
            }
            // Column fits are worked out again, because the symbol column's width and the row
            // height may have changed.
            ResetColumnFits();
        }

        /// <summary>
        /// Each click builds a new popup for whichever pane is active in the group at that moment.
        /// StaysOpen false closes it when the user clicks elsewhere.
        /// </summary>
        private Button BuildGroupActionsButton(PaneGroup group)
        {
            Button button = new Button
            {
                Content = "⋯",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Style = (Style)FindResource("HeaderGlyphButton"),
                Height = 28,
                Padding = new Thickness(10, 0, 10, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                ToolTip = "Panel options"
            };
            button.Click += (s, e) =>
            {
                Popup popup = new Popup
                {
                    PlacementTarget = button,
                    Placement = PlacementMode.Bottom,
                    StaysOpen = false,
                    AllowsTransparency = true
                };
                StackPanel list = new StackPanel();
                AppendPaneContentActions(list, popup, group.Active);
                if (CanPopOut(group.Active))
                    list.Children.Add(MakePopOutRow(popup, group.Active, group));
                Button addTab = new Button { Content = "Add Tab", Style = (Style)FindResource("MenuRow") };
                // Closes this popup before opening the add-pane menu, which is anchored to the
                // same button.
                addTab.Click += (s2, e2) =>
                {
                    popup.IsOpen = false;
                    ShowAddPaneMenu(button, group);
                };
                list.Children.Add(addTab);
                ExtraPositionsPane positionsPane = PositionsPaneOf(group);
                if (positionsPane != null)
                {
                    // The Money Machine row appears only when at least one position is
                    // unprotected, for example "Manage 3 by Money Machine (selected)" when some
                    // rows are selected.
                    int unprotected = UnprotectedPositions(positionsPane).Count;
                    if (unprotected > 0)
                    {
                        Button manage = new Button
                        {
                            Content = "Manage " + unprotected + " by Money Machine"
                                + (SelectedPositionsIn(positionsPane).Count > 0 ? " (selected)" : ""),
                            Style = (Style)FindResource("MenuRow"),
                            ToolTip = "Place a real protective stop on every open position that has none, using the Money Machine panel's settings"
                        };
                        manage.Click += (s2, e2) =>
                        {
                            popup.IsOpen = false;
                            ManageByMoneyMachine(positionsPane);
                        };
                        list.Children.Add(manage);
                    }
                }
                Border border = new Border
                {
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(4),
                    MinWidth = 150,
                    Child = list
                };
                // Resource references rather than fixed brushes, so a change of theme recolours an
                // open popup.
                border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
                border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                popup.Child = border;
                popup.IsOpen = true;
            };
            return button;
        }
        #endregion

        #region Positions

        /// <summary>
        /// A null instance means no pane, and the window's account filter is used. Only sim
        /// accounts are offered, and a null result means the dialog was cancelled.
        /// </summary>
        private void AddPositionFor(PaneInstance instance)
        {
            if (_robot == null || !_robot.SimulatedTradingConnected)
                return;
            List<AccountRowViewModel> simulated = Accounts.Where(a => a.IsSim).ToList();
            if (simulated.Count == 0)
                return;
            AddPositionResult result = AddPositionDialog.Show(
                simulated.Select(a => a.Model).ToList(),
                PositionsFilterAccounts(instance, simulated),
                OwnerWindow);
            if (result != null)
            {
                Account account = result.Account;
                // Only paper accounts take a manual position.
                if (account != null && account.Broker != null && account.Broker.GetType().Name == "PaperManager")
                    account.Broker.AddPosition(account, result.Symbol, result.EntryPrice, result.EntryDate, result.IsLong, result.Shares);
            }
        }

        private void AddPosition_Click(object sender, RoutedEventArgs e)
        {
            AddPositionFor(null);
        }

        /// <summary>
        /// The simulated accounts the pane (or, without one, the window's account filter) is limited to;
        /// null when it shows them all.
        /// </summary>
        private List<Account> PositionsFilterAccounts(PaneInstance instance, List<AccountRowViewModel> simulated)
        {
            // Inside a known positions pane, the pane's own scope is used. Otherwise the window
            // filter counts as "all" when there are no accounts, none are selected or every one is
            // selected. Example: three accounts with one selected gives a set holding that one
            // name.
            HashSet<string> scoped;
            ExtraPositionsPane pane;
            if (instance != null && _extraPositionsPanes.TryGetValue(instance.InstanceId, out pane))
            {
                scoped = EffectiveAccounts(pane);
            }
            else
            {
                List<AccountRowViewModel> selected = Accounts.Where(a => a.IsFilterSelected).ToList();
                bool all = Accounts.Count == 0 || selected.Count == 0 || selected.Count == Accounts.Count;
                scoped = all ? null : new HashSet<string>(selected.Select(a => a.Name));
            }
            // A null scope means no limit. Otherwise the sim accounts are matched to the scope by
            // name.
            if (scoped == null)
                return null;
            return simulated.Where(a => scoped.Contains(a.Name)).Select(a => a.Model).ToList();
        }
        #endregion

        #region Layout settings

        private void ApplySavedColumnWidths()
        {
            ApplySavedWidths(AccountsColumnsForWidth(), BrokeragePlusV2Settings.Instance.AccountsColumnWidths);
        }

        /// <summary>
        /// Expects comma-separated widths in invariant culture, one per column, for example
        /// "120,80.5,60" for three columns. A count mismatch ignores the whole string. An entry
        /// that does not parse, or is zero or less, keeps that column's current width. Widths are
        /// star units when fill sizing is on, and pixels otherwise.
        /// </summary>
        private void ApplySavedWidths(DataGridColumn[] columns, string saved)
        {
            if (string.IsNullOrEmpty(saved))
                return;
            string[] widths = saved.Split(',');
            if (widths.Length != columns.Length)
                return;
            for (int i = 0; i < columns.Length; i++)
            {
                double width;
                if (double.TryParse(widths[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out width) && width > 0)
                    columns[i].Width = new DataGridLength(width, _columnSizingFill ? DataGridLengthUnitType.Star : DataGridLengthUnitType.Pixel);
            }
        }

        /// <summary>
        /// Applies the shading at once and then saves the choice.
        /// </summary>
        private void StripedRows_Click(object sender, RoutedEventArgs e)
        {
            _rowShadingStriped = stripedRowsSwitch.IsChecked.GetValueOrDefault();
            ApplyRowShading();
            BrokeragePlusV2Settings.Instance.RowShadingStriped = _rowShadingStriped;
            BrokeragePlusV2Settings.Instance.Save();
        }

        /// <summary>
        /// Sparklines are refreshed after the hero bar is shown or hidden, then the choice is
        /// saved.
        /// </summary>
        private void HeroSwitch_Click(object sender, RoutedEventArgs e)
        {
            bool visible = heroSwitch.IsChecked.GetValueOrDefault();
            heroBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            BrokeragePlusV2Settings.Instance.HeroVisible = visible;
            BrokeragePlusV2Settings.Instance.Save();
            RefreshSparklines();
        }
        #endregion
    }
}
