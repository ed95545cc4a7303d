/*
 * Builds the strategy menus (the popup's grouped action buttons and the per-row context menu) and
 * handles what they trigger: the strategy builder overlay, editing and sharing alert configs,
 * switching strategies on, deleting them, importing them from files or cloud items, and opening an
 * alert window with matching OddsMaker settings. The builder's lifecycle shares state across
 * calls: OpenStrategyBuilder records the strategy, whether it is new and a snapshot of its alert
 * config, then stops its alerts. StrategyBuilderSaved or StrategyBuilderCancelled later reads that
 * state and restarts the alerts through RestartStrategyAlerts. Hook flags make sure builder and
 * collaborate events are subscribed only once. The last region builds the wave-style preset
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        #region Strategy builder

        /// <summary>
        /// The popup's actions - switching the selection on or off, stopping every
        /// strategy, resetting today's counts (the selection's, else every row's),
        /// adding strategies, and selecting or deleting rows.
        /// </summary>
        private void AppendStrategiesActions(StackPanel list, Popup popup)
        {
            // The selection is read once, when the popup is built, and only decides which buttons
            // show and how they are labelled; the switch on and off actions read the selection
            // again when clicked.
            var selected = SelectedStrategies();
            int off = selected.Count(s => !s.TradingEnabled), on = selected.Count(s => s.TradingEnabled);
            // Is 0 when there is no robot or runner, so Stop All is hidden in that case.
            int enabled = _robot?.StrategyRunner?.EnabledCount ?? 0;
            bool anyRows = _strategyRows.Count > 0;

            // Each inner list is one group of buttons; the groups are later laid out with
            // separators between them, and empty groups are skipped.
            var groups = new List<List<Button>>();
            List<Button> group = null;
            // AddButton appends to whichever group AddGroup created last, so AddGroup must run
            // before the first AddButton, since group starts out null.
            void AddGroup()
            {
                group = new List<Button>();
                groups.Add(group);
            }
            void AddButton(string text, Action action, string tip = null)
            {
                var button = new Button
                {
                    Content = text,
                    Style = TryFindResource("GridMenuItemButton") as Style,
                    Focusable = true
                };
                if (tip != null)
                    button.ToolTip = tip;
                // The popup is closed first, and the action runs after that.
                button.Click += (sender, arguments) => { popup.IsOpen = false; action();};
                group.Add(button);
            }
            AddGroup();
            // The label counts the selected strategies that are off, so three gives "Switch On 3
            // Selected..." and one gives "Switch On Selected...".
            if (off > 0)
                AddButton(off > 1 ? $"Switch On {off} Selected..." : "Switch On Selected...",
                    () => SwitchOn(SelectedStrategies()), "They place orders by themselves when their alerts fire (TI Simulated Trading only)");
            if (on > 0)
                AddButton(on > 1 ? $"Switch Off {on} Selected" : "Switch Off Selected",
                    () => SelectedStrategies().Where(s => s.TradingEnabled).ToList().ForEach(s => s.TradingEnabled = false));
            if (enabled > 0)
                AddButton("Stop All Strategies",
                    () => _robot.StrategyRunner.StopAll(), "Switch every strategy off");

            // Uses the selected strategies if there are any, else every row's, and keeps only
            // those with trades today or sent orders; the click resets this captured list, not the
            // selection at click time.
            var countedToday = (selected.Count > 0 ? selected : _strategyRows.Select(r => r.Strategy))
                .Where(s => s.TradesSoFarToday > 0 || s.SentOrders.Count > 0).ToList();
            if (countedToday.Count > 0)
                AddButton(selected.Count > 0 ? "Reset Today's Counts (Selected)" : "Reset Today's Counts",
                    () => countedToday.ForEach(s => s.ResetForNewDay()),
                    "Trades today, the daily maximum and one-trade-per-symbol start again");

            AddGroup();
            AddButton("New Strategy...", NewStrategy);
            AddButton("Import from Classic Layout...", ImportClassicStrategies,
                "Copy the strategies saved in a classic Brokerage Plus layout (.LTI / .WTI) into ver2");
            AddButton("Load from Cloud...", LoadStrategiesFromCloud,
                "Make strategies from the alert windows (with OddsMaker settings) in a cloud link");
            AddGroup();
            // Hidden when there are no rows or when every row is already selected.
            if (anyRows && selected.Count < _strategyRows.Count)
                AddButton("Select All", () => _strategiesGrid.SelectAll());
            // Both this condition and the next one hold only when the rows mix long and short
            // strategies, so Select Long and Select Short always appear together.
            if (_strategyRows.Any(r => r.IsLong) && _strategyRows.Any(r => !r.IsLong))
                AddButton("Select Long", () => SelectStrategies(true));
            if (_strategyRows.Any(r => !r.IsLong) && _strategyRows.Any(r => r.IsLong))
                AddButton("Select Short", () => SelectStrategies(false));
            if (selected.Count > 0)
                AddButton(selected.Count > 1 ? $"Delete {selected.Count} Selected..." : "Delete Selected...",
                    () => DeleteSelectedStrategies());

            // A separator goes before a group only when the list already has children, so one also
            // comes before the first group if the caller added items earlier; a final separator
            // always closes the list.
            foreach (var g in groups.Where(g => g.Count > 0))
            {
                if (list.Children.Count > 0)
                    list.Children.Add(new Separator());
                foreach (var button in g)
                    list.Children.Add(button);
            }
            list.Children.Add(new Separator());
        }

        /// <summary>
        /// Replaces the current selection with every row on the requested side.
        /// </summary>
        private void SelectStrategies(bool longSide)
        {
            _strategiesGrid.SelectedItems.Clear();
            foreach (var row in _strategyRows.Where(r => r.IsLong == longSide))
                _strategiesGrid.SelectedItems.Add(row);
        }

        /// <summary>
        /// With a null row, only the New and Load items are shown. With a row, that row's strategy
        /// actions come first, followed by a separator.
        /// </summary>
        private void ShowStrategyMenu(StrategyRowViewModel row)
        {
            var popup = new Popup
            {
                PlacementTarget = _strategiesGrid,
                Placement = PlacementMode.MousePoint,
                StaysOpen = false,
                AllowsTransparency = true
            };
            var list = new StackPanel();
            // When close is true the popup shuts before the action runs; every call below passes
            // true.
            void AddItem(string text, Action action, bool close)
            {
                var button = new Button
                {
                    Content = text,
                    Style = TryFindResource("GridMenuItemButton") as Style
                };
                button.Click += (sender, arguments) =>
                {
                    if (close)
                        popup.IsOpen = false;
                    action();
                };
                list.Children.Add(button);
            }

            if (row != null)
            {
                var strategy = row.Strategy;
                // Switching off takes effect at once, but switching on goes through SwitchOn and
                // its confirmation.
                if (strategy.TradingEnabled)
                    AddItem("Switch Off", () => strategy.TradingEnabled = false, close: true);
                else
                    AddItem("Switch On...", () => SwitchOn(new List<TradingStrategy> { strategy }), close: true);
                AddItem("Edit Strategy...", () => EditStrategy(strategy), close: true);
                AddItem("Delete Strategy...", () => DeleteStrategies(new List<TradingStrategy> { strategy }), close: true);
                // Shown only when there is something to reset: trades today or sent orders.
                if (strategy.TradesSoFarToday > 0 || strategy.SentOrders.Count > 0)
                    AddItem("Reset Today's Counts", () => strategy.ResetForNewDay(), close: true);
                AddItem("Save Strategy as Default", () => SaveAsDefaultStrategy(strategy),
                    close: true);
                // Shown only when the strategy has main alerts to open.
                if (strategy.MainAlerts != null)
                    AddItem("Go To Alert Window", () => GoToAlertWindow(strategy), close: true);
                list.Children.Add(new Separator());
            }
            AddItem("New Strategy...", NewStrategy, close: true);
            AddItem("Load from Cloud...", LoadStrategiesFromCloud, close: true);

            var border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                MinWidth = 170,
                Child = list
            };
            // Resource references rather than fixed brushes, so the border follows changes to
            // these theme resources.
            border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            popup.Child = border;
            popup.IsOpen = true;
        }

        private void NewStrategy()
        {
            if (Store == null || _robot?.ConnectionMaster == null) return;
            // Starts from the store's template when it gives one, else from a new strategy on the
            // connection.
            var strategy = Store.NewFromTemplate() ?? new TradingStrategy(_robot.ConnectionMaster);
            OpenStrategyBuilder(strategy, isNew: true);
        }

        private void OpenStrategyBuilder(TradingStrategy strategy, bool isNew)
        {
            if (strategy == null || _robot == null) return;
            // These three fields are read when the builder closes: _builderStrategy by Cancelled,
            // _builderIsNew by Saved, and _builderConfig by RestartStrategyAlerts.
            _builderStrategy = strategy;
            _builderIsNew = isNew;
            // Subscribes once; without the flag, each opening would add another handler, and one
            // save would run StrategyBuilderSaved several times.
            if (!_builderHooked)
            {
                _builderHooked = true;
                strategyBuilder.Saved += StrategyBuilderSaved;
                strategyBuilder.Cancelled += StrategyBuilderCancelled;
            }
            // Reassigned on every opening so the callbacks act on the strategy now being edited.
            strategyBuilder.ConfigureRequested = () => ConfigureStrategyAlerts(strategy);
            strategyBuilder.CollaborateRequested = () => CollaborateStrategyAlerts(strategy);
            // Snapshot of the config before editing, with "" when there are no alerts;
            // RestartStrategyAlerts compares against it.
            _builderConfig = strategy.MainAlerts?.Config ?? "";
            // Stopped while the builder is open; restarted when it closes.
            strategy.MainAlerts?.Stop();
            strategyBuilder.Load(strategy, _robot.AccountsList.ToList(), isNew);
            strategyBuilderOverlay.Visibility = Visibility.Visible;
        }

        // The alert configuration editor on the strategy's alert config: a saved
        // config replaces the strategy's alerts, kept stopped while the builder is open.
        private void ConfigureStrategyAlerts(TradingStrategy strategy)
        {
            if (_robot?.ConnectionMaster == null) return;
            // Opens the alerts configuration editor on the strategy's current config; a cancel
            // leaves the strategy untouched.
            var dialog = ConfigWindowWrapper.DefaultFactory(CyleNia.TIProData.Configuration.ConfigurationType.Alerts,
                _robot.ConnectionMaster);
            dialog.InitialConfig = strategy.MainAlerts?.Config ?? "";
            dialog.ShowIt();
            if (dialog.Canceled) return;
            // The dialog's config string goes through MakeConfigStringEdits before it is used.
            string newConfig = TradingStrategy.MakeConfigStringEdits(dialog.Strategy.MakeConfigString());
            // The old alerts are stopped and replaced, and the new ones are stopped too so they
            // stay idle until the builder closes and RestartStrategyAlerts starts them.
            strategy.MainAlerts?.Stop();
            strategy.MainAlerts = _robot.ConnectionMaster.StreamingAlertsManager.GetAlerts(newConfig, false);
            strategy.MainAlerts?.Stop();
            strategyBuilder.RefreshSignalSummary();
        }

        // Sharing and importing the strategy's alerts in the collaborate panel.
        private void CollaborateStrategyAlerts(TradingStrategy strategy)
        {
            if (_robot?.ConnectionMaster == null) return;
            HookCollaborate();
            // An import is applied to _builderStrategy as it is when the import happens, not to
            // the strategy passed here.
            _collaborateImport = config => AdoptSharedAlert(_builderStrategy, config);
            collaborate.ShareRequested = () => ShareStrategyAlerts(strategy);
            // RefreshPreview is handed to Warm as a callback.
            AlertConfigSummary.Warm(_robot.ConnectionMaster, () => collaborate.RefreshPreview());
            collaborate.Show(strategy.Name ?? "", strategy.MainAlerts?.Config ?? "");
            collaborateOverlay.Visibility = Visibility.Visible;
        }

        private void HookCollaborate()
        {
            // The Imported and Closed handlers are attached only once; later calls just swap
            // _collaborateImport and ShareRequested.
            if (_collaborateHooked) return;
            _collaborateHooked = true;
            collaborate.Imported += config => _collaborateImport?.Invoke(config);
            collaborate.Closed += () => collaborateOverlay.Visibility = Visibility.Collapsed;
        }

        private void AdoptSharedAlert(TradingStrategy strategy, string config)
        {
            // The overlay closes even when the import is then ignored for a missing strategy,
            // connection or config.
            collaborateOverlay.Visibility = Visibility.Collapsed;
            if (strategy == null || _robot?.ConnectionMaster == null || string.IsNullOrWhiteSpace(config))
                return;
            // The same stop, replace and stop order as ConfigureStrategyAlerts, which keeps the
            // new alerts idle while the builder is open.
            strategy.MainAlerts?.Stop();
            strategy.MainAlerts = _robot.ConnectionMaster.StreamingAlertsManager.GetAlerts(config, false);
            strategy.MainAlerts?.Stop();
            // The window name taken from the config only fills the name box if the user has left
            // it empty.
            strategyBuilder.SetNameIfEmpty(GuiEnvironment.GetWindowName(config));
            strategyBuilder.RefreshSignalSummary();
        }

        private void ShareStrategyAlerts(TradingStrategy strategy)
        {
            if (_robot?.ConnectionMaster == null) return;
            string config = strategy?.MainAlerts?.Config ?? "";
            // With no alerts there is nothing to share, and no form is shown.
            if (string.IsNullOrEmpty(config)) return;
            var form = new CyleNia.TIProGUI.CollaborateForm
            {
                ConfigString = config,
                ShowWarning = CyleNia.TIProGUI.HandlesStrategyUtils.StrategyConfigContainsPrivateList(
                    config, CyleNia.TIProGUI.GuiEnvironment.GetSymbolListsCacheManager(_robot.ConnectionMaster)?.GetSymbolLists())
            };
            if (form.ShowDialog(OwnerWindow) != System.Windows.Forms.DialogResult.OK) return;
            // After OK, the edited config becomes the strategy's alerts through the same path as
            // an import.
            AdoptSharedAlert(strategy, TradingStrategy.MakeConfigStringEdits(form.ConfigString));
        }
        private void StrategyBuilderSaved(TradingStrategy strategy)
        {
            strategyBuilderOverlay.Visibility = Visibility.Collapsed;
            // The account is matched by name; when nothing matches, the strategy keeps the account
            // it had.
            var account = _robot?.AccountsList?.FirstOrDefault(a => a.Name == strategyBuilder.SelectedAccountName);
            if (account != null)
                strategy.Account = account;
            // The alerts restart before the strategy is added to or updated in the store.
            RestartStrategyAlerts(strategy);
            if (_builderIsNew)
            {
                // Only a new strategy gets a fresh Id and is added; an existing one is reported as
                // updated.
                strategy.Id = TradingStrategy.GenerateId();
                Store?.Add(strategy);
            }
            else
                Store?.Updated(strategy);
            // Cleared so that a later cancel has no strategy left to restart.
            _builderStrategy = null;
            SyncStrategyRows();
        }

        private void StrategyBuilderCancelled()
        {
            strategyBuilderOverlay.Visibility = Visibility.Collapsed;
            // Alerts stopped in OpenStrategyBuilder are restarted even though the edits are
            // discarded.
            if (_builderStrategy != null)
                RestartStrategyAlerts(_builderStrategy);
            _builderStrategy = null;
            SyncStrategyRows();
        }

        /// <summary>
        /// Restarts the strategy's alerts once the builder closes, opening them
        /// afresh when the config differs from the one the builder started with.
        /// </summary>
        private void RestartStrategyAlerts(TradingStrategy strategy)
        {
            // A strategy without main alerts has nothing to restart.
            if (strategy?.MainAlerts == null) return;
            string config = strategy.MainAlerts.Config ?? "";
            // Ordinal comparison against the snapshot. After ConfigureStrategyAlerts the config
            // differs, so alerts are fetched again for it; when it is unchanged, the same alerts
            // object is kept.
            if (!string.Equals(config, _builderConfig, StringComparison.Ordinal)
                && _robot?.ConnectionMaster != null)
            {
                strategy.MainAlerts.Stop();
                strategy.MainAlerts = _robot.ConnectionMaster.StreamingAlertsManager.GetAlerts(config, false);
            }
            // Stop then Start, so the alerts are restarted whether they were running or not.
            strategy.MainAlerts.Stop();
            strategy.MainAlerts.Start();
        }

        private void EditStrategy(TradingStrategy strategy)
        {
            if (Store == null || _robot?.ConnectionMaster == null) return;
            OpenStrategyBuilder(strategy, isNew: false);
        }

        /// <summary>
        /// Turns the strategies that are off on after one confirmation, citing the
        /// account(s). Strategies the runner won't enable are left out and named
        /// with its reason instead.
        /// </summary>
        private void SwitchOn(List<TradingStrategy> strategies)
        {
            var runner = _robot?.StrategyRunner;
            // Strategies that are already on are dropped; if none are left, nothing is shown.
            strategies = strategies.Where(s => !s.TradingEnabled).ToList();
            if (runner == null || strategies.Count == 0) return;
            // WhyCannotEnable returns null for a strategy that can be enabled. It is called again
            // for the switchable list, once per strategy.
            var blocked = strategies.Select(s => new { s, why = runner.WhyCannotEnable(s) })
                .Where(x => x.why != null).Select(x => $"'{x.s.Name}': {x.why}").ToList();
            var switchable = strategies.Where(s => runner.WhyCannotEnable(s) == null).ToList();
            if (switchable.Count > 0)
            {
                // One strategy is named in quotes, for example 'Gap Up'; three become "3
                // strategies".
                string what = switchable.Count == 1 ? $"'{switchable[0].Name}'" : $"{switchable.Count} strategies";
                // Each distinct account is listed once, using its Privacy.ShownName form; blocked
                // strategies and their reasons are added at the end.
                string message = $"Switch on {what}?\n\nIt will place orders by itself - entry, stop and target - on " +
                    string.Join(", ", switchable.Select(s => Privacy.ShownName(s.Account)).Distinct()) +
                    " whenever its alerts fire, with no further confirmation.\n\nStop All (above the list) switches every strategy off." +
                    (blocked.Count > 0 ? "\n\nThese can't be switched on:\n" + string.Join("\n", blocked) : "");
                // Only Yes enables anything; No or closing the box leaves every strategy off.
                if (System.Windows.Forms.MessageBox.Show(OwnerWindow, message, "Switch On Strategy",
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                    != System.Windows.Forms.DialogResult.Yes) return;
                foreach (var s in switchable)
                    runner.Enable(s);
            }
            else
                System.Windows.Forms.MessageBox.Show(OwnerWindow,
                    (blocked.Count == 1 ? "This strategy can't be switched on:\n" : "These strategies can't be switched on:\n")
                    + string.Join("\n", blocked), "Switch On Strategy",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private void DeleteSelectedStrategies() => DeleteStrategies(SelectedStrategies());

        private void DeleteStrategies(List<TradingStrategy> strategies)
        {
            // An empty list returns before any prompt.
            if (Store == null || strategies.Count == 0) return;
            string what = strategies.Count == 1 ? $"'{strategies[0].Name}'" : $"{strategies.Count} strategies";
            if (System.Windows.Forms.MessageBox.Show(OwnerWindow, $"Delete {what}?",
                    "Delete Strategy", System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question)
                != System.Windows.Forms.DialogResult.Yes) return;
            // The store removes the whole list in one call after a single confirmation.
            Store.Remove(strategies);
        }

        private void ImportClassicStrategies()
        {
            if (Store == null) return;
            // The using block disposes the dialog on every return path.
            using (var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Import strategies from a classic Brokerage Plus layout",
                Filter = "CyleNia layouts (*.lti;*.wti)|*.lti;*.wti|Strategy files (*.tistrat;*.xml)|*.tistrat;*.xml|All files (*.*)|*.*",
                InitialDirectory = StrategyStore.ClassicLayoutDirectory
            })
            {
                if (dialog.ShowDialog(OwnerWindow) != System.Windows.Forms.DialogResult.OK) return;
                List<TradingStrategy> found;
                // A read failure shows the exception message and stops the import.
                try { found = Store.ReadFile(dialog.FileName); }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(OwnerWindow,
                        $"That file couldn't be read: {ex.Message}", "Import Strategies");
                    return;
                }
                // A readable file that holds no strategies is reported by its file name only.
                if (found.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show(OwnerWindow,
                        $"No strategies were found in {System.IO.Path.GetFileName(dialog.FileName)}.", "Import Strategies");
                    return;
                }
                AddFoundStrategies(found);
            }
        }

        private void LoadStrategiesFromCloud()
        {
            if (Store == null || _robot.ConnectionMaster == null) return;
            using (var dialog = new CyleNia.TIProGUI.LoadFromCloud(_robot.ConnectionMaster.SendManager, false, false, null) { CreateLayoutOnLoad = false })
            {
                dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                // Nothing happens on cancel or when no item definition came back.
                if (dialog.ShowDialog(OwnerWindow) != System.Windows.Forms.DialogResult.OK
                    || dialog.ItemDefinition == null)
                    return;
                // The store turns the cloud item into strategies; per the message below, only
                // alert windows with OddsMaker settings produce any.
                var found = Store.FromCloudItem(dialog.ItemDefinition);
                if (found.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show(OwnerWindow,
                        "That cloud item has no alert windows with OddsMaker settings to make strategies from.",
                        "Load from Cloud");
                    return;
                }
                AddFoundStrategies(found);
            }
        }

        /// <summary>
        /// Asks whether the found strategies are added to those here or replace them;
        /// an empty store just takes them. When the question is cancelled, the found
        /// strategies' alerts are stopped.
        /// </summary>
        private void AddFoundStrategies(List<TradingStrategy> found)
        {
            // With an empty store there is nothing to add to or replace, so the strategies are
            // added without a question.
            if (Store.Strategies.Count == 0)
            {
                Store.Apply(found, LoadStrategyFromCloudType.Add);
                return;
            }
            // The dialog gets the found count, the existing count and how many found strategies
            // match existing ones by name, and returns the add-or-replace choice.
            using (var ask = new LoadStrategiesFromCloudConfirm(found.Count, Store.Strategies.Count, Store.CountMatchingByName(found)))
            {
                ask.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                if (ask.ShowDialog(OwnerWindow) == System.Windows.Forms.DialogResult.OK)
                    Store.Apply(found, ask.LoadStrategyType);
                else foreach (var strategy in found) strategy.MainAlerts?.Stop();
            }
        }

        private void GoToAlertWindow(TradingStrategy strategy)
        {
            if (strategy.MainAlerts == null || _robot?.ConnectionMaster == null) return;
            // Reuses an open alert window whose config string is exactly equal to the strategy's.
            var existing = System.Windows.Forms.Application.OpenForms.OfType<AlertWindowV2>()
                .FirstOrDefault(f => !f.IsDisposed && f.Config == strategy.MainAlerts.Config);
            if (existing != null)
            {
                existing.WindowState = System.Windows.Forms.FormWindowState.Normal;
                existing.BringToFront();
                // A reused window is restored, brought to the front and given the strategy's
                // current OddsMaker settings.
                existing.SetOddsMakerSettings(OddsMakerSettingsFor(strategy));
                return;
            }
            existing = new AlertWindowV2(_robot.ConnectionMaster, strategy.MainAlerts.Config);
            existing.SetOddsMakerSettings(OddsMakerSettingsFor(strategy));
            // A new window is docked when the environment asks for docking; otherwise it is
            // positioned against the owner window when there is one, then shown.
            if (GuiEnvironment.openInDockWindow)
                existing.DockOnOpening("MainDockForm", "CyleNia Pro Dock");
            else
            {
                if (OwnerWindow != null)
                    GuiEnvironment.SetWindowOpeningPosition(existing, OwnerWindow);
                existing.Show();
            }
        }

        /// <summary>
        /// The strategy's settings as an OddsMaker configuration: entry window in
        /// minutes from the open and before the close, profit target, stop loss, the
        /// time stop and the exit alerts.
        /// </summary>
        private static OddsMakerConfigMemento OddsMakerSettingsFor(TradingStrategy strategy)
        {
            // The entry window is counted in whole minutes, truncated toward zero. With an open at
            // 9:30 and a StartTime of 9:45, EntryMinutesStart is 15; with a close at 16:00 and an
            // EndTime of 15:30, EntryMinutesEnd is 30.
            var settings = new OddsMakerConfigMemento
            {
                Long = strategy.Long,
                EntryMinutesStart = (int)(strategy.StartTime - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes,
                EntryMinutesEnd = (int)(GuiEnvironment.GetMarketCloseLocalTime() - strategy.EndTime).TotalMinutes,
                cboLocation = 0,
                UseProfitTarget = strategy.TargetType == CyleNia.TIProGUI.TradeStopLossType.TradeStopLossTypePercent
                    || strategy.TargetType == CyleNia.TIProGUI.TradeStopLossType.TradeStopLossTypeDollars,
                ProfitTarget = (double)strategy.TargetOffset,
                UseStopLoss = strategy.StopLossType == CyleNia.TIProGUI.TradeStopLossType.TradeStopLossTypeDollars
                    || strategy.StopLossType == CyleNia.TIProGUI.TradeStopLossType.TradeStopLossTypePercent,
                StopLoss = (double)strategy.StopLossOffset,
                UseDollars = strategy.StopLossType == CyleNia.TIProGUI.TradeStopLossType.TradeStopLossTypeDollars
                    || strategy.TargetType == CyleNia.TIProGUI.TradeStopLossType.TradeStopLossTypeDollars
            };
            // A single units mode covers both the target and the stop: dollars if either one uses
            // dollars, percent otherwise.
            settings.UsePercent = !settings.UseDollars;
            // Time-after-signal maps to minutes after entry. Time-of-day maps to one of three
            // exits by days and minutes after the open; any other type sets no time exit.
            if (strategy.TimeStopType == TradeTimeStopType.TimeAfterSignal)
            {
                settings.UseExitTimeMinutesAfter = true;
                settings.ExitTimeMinutesAfter = strategy.TimeStopDuration;
            }
            else if (strategy.TimeStopType == TradeTimeStopType.TimeOfDay)
            {
                // Zero minutes after the open with days ahead means exit at a future open; for
                // example, 2 days sets both the open and close day counts to 2.
                if (strategy.TimeStopMinutesAfterOpen == 0 && strategy.TimeStopDays > 0)
                {
                    settings.UseExitTimeFutureOpen = true;
                    settings.ExitTimeOpenDays = strategy.TimeStopDays;
                    settings.ExitTimeCloseDays = settings.ExitTimeOpenDays;
                }
                else if (strategy.TimeStopDays > 0 && strategy.TimeStopMinutesAfterOpen >= 385)
                {
                    settings.UseExitTimeFutureClose = true;
                    settings.ExitTimeCloseDays = strategy.TimeStopDays;
                    settings.ExitTimeOpenDays = settings.ExitTimeCloseDays;
                }
                else
                {
                    // 390 minutes from the open to the close.
                    settings.UseExitAtTimeOfDay = true;
                    // For example, 360 minutes after the open gives 30 minutes before the close.
                    // This branch also covers zero days.
                    settings.ExitTimeMinutesBefore = 390 - strategy.TimeStopMinutesAfterOpen;
                }
            }
            if (strategy.ExitAlerts != null)
            {
                // The exit alerts' config becomes the OddsMaker exit condition.
                settings.ExitCondition = strategy.ExitAlerts.Config;
                settings.UseExitCondAnotherAlert = true;
            }
            return settings;
        }

        #endregion

        #region MightyMouse

        /// <summary>
        /// One button per preset in Fast, Normal, Slow order, followed by a tag text block. Each
        /// button is stored in _mmWaveStyleButtons under its style, replacing any button from an
        /// earlier build, and _mmWaveTag is replaced on each call.
        /// </summary>
        private FrameworkElement MmWaveStyles()
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 10)
            };
            foreach (var style in new[] { TradeWaveStyle.Fast, TradeWaveStyle.Normal, TradeWaveStyle.Slow })
            {
                var preset = TradeWavePlan.For(style);
                var chosen = style;
                var content = new StackPanel();
                var title = new TextBlock
                {
                    Text = style.ToString(),
                    FontSize = TightTitleRow,
                    FontWeight = FontWeights.SemiBold
                };
                title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                var tip = new TextBlock { Text = preset.Subtitle, FontSize = 10 };
                tip.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                content.Children.Add(title);
                content.Children.Add(tip);
                var button = new Button
                {
                    Content = content,
                    Margin = new Thickness(0, 0, 8, 0),
                    Padding = new Thickness(12, 6, 12, 6),
                    MinWidth = 104,
                    ToolTip = $"Sets every wave setting to the {style.ToString().ToLowerInvariant()} style: " +
                        $"{preset.Candles} candles, cloud {preset.Cloud}, in above the " +
                        $"{preset.EntryBand.ToString().ToLowerInvariant()} and out below the " +
                        $"{preset.ExitBand.ToString().ToLowerInvariant()}, skip past " +
                        $"{preset.TooLatePercent:0.##}%, skip under ${preset.MinBandGap:0.##}, " +
                        $"wait {preset.ReentryMinutes} min to re-enter, extended hours off."
                };
                button.SetResourceReference(FrameworkElement.StyleProperty, "FlatButton");
                button.Click += (sender, args) => ApplyWaveStyle(chosen);
                _mmWaveStyleButtons[style] = button;
                row.Children.Add(button);
            }
            _mmWaveTag = new TextBlock
            {
                FontSize = NumberNeeds,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0)
            };
            _mmWaveTag.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            row.Children.Add(_mmWaveTag);
            return row;
        }

        #endregion
    }
}
