/*
 * Builds the Money Machine journal pane and start row, keeps the journal list in step with the
 * shared MoneyMachineJournalLog, and drives the periodic refresh of session rows, the summary note
 * and the stop menus. RefreshMoneyMachine is the per-tick entry. It pulls new journal lines first,
 * then, only while the pane is visible, rebuilds the row view models when the set of sessions
 * changed, raises their properties and relays out the columns. Journal state lives in three
 * fields: a history list capped at 20000, a sequence cursor, and a newest-first display list
 * capped at 5000. The "Show every tick" box filters routine lines, and toggling it rebuilds the
 * display from history. Every stop action goes through StopMoneyMachineSessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using Newtonsoft.Json;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Builds the journal pane: a header with the title and the tick filter, above a list whose
        /// ItemsSource is _moneyMachineJournalLines. Because the list is bound to that collection,
        /// the Insert, Add and Remove calls in the refresh and rebuild methods show up without any
        /// rebinding.
        /// </summary>
        private FrameworkElement BuildMoneyMachineJournal()
        {
            var panel = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
            };

            var header = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 1),
                Padding = new Thickness(10, 4, 8, 4),
            };
            // A resource reference rather than a fixed brush, so the colour follows any later
            // change to the "LineBrush" resource.
            header.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var headerRow = new DockPanel { LastChildFill = true };
            _moneyMachineJournalAll = new CheckBox
            {
                Content = "Show every tick",
                FontSize = 10.5,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "Include the per-tick lines that say the session's loop ran. Off, the journal "
                        + "shows only what happened.",
            };
            _moneyMachineJournalAll.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
            // Both states rebuild from history rather than waiting for new lines. History keeps
            // routine lines even while they are hidden, so checking the box brings back lines that
            // were skipped earlier.
            _moneyMachineJournalAll.Checked += (_, _) => RebuildMoneyMachineJournal();
            _moneyMachineJournalAll.Unchecked += (_, _) => RebuildMoneyMachineJournal();
            // The checkbox is docked right and added before the title, so LastChildFill gives the
            // title all the remaining width.
            DockPanel.SetDock(_moneyMachineJournalAll, Dock.Right);
            headerRow.Children.Add(_moneyMachineJournalAll);

            var title = new TextBlock
            {
                Text = "Journal",
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            headerRow.Children.Add(title);
            header.Child = headerRow;
            panel.Children.Add(header);

            _moneyMachineJournal = new ListBox
            {
                ItemsSource = _moneyMachineJournalLines,
                BorderThickness = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Focusable = false,
            };
            _moneyMachineJournal.SetResourceReference(Control.BackgroundProperty, "BgBrush");
            _moneyMachineJournal.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
            _moneyMachineJournal.FontSize = 11;
            // With horizontal scrolling off, each item gets the list's width, so the template's
            // TextWrapping actually wraps long lines instead of widening the row.
            ScrollViewer.SetHorizontalScrollBarVisibility(_moneyMachineJournal,
                ScrollBarVisibility.Disabled);
            // Each item is a plain string, so '{Binding}' shows the string itself.
            _moneyMachineJournal.ItemTemplate = (DataTemplate)System.Windows.Markup.XamlReader.Parse(
                "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>"
                + "<TextBlock Text='{Binding}' TextWrapping='Wrap' Margin='0,1,0,1' />"
                + "</DataTemplate>");
            Grid.SetRow(_moneyMachineJournal, 1);
            panel.Children.Add(_moneyMachineJournal);
            // Fills the new list with whatever the log already holds, since _moneyMachineJournal
            // was null until now and earlier refreshes returned early.
            RefreshMoneyMachineJournal();
            return panel;
        }

        /// <summary>
        /// Pulls only new log lines. While the pane isn't built it returns without moving the
        /// cursor, so nothing is lost; those lines arrive on the first call after the build.
        /// </summary>
        private void RefreshMoneyMachineJournal()
        {
            if (_moneyMachineJournal == null)
            {
                return;
            }

            // Asks only for what arrived since the last time it looked.
            if (MoneyMachineJournalLog.Latest == _moneyMachineJournalSeen)
            {
                return;
            }

            // Every returned line goes into history and moves the cursor, even a routine line the
            // filter skips. That keeps it from being fetched twice while still letting a later
            // rebuild show it.
            foreach (EvvoTia.MoneyMachine.Ports.MoneyMachineJournalLog.Line returned in MoneyMachineJournalLog.Since(_moneyMachineJournalSeen))
            {
                _moneyMachineJournalHistory.Add(returned);
                _moneyMachineJournalSeen = returned.Sequence;

                if (!(_moneyMachineJournalAll?.IsChecked ?? false) && returned.Routine)
                {
                    continue;
                }

                _moneyMachineJournalLines.Insert(0, Format(returned));
            }

            // History is appended at the end, so index 0 is the oldest line. Trimming from there
            // keeps the latest 20000, which is the most a rebuild can ever restore.
            while (_moneyMachineJournalHistory.Count > 20000)
            {
                _moneyMachineJournalHistory.RemoveAt(0);
            }

            // The history above keeps more; this is what the list itself holds at once.
            const int drawn = 5000;
            while (_moneyMachineJournalLines.Count > drawn)
            {
                // Removing at index 5000 drops the bottom, oldest shown line. With 5003 lines it
                // runs three times and leaves the newest 5000. This trim only runs when new lines
                // arrived, because of the early return above.
                _moneyMachineJournalLines.RemoveAt(drawn);
            }
        }

        /// <summary>
        /// Walks history from newest to oldest and appends, which gives the same newest-first order
        /// that the refresh builds by inserting at 0. The display isn't capped here, so it can
        /// briefly hold up to 20000 lines until the next refresh that brings new lines.
        /// </summary>
        private void RebuildMoneyMachineJournal()
        {
            bool routine = _moneyMachineJournalAll?.IsChecked ?? false;
            _moneyMachineJournalLines.Clear();
            for (int index = _moneyMachineJournalHistory.Count - 1; index >= 0; index--)
            {
                EvvoTia.MoneyMachine.Ports.MoneyMachineJournalLog.Line line = _moneyMachineJournalHistory[index];
                if (routine || !line.Routine)
                {
                    _moneyMachineJournalLines.Add(Format(line));
                }
            }
        }

        /// <summary>
        /// Produces "HH:mm:ss" in 24-hour time, two spaces, then the account's shown name and two
        /// more spaces when there is an account, then the text passed through Privacy.Scrub.
        /// Without an account the result reads like "14:05:09  text".
        /// </summary>
        private static string Format(MoneyMachineJournalLog.Line line)
            => line.At.ToString("HH:mm:ss")
                + (string.IsNullOrEmpty(line.Account) ? "  " : "  " + Privacy.ShownName(line.Account) + "  ")
                + Privacy.Scrub(line.Text);

        /// <summary>
        /// False when the account or its broker is null, when Register is null, when no session
        /// matches the user account ID and broker code, or when that session isn't auto-trading.
        /// </summary>
        internal bool MoneyMachineRunningOn(Account? account)
        {
            if (account?.Broker == null)
            {
                return false;
            }

            MoneyMachineSessionClass? session = Register?.GetSessionByUserAccountID(account.UserAccountId, account.Broker.InternalCode());
            return session?.AutoTradingRunning == true;
        }

        /// <summary>
        /// Gives an empty string in the same cases where MoneyMachineRunningOn gives false.
        /// Otherwise it returns the catalog's title for the session's rule name, and the rule name
        /// itself may be null.
        /// </summary>
        internal string MoneyMachineStrategyOn(Account? account)
        {
            if (account?.Broker == null)
            {
                return "";
            }

            MoneyMachineSessionClass? session = Register?.GetSessionByUserAccountID(
                account.UserAccountId, account.Broker.InternalCode());
            return session?.AutoTradingRunning == true
                ? MoneyMachineStrategyCatalog.StrategyTitle(session.MoneyMachineSettings?.RuleName)
                : "";
        }

        // The price the machine's own rule has put on a position it holds,
        // or nothing when it holds none there.
        private decimal? MoneyMachineStopFor(Position position)
        {
            if (position?.Account == null || position.Broker == null)
            {
                return null;
            }

            MoneyMachineSessionClass? session = Register?.GetSessionByUserAccountID(
                position.Account.UserAccountId, position.Broker.InternalCode());
            if (session?.AutoTradingRunning != true)
            {
                return null;
            }

            // Only the first open entry for the position's symbol counts. A null list, or no open
            // match, gives no stop.
            MoneyMachineSymbolPositionClass? held = session.MoneyMachineSymbolPositions?.Find(
                x => x != null && x.Symbol == position.Symbol && x.Open);
            if (held == null)
            {
                return null;
            }

            double? stop = TimoMatrixMarks.SoftStopOf(held);
            return stop == null ? null : (decimal)stop.Value;
        }

        /// <summary>
        /// The journal is refreshed on every tick, even while the pane is hidden, so the history
        /// stays current. Accounts, rows and the summary note are only touched while the pane is
        /// visible.
        /// </summary>
        private void RefreshMoneyMachine()
        {
            RefreshMoneyMachineJournal();

            if (_paneMoneyMachine is not { IsVisible: true })
            {
                return;
            }

            RefreshMoneyMachineAccounts();
            RefreshMoneyMachineArmedRow();

            List<MoneyMachineSessionClass> sessions = Register?.Sessions ?? new List<MoneyMachineSessionClass>();
            // Rows are rebuilt when the counts differ or some session has no row holding that
            // exact object. Example: three sessions and three rows, but one session was replaced
            // by a new object, so every row is discarded and recreated. Otherwise the existing
            // rows are kept and only refreshed.
            if (sessions.Count != _moneyMachineRows.Count
                || sessions.Any(s => _moneyMachineRows.All(r => r.Session != s)))
            {
                _moneyMachineRows.Clear();
                foreach (MoneyMachineSessionClass session in sessions)
                {
                    // Each row writes its journal entries to the shared log under the changed
                    // row's account. They reach this list on the next journal refresh.
                    MoneyMachineRowViewModel row = new(session)
                    {
                        Journal = (changed, text) => MoneyMachineJournalLog.Add(changed?.Account, text),
                    };
                    _moneyMachineRows.Add(row);
                }

                // Runs only after a rebuild, because that is the only time the rows are new.
                ApplyMoneyMachineEntrySettings();
            }

            foreach (MoneyMachineRowViewModel row in _moneyMachineRows)
            {
                // Every row raises its properties on every tick, whether or not it was just
                // rebuilt.
                row.RaiseAll();
            }

            // The engine's numbers are live, and a fixed width of these columns is
            // a width that is wrong as soon as one gains a digit or a sign. One
            // relayout pass per tick, not per cell that noticed the value next door
            // moved.
            MmFitLayout(false);

            // The running count decides both the Stop All button and the note. With three rows and
            // one running, the note reads "1 session running - these place real orders."; with two
            // rows and none running, it reads "2 sessions, all stopped.".
            int running = _moneyMachineRows.Count(r => r.IsRunning);
            _moneyMachineStopAll.Visibility = running > 0 ? Visibility.Visible : Visibility.Collapsed;
            string fleet = _moneyMachineRows.Count == 0
                ? "No Money Machine sessions."
                : running == 0
                    ? _moneyMachineRows.Count + (_moneyMachineRows.Count == 1 ? " session, stopped." : " sessions, all stopped.")
                    : running + (running == 1 ? " session running" : " sessions running") + " - these place real orders.";

            // The newest journal line, on the same line as the summary, so it's
            // on screen even while the Journal panel is closed.
            string lastJournal = _moneyMachineJournalLines.Count > 0 ? _moneyMachineJournalLines[0] : "";
            // Index 0 is the newest line that passed the tick filter, not necessarily the newest
            // line logged.
            _moneyMachineNote.Text = string.IsNullOrWhiteSpace(lastJournal)
                ? fleet
                : fleet + "   " + lastJournal;
        }

        // What was clicked, when the click was on a row at all.
        private MoneyMachineRowViewModel? MoneyMachineRowUnder(DependencyObject? source)
        {
            // Climbs the visual tree from the clicked element until it reaches a DataGridRow or
            // runs out of parents. Reaching the root, or a row whose item isn't a
            // MoneyMachineRowViewModel, gives null.
            while (source != null && source is not DataGridRow)
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return (source as DataGridRow)?.Item as MoneyMachineRowViewModel;
        }

        private void StopMoneyMachineSessions(MoneyMachineRowViewModel? row, bool closePositions)
        {
            // A null row means every row running at this moment. A given row is stopped as asked,
            // whether or not it is running.
            List<MoneyMachineRowViewModel> toStop = row == null
                ? _moneyMachineRows.Where(r => r.IsRunning).ToList()
                : new List<MoneyMachineRowViewModel> { row };
            foreach (MoneyMachineRowViewModel target in toStop)
            {
                // For each session, the exit flag for its open positions is set first and
                // auto-trading is stopped after. The refresh that follows updates the Stop All
                // button and the note in the same click.
                target.Session?.SetAllOpenPositionsToExit(closePositions);
                target.Session?.StopAutoTrading(false);
            }

            RefreshMoneyMachine();
        }

        // A small floating choice, anchored under the element that was clicked.
        private void ShowStopChoice(MoneyMachineRowViewModel row, FrameworkElement near)
        {
            // StaysOpen false closes the popup on any click outside it. AllowsTransparency lets
            // the card's rounded corners show through.
            Popup popup = new()
            {
                PlacementTarget = near,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
            };

            StackPanel list = new();
            // The local function captures this popup, so each button closes it before running its
            // action.
            void Item(string text, Action action)
            {
                Button button = new()
                {
                    Content = text,
                    Style = (Style)FindResource("FlatButton"),
                    Padding = new Thickness(12, 6, 12, 7),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Background = Brushes.Transparent,
                    Foreground = (Brush)FindResource("TextBrush"),
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                button.Click += (_, _) =>
                {
                    popup.IsOpen = false;
                    action();
                };
                list.Children.Add(button);
            }

            // Both choices clear _mmAddTarget before the session stops.
            Item("Stop and close positions", () =>
            {
                _mmAddTarget = null;
                StopMoneyMachineSessions(row, true);
            });
            Item("Stop and keep positions open", () =>
            {
                _mmAddTarget = null;
                StopMoneyMachineSessions(row, false);
            });

            Border card = new()
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                MinWidth = 210,
                Child = list,
            };
            card.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            popup.Child = card;

            popup.IsOpen = true;
        }

        /// <summary>
        /// Shown at the mouse over the grid. Nothing appears when neither the clicked row nor any
        /// other row is running. A running clicked row gets its own two items above the two Stop
        /// All items; otherwise only the Stop All items appear.
        /// </summary>
        private void ShowMoneyMachineMenu(MoneyMachineRowViewModel? row)
        {
            bool anyRunning = _moneyMachineRows.Any(r => r.IsRunning);
            if (!(row?.IsRunning ?? false) && !anyRunning)
            {
                return;
            }

            Popup popup = new()
            {
                PlacementTarget = _moneyMachineGrid,
                Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint,
                StaysOpen = false,
                AllowsTransparency = true,
            };

            StackPanel list = new();
            void Item(string text, Action action)
            {
                Button button = new()
                {
                    Content = text,
                    Style = (Style)FindResource("FlatButton"),
                    Padding = new Thickness(12, 6, 12, 7),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Background = Brushes.Transparent,
                    Foreground = (Brush)FindResource("TextBrush"),
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                button.Click += (_, _) =>
                {
                    popup.IsOpen = false;
                    action();
                };
                list.Children.Add(button);
            }

            if (row?.IsRunning ?? false)
            {
                Item($"Stop {row.ShownAccountName}, close its positions", () => StopMoneyMachineSessions(row, true));
                Item($"Stop {row.ShownAccountName}, keep them open", () => StopMoneyMachineSessions(row, false));
            }

            if (anyRunning)
            {
                Item("Stop All, close positions", () => StopMoneyMachineSessions(null, true));
                Item("Stop All, keep them open", () => StopMoneyMachineSessions(null, false));
            }

            Border card = new()
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                MinWidth = 170,
                Child = list,
            };
            card.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            popup.Child = card;

            popup.IsOpen = true;
        }

        // The panel's state as a whole, read back from the saved settings JSON.
        // Null until one has been saved, or when what's saved doesn't read.
        private static MoneyMachineSettingsClass? Ver2MoneyMachineSettings
        {
            get
            {
                // The JSON is read and deserialized on every access, so two reads return two
                // separate objects.
                string json = BrokeragePlusV2Settings.Instance.MmSettingsJson;
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                try
                {
                    // Any exception, from reading the JSON or from
                    // TradeWavePlan.SwitchOffWhilePutAway, ends in the catch and gives null, the
                    // same result as nothing saved.
                    MoneyMachineSettingsClass settings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(json)!;
                    TradeWavePlan.SwitchOffWhilePutAway(settings);
                    return settings;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Falls back to a fresh plan from MmDefaults when nothing saved can be read.
        /// </summary>
        private static MoneyMachineSettingsClass Ver2MoneyMachineSettingsOrDefaults => Ver2MoneyMachineSettings ?? MmDefaults.NewPlan();

        // The account row with the setup panels beneath it.
        private FrameworkElement BuildMoneyMachineStartRow()
        {
            // Builds the account picker and the setup sections stacked below it.
            Border border = new()
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(10, 7, 8, 7),
            };
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

            StackPanel inner = new();

            _mmAccount = new ComboBox { Width = 120, VerticalAlignment = VerticalAlignment.Center };
            MmDressInput(_mmAccount);
            _mmAccount.SelectionChanged += (_, _) => UpdateMoneyMachineStartEnabled();
            FrameworkElementFactory template = new(typeof(TextBlock));
            // A binding with no path binds the account item itself. The converter turns it into
            // display text through MmAccountShown.
            template.SetBinding(TextBlock.TextProperty, new Binding
            {
                Converter = new MmAccountShownConverter(MmAccountShown),
            });
            _mmAccount.ItemTemplate = new DataTemplate { VisualTree = template };

            _mmStart = new Button
            {
                Content = "Start…",
                Style = (Style)FindResource("FlatButton"),
                Padding = new Thickness(14, 3, 14, 3),
                Margin = new Thickness(10, 0, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
            };
            _mmStart.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
            _mmStart.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            _mmStart.Click += (_, _) => StartMoneyMachineFromVer2();

            _mmImport = new Button
            {
                Content = "Profiles…",
                Style = (Style)FindResource("FlatButton"),
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(18, 0, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "Your saved Money Machine profiles: load one into ver2's settings, save what is set here as a new one, "
                        + "or delete one you are done with.",
                Visibility = Visibility.Collapsed,
            };
            _mmImport.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
            _mmImport.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            _mmImport.Click += (_, _) => ShowMoneyMachineProfileMenu();

            inner.Children.Add(BuildMmViewSwitch());

            inner.Children.Add(BuildMoneyMachineStrategyRows());
            _mmIntentRow = BuildIntentRow();
            inner.Children.Add(_mmIntentRow);
            inner.Children.Add(BuildMoneyMachineArmedRow());
            inner.Children.Add(BuildSessionSettings());
            border.Child = inner;

            // Runs last, after every control above has been created.
            RefreshMoneyMachineAccounts();
            LoadSessionSettings();
            ApplyMmSettingsView();
            return border;
        }

        // The plain-English reading of every option above, one button that says
        // so, and the block it opens when someone wants it again. Open or shut,
        // as they left it, and remembered.
        private FrameworkElement BuildIntentRow()
        {
            // The summary sentence sits in a bordered box that fills the row. The show/hide button
            // is docked right and added first, so the box takes the remaining width.
            DockPanel row = new() { Margin = new Thickness(0, 8, 0, 2) };
            _mmSectionsButton = new Button
            {
                Style = (Style)FindResource("FlatButton"),
                Padding = new Thickness(10, 2, 10, 3),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 11,
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Top,
            };
            _mmSectionsButton.SetResourceReference(Control.BackgroundProperty, "ButtonFillBrush");
            _mmSectionsButton.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            _mmSectionsButton.Click += (_, _) =>
            {
                // The flipped state is saved right away, then applied, so the choice survives a
                // restart.
                BrokeragePlusV2Settings.Instance.MmSectionsOpen = !BrokeragePlusV2Settings.Instance.MmSectionsOpen;
                BrokeragePlusV2Settings.Instance.Save();
                ApplySectionsOpen();
            };
            DockPanel.SetDock(_mmSectionsButton, Dock.Right);
            row.Children.Add(_mmSectionsButton);

            _mmSettingsNote = new TextBlock
            {
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 17,
            };
            _mmSettingsNote.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            Border box = new()
            {
                Child = _mmSettingsNote,
                Padding = new Thickness(10, 7, 10, 8),
                CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1),
            };
            box.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            box.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            row.Children.Add(box);

            return row;
        }

        // Reopens the section that was open last time, unless it's the wave
        // section and that one isn't shown.
        private void RestoreOpenSection()
        {
            // A null settings instance or value ends up as an empty string and opens nothing. The
            // first group whose header matches the saved text is opened. If that group is the wave
            // group and the wave panel isn't shown, nothing opens. The check passes false as the
            // open state, since no section is open yet.
            string open = BrokeragePlusV2Settings.Instance?.MmOpenSection ?? "";
            if (string.IsNullOrEmpty(open))
            {
                return;
            }

            foreach (MmGroup group in _mmGroups)
            {
                if (open != group.Header)
                {
                    continue;
                }

                if (group == _mmWaveGroup && !TradeWavePlan.PanelShows(Ver2MoneyMachineSettingsOrDefaults, false))
                {
                    return;
                }

                MmSetGroupOpen(group, true);
                return;
            }
        }

        private void ApplySectionsOpen()
        {
            // The settings scroll is shown only when sections are open and MmVisualOn is off. The
            // tooltip mentions TI Wave only when TradeWavePlan.PanelPutAway is false.
            bool open = BrokeragePlusV2Settings.Instance.MmSectionsOpen;
            if (_mmSectionsButton != null)
            {
                _mmSectionsButton.Content = open ? "Hide settings" : "Show settings";
                _mmSectionsButton.ToolTip = open
                    ? "Hide the size, timing, stops and exits. What they say still applies."
                    : TradeWavePlan.PanelPutAway
                        ? "Size, timing, stops, exits and re-entry - everything the sentence is the summary of."
                        : "Size, timing, stops, exits, re-entry and TI Wave - everything the sentence is the summary of.";
            }

            if (_mmSettingsScroll != null)
            {
                _mmSettingsScroll.Visibility = open && !MmVisualOn ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // Shows or hides the wave section and renumbers every section's header
        // to match.
        private void MmShowOrHideWaveSection(MoneyMachineSettingsClass settings)
        {
            if (_mmWaveGroup?.Wrapper == null)
            {
                return;
            }

            // The wave group's current open state goes into the visibility test. Every chevron is
            // then renumbered with two digits, so a section number of 3 shows as "03", depending
            // on whether the wave section shows.
            bool shows = TradeWavePlan.PanelShows(settings, _mmWaveGroup.IsOpen);
            _mmWaveGroup.Wrapper.Visibility = shows ? Visibility.Visible : Visibility.Collapsed;
            foreach (MmGroup group in _mmGroups)
            {
                if (group.Chevron != null)
                {
                    group.Chevron.Text = TradeWavePlan.SectionNumber(group.Seq, _mmWaveGroup.Seq, shows).ToString("00");
                }
            }
        }
    }
}
