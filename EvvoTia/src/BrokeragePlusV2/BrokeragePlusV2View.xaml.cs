/*
 * Runs the Money Machine part of a WPF user control. It builds the strategy, ranking and "Also
 * armed" rows, keeps extra armed strategies as JSON in the shared BrokeragePlusV2Settings
 * instance, and starts sessions on the shared engine. A start from the panel goes through
 * StartMoneyMachineFromVer2, which checks the settings, binds them to the chosen account, seeds
 * entry pricing, asks for two confirmations and then calls LaunchMoneyMachine. LaunchMoneyMachine
 * passes the session and its armed strategies to the engine and turns the status it gets back into
 * words through Explain. The _loadingStrategyRow flag keeps the combo box handlers from acting
 * while the rows are refilled.
 */
using System;
using System.Collections.Generic;
using EvvoTia.MoneyMachine;
using EvvoTia.MoneyMachine.Ports;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        #region Money Machine

        /// <summary>The host the engine talks back to, created once.</summary>
        private BrokeragePlusV2View.Ver2MoneyMachineHost MoneyMachineHost => _mmHost ?? (_mmHost = new BrokeragePlusV2View.Ver2MoneyMachineHost(this));

        /// <summary>The window, positions, orders, accounts and journal the engine works against.</summary>
        private MoneyMachineEnvironment Ver2Environment() => new MoneyMachineEnvironment
        {
            Window = new Ver2MoneyMachineWindow(_robot),
            Positions = new Ver2PositionBook(_robot),
            Orders = new Ver2OrderBook(_robot),
            Accounts = new Ver2AccountBook(_robot),
            Journal = new Ver2Journal(_robot),
        };

        #endregion Money Machine

        /// <summary>
        /// Each early return leaves a note saying why, except when there are no settings at all.
        /// Account ids, broker code and entry seeding are set before LiveStartGuard.Refuse runs, so
        /// the guard checks the values the session would really trade with.
        /// </summary>
        private void StartMoneyMachineFromVer2()
        {
            var settings = Ver2MoneyMachineSettings;
            if (settings == null) return;
            // WhyNotStart returns a list of problems, and any entry stops the start. For example,
            // two problems appear in one note joined as "a; b".
            var problem = MmDefaults.WhyNotStart(settings, true);
            if (problem.Count > 0) { _robot?.Note("The Money Machine did not start: " + string.Join("; ", problem) + "."); return; }
            // The account is matched by its Name against the text selected in the account combo
            // box. If nothing matches, account is null and the next check stops with a note.
            var account = Accounts.FirstOrDefault(a => a.Name == _mmAccount.SelectedItem as string);
            if (account?.Model?.Broker == null) { _robot?.Note("That account has no connected broker."); return; }
            settings.UserAccountId = account.UserAccountId;
            settings.BrokerInternalCode = account.Model.Broker.InternalCode();
            SeedMoneyMachineEntrySettings(settings);
            var refuse = LiveStartGuard.Refuse(settings, account.Model);
            if (refuse != null) { _robot?.Note("The Money Machine did not start: " + refuse + "."); return; }
            // The same SavedArmsThatStart filter feeds the armed row, so the dialog lists the
            // saved strategies that row would show.
            var armed = ArmRules.SavedArmsThatStart(Ver2ArmedStrategies);
            var armedYet = "";
            // Each armed strategy adds one "Also armed:" line with its title and description. Two
            // armed strategies give two lines.
            foreach (var also in armed) armedYet += Environment.NewLine + "Also armed: " + MoneyMachineStrategyCatalog.StrategyTitle(also.RuleName) + " - " + Describe(also);
            // The sentence about sharing the account and one position cap is included only when at
            // least one strategy is armed.
            var what = "Start the Money Machine on " + MmAccountShown(account) + "?" + Environment.NewLine + Environment.NewLine + Describe(settings) + armedYet + Environment.NewLine + Environment.NewLine + (armed.Count == 0 ? "" : "They share this account and one position cap." + Environment.NewLine + Environment.NewLine) + "It will place orders on this account on its own, with no further confirmation.";
            // Cancel is the default button, so pressing Enter does not start anything, and any
            // result other than OK returns. The NoStopWarning text, when there is any, is put
            // ahead of the question.
            if (MessageBoxResult.OK != MessageBox.Show(LiveStartGuard.NoStopWarning(settings) + what, MmRobotName, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel)) return;
            // This is a second, separate confirmation, and declining it also aborts before any
            // session is started.
            if (!LiveStartGuard.Confirm(OwnerWindow, settings, account.Model)) return;
            LaunchMoneyMachine(settings, account, armed);
        }

        /// <summary>
        /// Returns the raw engine status, or LiveOffStatus, for the caller to inspect. The armed
        /// settings are changed in place so that they trade under the session's account.
        /// </summary>
        private string LaunchMoneyMachine(MoneyMachineSettingsClass settings, AccountRowViewModel account, List<MoneyMachineSettingsClass> armed)
        {
            foreach (var s in armed)
            {
                // The armed ones trade on the session's account, with the same entry defaults.
                s.UserAccountId = account.UserAccountId;
                s.BrokerInternalCode = account.Model.Broker.InternalCode();
                SeedMoneyMachineEntrySettings(s);
            }
            // When MoneyMachineLiveAccess refuses the broker code, the engine is never called and
            // LiveOffStatus comes back. Explain turns that status into the message that live
            // accounts are not available.
            var result = MoneyMachineLiveAccess.Refuse(account.Model.Broker.InternalCode()) != null
                ? LiveOffStatus
                : MoneyMachineEngineClass.Shared(_robot.ConnectionMaster).StartMoneyMachineSession(settings, MoneyMachineHost, null, Ver2Environment(), armed);
            // The note uses the account Name rather than the longer text built by MmAccountShown
            // in the confirmation dialog.
            _robot?.Note("Money Machine on " + account.Name + ": " + Explain(result));
            RefreshMoneyMachine();
            return result;
        }

        /// <summary>Applies this window's entry pricing and stop cap to the session's settings.</summary>
        /// <param name="settings">The session's settings.</param>
        private static void SeedMoneyMachineEntrySettings(MoneyMachineSettingsClass settings)
        {
            // The settings singleton is read on every call, so edits to its pricing or stop cap
            // apply to the next session seeded.
            var ver2 = BrokeragePlusV2Settings.Instance;
            SmartEntryPricing.ApplyVer2(settings, ver2);
            // The stop cap is applied after the entry pricing, using the MmMaxStopPercent value.
            MoneyMachineStops.CapFor(settings, ver2.MmMaxStopPercent);
        }

        /// <summary>The engine's hook for seeding a session's entry settings.</summary>
        /// <param name="settings">The session's settings.</param>
        internal static void SeedEntrySettings(MoneyMachineSettingsClass settings) => SeedMoneyMachineEntrySettings(settings);

        /// <summary>The engine's hook for describing a session's settings.</summary>
        internal static string DescribeSettings(MoneyMachineSettingsClass settings) => Describe(settings);

        /// <summary>The strategy and ranking rows; both are built but kept collapsed.</summary>
        private FrameworkElement BuildMoneyMachineStrategyRows()
        {
            // Both combo boxes are created even though their rows stay collapsed. This gives the
            // refresh and the selection handlers real controls to work on.
            var panel = new StackPanel { Margin = new Thickness(0, 7, 0, 0) };
            _mmStrategy = new ComboBox { Width = RowFieldWidth, VerticalAlignment = VerticalAlignment.Center };
            MmDressInput(_mmStrategy);
            // The handler is hooked before the first refill, and _loadingStrategyRow keeps that
            // refill from acting as a user choice.
            _mmStrategy.SelectionChanged += MoneyMachineStrategy_Changed;
            var rowOne = StrategyRow("Strategy", "The list of symbols this session ranks and takes positions from.", _mmStrategy);
            rowOne.Visibility = Visibility.Collapsed;
            panel.Children.Add(rowOne);
            _mmFilter = new ComboBox { Width = RowFieldWidth, VerticalAlignment = VerticalAlignment.Center };
            MmDressInput(_mmFilter);
            _mmFilter.SelectionChanged += MoneyMachineFilter_Changed;
            var rowTwo = StrategyRow("Ranked by", "What the list is sorted on - the ranking the entry and ranked-stop rules are about.", _mmFilter);
            rowTwo.Visibility = Visibility.Collapsed;
            panel.Children.Add(rowTwo);
            RefreshMoneyMachineStrategyRows();
            return panel;
        }

        /// <summary>The "Also armed" row: the armed strategies and a button to arm another from a saved profile.</summary>
        private FrameworkElement BuildMoneyMachineArmedRow()
        {
            // _mmArmed is the container that RefreshMoneyMachineArmedRow clears and refills. The
            // button sits after it in the same horizontal panel.
            _mmArmed = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
            var add = new Button
            {
                Content = "Arm another…",
                Style = (Style)FindResource("FlatButton"),
                Padding = new Thickness(8, 1, 8, 1),
                Cursor = Cursors.Hand,
                FontSize = NumberNeeds,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 1, 0, 1),
                ToolTip = "Arm a second strategy on the same session, from one of your saved profiles. It brings its own size, stops and cut-off; the position cap and the account stay the session's, shared by everything armed on it."
            };
            add.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
            add.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            // The lambda captures the button so the profile popup opens right below it.
            add.Click += (s, e) => ShowArmAnotherMenu(add);
            // The button is still created when hidden, so the row layout is the same either way.
            if (ArmRules.ArmAnotherPutAway) add.Visibility = Visibility.Collapsed;
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(_mmArmed);
            content.Children.Add(add);
            // The row is kept in a field so that the refresh can show or hide it as the armed
            // counts change.
            _mmArmedRow = StrategyRow("Also armed", "Other strategies trading on this session. They share its account and its position cap.", content);
            RefreshMoneyMachineArmedRow();
            return _mmArmedRow;
        }

        /// <summary>The saved armed strategies; empty when none are saved or the saved text cannot be read.</summary>
        private static List<MoneyMachineSettingsClass> Ver2ArmedStrategies
        {
            get
            {
                // The JSON is parsed again on every read, so each caller gets its own new list.
                // Changes to that list reach the store only through SaveVer2ArmedStrategies.
                var json = BrokeragePlusV2Settings.Instance.MmArmedJson;
                if (string.IsNullOrWhiteSpace(json)) return new List<MoneyMachineSettingsClass>();
                try
                {
                    // JSON that holds the literal null comes back as null and is turned into an
                    // empty list.
                    var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MoneyMachineSettingsClass>>(json) ?? new List<MoneyMachineSettingsClass>();
                    // Legacy stops are normalized and trade-wave plans are switched off on every
                    // read, so callers never see the raw stored form.
                    LegacyStop.NormalizeAll(list);
                    foreach (var settings in list) TradeWavePlan.SwitchOffWhilePutAway(settings);
                    return list;
                }
                catch (Exception)
                {
                    // Unreadable JSON yields an empty list but leaves the stored text as it is,
                    // until the next save overwrites it.
                    return new List<MoneyMachineSettingsClass>();
                }
            }
        }

        private void SaveVer2ArmedStrategies(List<MoneyMachineSettingsClass> armed)
        {
            // A null or empty list is stored as an empty string, which the getter returns as an
            // empty list without parsing.
            BrokeragePlusV2Settings.Instance.MmArmedJson = armed == null || armed.Count == 0 ? "" : Newtonsoft.Json.JsonConvert.SerializeObject(armed);
            BrokeragePlusV2Settings.Instance.Save();
            // The row is refreshed after saving, so arming or disarming shows at once.
            RefreshMoneyMachineArmedRow();
        }

        /// <summary>Every strategy armed on the session that is running for the chosen account, apart from the session's own settings. Empty when nothing arms on top.</summary>
        private List<MoneyMachineSettingsClass> LiveArmsForChosenAccount()
        {
            var result = new List<MoneyMachineSettingsClass>();
            var account = Accounts.FirstOrDefault(a => a.Name == _mmAccount?.SelectedItem as string);
            if (account?.Model?.Broker == null) return result;
            // A null Register, or no session for this account and broker, leaves the result empty.
            var session = Register?.GetSessionByUserAccountID(account.UserAccountId, account.Model.Broker.InternalCode());
            // Only a session whose trading is running, and which has an Armed list, adds entries.
            // A stopped session counts as nothing live.
            if (session?.AutoTradingRunning != true || session.Armed == null) return result;
            foreach (var entry in session.Armed)
            {
                var settings = entry?.Settings;
                // The session's own settings are recognized by reference, not by value, so an
                // armed copy with equal values is still listed.
                if (settings == null || ReferenceEquals(settings, session.MoneyMachineSettings)) continue; // The session's own settings are not an extra.
                result.Add(settings);
            }
            return result;
        }

        /// <summary>
        /// Shows one of three contents. When a running session has extras, it lists their titles as
        /// plain text. Otherwise it shows one removable chip per saved strategy that would start,
        /// or "nothing yet" when there are none.
        /// </summary>
        private void RefreshMoneyMachineArmedRow()
        {
            if (_mmArmed == null) return;
            _mmArmed.Children.Clear();
            var live = LiveArmsForChosenAccount();
            var saved = ArmRules.SavedArmsThatStart(Ver2ArmedStrategies);
            if (_mmArmedRow != null)
                _mmArmedRow.Visibility = ArmRules.AlsoArmedRowShows(live.Count, saved.Count) ? Visibility.Visible : Visibility.Collapsed;
            if (live.Count > 0)
            {
                // A running session shows what it is trading; those cannot be disarmed here.
                foreach (var settings in live)
                {
                    var title = new TextBlock { Text = MoneyMachineStrategyCatalog.StrategyTitle(settings.RuleName), FontSize = NumberNeeds, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0),
                        ToolTip = "Armed on the session that is running. Disarm it from the window it was armed from, or stop the session." };
                    title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                    _mmArmed.Children.Add(title);
                }
                // Returning here keeps the saved chips hidden while a running session's own extras
                // are shown.
                return;
            }
            if (saved.Count == 0)
            {
                var none = new TextBlock { Text = "nothing yet", FontSize = NumberNeeds, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
                none.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
                _mmArmed.Children.Add(none);
                return;
            }
            for (int i = 0; i < saved.Count; i++)
            {
                // The index is copied because the lambda would otherwise capture the shared loop
                // variable and see saved.Count by the time of any click.
                int index = i;
                var settings = saved[i];
                var title = new TextBlock { Text = MoneyMachineStrategyCatalog.StrategyTitle(settings.RuleName), FontSize = NumberNeeds, VerticalAlignment = VerticalAlignment.Center };
                title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                var remove = new Button { Content = "×", FontSize = TightTitleRow, Padding = new Thickness(4, 0, 4, 1), Style = (Style)FindResource("FlatButton"), Cursor = Cursors.Hand,
                    Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, ToolTip = "Disarm this strategy. It applies at the next Start." };
                remove.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
                remove.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
                remove.Click += (s, e) =>
                {
                    // The click re-reads the store and removes by position. The bounds check skips
                    // the removal if the stored list has shrunk since the chips were built.
                    var armed = Ver2ArmedStrategies;
                    if (index < armed.Count) armed.RemoveAt(index);
                    SaveVer2ArmedStrategies(armed);
                };
                var inner = new StackPanel { Orientation = Orientation.Horizontal };
                inner.Children.Add(title);
                inner.Children.Add(remove);
                var chip = new Border { Child = inner, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3), Padding = new Thickness(6, 1, 3, 1), Margin = new Thickness(0, 1, 6, 1) };
                chip.SetResourceReference(Border.BorderBrushProperty, "AccentBrushBorder");
                chip.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft");
                _mmArmed.Children.Add(chip);
            }
        }

        private void ShowArmAnotherMenu(FrameworkElement near)
        {
            // With no connection or no manager, the click does nothing and leaves no note.
            var manager = _robot?.ConnectionMaster?.MoneyMachineManager;
            if (manager == null) return;
            // The profiles arrive in a callback, and the popup is built through the control's
            // Dispatcher because WPF elements must be created on their UI thread.
            manager.GetAllProfiles(response => Dispatcher.BeginInvoke(new Action(() =>
            {
                var profiles = MoneyMachineProfilesByName(response);
                // With StaysOpen set to false, a click outside closes the menu without arming
                // anything.
                var menu = new Popup { PlacementTarget = near, Placement = PlacementMode.Bottom, StaysOpen = false, AllowsTransparency = true };
                // Choosing a profile closes the popup first and then arms it.
                var list = BuildProfileRows(profiles, chosen => { menu.IsOpen = false; ArmMoneyMachineProfile(chosen); }, false);
                var border = new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Padding = new Thickness(4), MinWidth = 220,
                    Child = new ScrollViewer { MaxHeight = 320, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = list } };
                border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
                border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                menu.Child = border;
                menu.IsOpen = true;
            })));
        }

        private void ArmMoneyMachineProfile(CyleNia.TIProData.MoneyMachineProfile profile)
        {
            MoneyMachineSettingsClass settings;
            // The profile's Settings object is turned back to text and parsed as session settings.
            // A parse failure leaves a note with the exception message and arms nothing.
            try { settings = Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(profile.Settings.ToString()); }
            catch (Exception ex) { _robot?.Note("Could not read profile “" + profile.Name + "”: " + ex.Message); return; }
            if (settings == null) { _robot?.Note("Profile “" + profile.Name + "” has no settings."); return; }
            // Clearing the account id and broker code lets the session's values be filled in at
            // launch.
            settings.UserAccountId = 0;       // The armed strategy brings its own size, stops and cut-off, and not
            settings.BrokerInternalCode = null; // an account - that is the session's.
            // A top list with no column to rank by is not a strategy, and must not reach the armed list.
            var rankedByItsOwnList = !settings.UseAlertsForEntry && !settings.UseRaceForEntry && !settings.UsePriceAlertsForEntry;
            // An empty Config is refused here too, even though the note speaks only of races and
            // price alerts.
            if (string.IsNullOrWhiteSpace(settings.Config) || settings.UseRaceForEntry || settings.UsePriceAlertsForEntry) { _robot?.Note("“" + profile.Name + "” follows a race or price alerts, so it cannot be armed alongside another strategy."); return; }
            // Reached only for settings with a Config and neither race nor price-alert entry.
            if (rankedByItsOwnList && string.IsNullOrWhiteSpace(settings.FilterCode)) { _robot?.Note("“" + profile.Name + "” is a top list with no column to rank by, so it cannot be armed."); return; }
            var armed = Ver2ArmedStrategies;
            armed.Add(settings);
            SaveVer2ArmedStrategies(armed);
            // When a session is already running, the note says it keeps what it started with. The
            // new arm is only saved and is used from the next start.
            _robot?.Note("“" + profile.Name + "” armed. It starts with the session" + (Register?.AnyRunning ?? false ? " - the running one keeps what it started with." : "."));
        }

        /// <summary>
        /// The help text becomes the tooltip of both the fixed-width caption and the control, so
        /// hovering either one explains the row.
        /// </summary>
        private FrameworkElement StrategyRow(string label, string help, FrameworkElement control)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            var caption = new TextBlock { Text = label, FontSize = 11.5, Width = RowCaptionWidth, ToolTip = help, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            caption.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            row.Children.Add(caption);
            control.ToolTip = help;
            row.Children.Add(control);
            return row;
        }

        /// <summary>Fetches the ranking columns once, then refills the rows.</summary>
        private void WarmMoneyMachineFilters()
        {
            // The fetch is skipped once any filter is loaded. The callback refills the rows when
            // the columns arrive.
            if (MoneyMachineStrategyCatalog.Filters.Count > 0) return;
            MoneyMachineStrategyCatalog.Warm(_robot?.ConnectionMaster, () => RefreshMoneyMachineStrategyRows());
        }

        private void RefreshMoneyMachineStrategyRows()
        {
            if (_mmStrategy == null) return;
            var settings = Ver2MoneyMachineSettings;
            // The flag is cleared in the finally block, so an exception during the refill cannot
            // leave both handlers switched off.
            _loadingStrategyRow = true;
            try
            {
                _mmStrategy.Items.Clear();
                var currentRule = settings?.RuleName ?? "";
                // Keep a fake strategy selectable even though the rules do not carry it.
                if (currentRule.EndsWith("[FAKE STRATEGY]", StringComparison.Ordinal))
                    _mmStrategy.Items.Add(new MmStrategyItem { Title = MoneyMachineStrategyCatalog.StrategyTitle(currentRule), RuleName = currentRule });
                foreach (var rule in CyleNia.TIProData.GlobalDataSettings.MoneyMachineTradingRules)
                    _mmStrategy.Items.Add(new MmStrategyItem { Title = rule.RuleTitle, RuleName = rule.RuleName });
                _mmStrategy.Items.Add(new Separator());
                // Action items carry Run and no RuleName. Selecting one runs the action instead of
                // applying a rule.
                _mmStrategy.Items.Add(new MmStrategyItem { Title = "Configure…", Run = ConfigureMoneyMachineList });
                _mmStrategy.Items.Add(new MmStrategyItem { Title = "Paste from Collaborate…", Run = ImportMoneyMachineList });
                _mmStrategy.Items.Add(new MmStrategyItem { Title = "Load from a profile…", Run = ShowMoneyMachineProfileMenu });
                // Only non-action items can match. An unknown current rule leaves no selection.
                _mmStrategy.SelectedItem = _mmStrategy.Items.OfType<MmStrategyItem>().FirstOrDefault(i => i.Run == null && i.RuleName == currentRule);

                _mmFilter.Items.Clear();
                var currentFilter = settings?.FilterCode ?? "";
                foreach (var f in MoneyMachineStrategyCatalog.Filters)
                    _mmFilter.Items.Add(new MmStrategyItem { Title = f.LongDescription, RuleName = f.InternalCode });
                // Keep a saved code selectable even though the list no longer carries it.
                if (!string.IsNullOrWhiteSpace(currentFilter) && !_mmFilter.Items.OfType<MmStrategyItem>().Any(i => i.RuleName == currentFilter))
                    _mmFilter.Items.Insert(0, new MmStrategyItem { Title = currentFilter, RuleName = currentFilter });
                // A blank FilterCode matches no item, so nothing is selected.
                _mmFilter.SelectedItem = _mmFilter.Items.OfType<MmStrategyItem>().FirstOrDefault(i => i.RuleName == currentFilter);
            }
            finally
            {
                _loadingStrategyRow = false;
            }
        }

        private void MoneyMachineStrategy_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_loadingStrategyRow) return;
            if (!(_mmStrategy.SelectedItem is MmStrategyItem item)) return;
            // Refilling before the action runs means the combo never stays on the action's title,
            // even if the action is cancelled.
            if (item.Run != null)
            {
                RefreshMoneyMachineStrategyRows(); // Put the previous selection straight back; the action chooses its own
                item.Run();
                return;
            }
            ApplyMoneyMachineTradingRule(item.RuleName);
        }

        private void MoneyMachineFilter_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_loadingStrategyRow) return;
            if (!(_mmFilter.SelectedItem is MmStrategyItem item)) return;
            var settings = Ver2MoneyMachineSettings;
            // Saving is skipped when the choice equals the stored code, which also covers a
            // reselection of the current item.
            if (settings == null || settings.FilterCode == item.RuleName) return;
            settings.FilterCode = item.RuleName;
            SaveVer2MoneyMachineSettings(settings);
        }

        /// <summary>Words for the status the engine returns from a start.</summary>
        private static string Explain(string status)
        {
            // Known statuses map to fixed text. For example, "notarmed: X" becomes "is already
            // running on that account, and this could not join it: X.".
            switch (status)
            {
                case "started": return "started.";
                case "pendingstart": return "waiting for its start time.";
                case "savesettings": return "those settings have no column to rank by saved.";
                case "noconfig": return "those settings have no strategy saved.";
                case "accountnotfound": return "that account could not be found.";
                case "notstarted": return "did not start - either the market is closed or it is already running.";
                case "armed": return "armed onto the session already running on that account - it trades alongside what is there, within the same cap.";
                case LiveOffStatus: return "did not start: live accounts are not available to the Money Machine in this version - it runs on SIM accounts.";
                default:
                    if (status != null && status.StartsWith("notarmed: ")) return "is already running on that account, and this could not join it: " + status.Substring("notarmed: ".Length) + ".";
                    // A null status reads "did not start.", and any other unknown status is shown
                    // unchanged.
                    return status ?? "did not start.";
            }
        }

        /// <summary>Starts the Money Machine with the settings the OddsMaker has just loaded, then shows them.</summary>
        /// <param name="settings">The settings the OddsMaker hands over.</param>
        /// <param name="words">What happened, for the status line.</param>
        internal string StartMoneyMachineFromOddsMaker(MoneyMachineSettingsClass settings, out string words)
        {
            // This path uses the account and broker code already in the settings. It asks for no
            // confirmation, skips WhyNotStart and arms nothing extra.
            SeedMoneyMachineEntrySettings(settings);
            var result = MoneyMachineLiveAccess.Refuse(settings.BrokerInternalCode) != null
                ? LiveOffStatus
                : MoneyMachineEngineClass.Shared(_robot.ConnectionMaster).StartMoneyMachineSession(settings, MoneyMachineHost, null, Ver2Environment(), null);
            words = Explain(result);
            _robot?.Note("Money Machine (from the OddsMaker): " + words);
            // The panel is redrawn with the handed-over settings after the start attempt, whatever
            // the status.
            ShowMoneyMachineSettings();
            RefreshMoneyMachine();
            return result;
        }

        /// <summary>Called after the session settings were edited: reload them and refresh the account rows.</summary>
        internal void ReloadMoneyMachineSettings() { LoadSessionSettings(); RefreshMoneyMachine(); }
    }
}
