/*
 * Nested helper classes hold the state that popup menu rows, chart overlay toggles, positions
 * header segments and panel window menus need when their handlers run. They also declare several
 * private enums and an interface. Most menu contexts build "MenuRow"-styled buttons whose click
 * closes the popup before it runs the row's action, so the action sees the popup already closed.
 * Overlay toggles flip a pane flag through get/set delegates, then save a seed, save the dock
 * layout, apply overlays, update the controls and redraw. PositionsHeaderContext measures the
 * header parts after layout to decide whether the long/short type group fits in the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        private sealed partial class ahk
        {
            /// <summary>
            /// Builds one overlay toggle button in the "ChartTfButton" style, stores it in
            /// pane.OverlayButtons under key and appends it to the sizes panel. The get/set
            /// delegates decide which pane flag the button controls.
            /// </summary>
            internal void AddOverlayButton(string key, string glyph, string tip, Func<bool> @get, Action<bool> @set)
            {
                var b = new Button
                {
                    Content = glyph,
                    Style = (Style)hfk.FindResource("ChartTfButton"),
                    Margin = new Thickness(0, 0, 3, 0),
                    ToolTip = tip
                };
                // get is read at click time, not when the button is built, so each click inverts
                // the current value (ShowVwap true becomes false). The flag changes first so
                // SaveAsSeed and SaveDockLayout capture the new value. Overlays are applied before
                // the controls update and the chart redraws.
                b.Click += (s, e) => { @set(!@get()); SaveAsSeed(pane); hfk.SaveDockLayout(); ApplyFocusOverlays(pane); hfk.UpdateFocusControls(pane); hfk.DrawFocusChart(pane); };
                pane.OverlayButtons[key] = b;
                sizes.Children.Add(b);
            }
            /// <summary>
            /// These getter/setter pairs each read or write one pane flag, so they can be passed as
            /// method groups for the get/set delegates of AddOverlayButton.
            /// </summary>
            internal bool GetShowValueArea()
            {
                return pane.ShowValueArea;
            }
            internal void SetShowValueArea(bool v)
            {
                pane.ShowValueArea = v;
            }
            internal bool GetShowRegression()
            {
                return pane.ShowRegression;
            }
            internal void SetShowRegression(bool v)
            {
                pane.ShowRegression = v;
            }
            internal bool GetShowVwap()
            {
                return pane.ShowVwap;
            }
            internal void SetShowVwap(bool v)
            {
                pane.ShowVwap = v;
            }
            /// <summary>
            /// The -1 step zooms out and ZoomInClick's +1 zooms in, both through hfk.ZoomFocusChart
            /// on this pane.
            /// </summary>
            internal void ZoomOutClick(object s, RoutedEventArgs e)
            {
                hfk.ZoomFocusChart(pane, -1);
            }
            internal void ZoomInClick(object s, RoutedEventArgs e)
            {
                hfk.ZoomFocusChart(pane, 1);
            }
            internal void ResetScrollClick(object s, RoutedEventArgs e)
            {
                pane.Chart.ResetScroll();
            }
            internal void ChartAreaMouseMove(object s, MouseEventArgs e)
            {
                // The zoom overlay shows only while the pointer is in the lower 45% of the chart
                // area. For ActualHeight 400 the threshold is 220, so Y 250 shows it and Y 200
                // hides it.
                bool inBottom = e.GetPosition(chartArea).Y > chartArea.ActualHeight * 0.55;
                pane.ZoomOverlay.Visibility = inBottom ? Visibility.Visible : Visibility.Hidden;
            }
            internal void ChartAreaMouseLeave(object s, MouseEventArgs e)
            {
                // MouseMove stops firing once the pointer leaves, so the overlay is hidden here or
                // it would stay shown.
                pane.ZoomOverlay.Visibility = Visibility.Hidden;
            }
            internal void RootVisibleChanged(object s, DependencyPropertyChangedEventArgs e)
            {
                // Refreshes only when the root becomes visible. The hide transition does nothing.
                if (root.IsVisible)
                {
                    hfk.RefreshFocusChart(pane, false);
                }
            }
        }
        /// <summary>
        /// Each candle-size menu item gets its own instance holding its choice string. The click
        /// forwards that choice with the chart's pane.
        /// </summary>
        private sealed class CandleSizeChoiceContext
        {
            public string choice;
            public ahk chart;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                chart.hfk.SetFocusCandleSize(chart.pane, choice);
            }
        }
        /// <summary>
        /// Named-handler form of the AddOverlayButton click: it inverts the current flag, then
        /// saves, applies overlays, updates the controls and redraws in the same order.
        /// </summary>
        private sealed class OverlayToggleContext
        {
            public Action<bool> set;
            public Func<bool> get;
            public ahk chart;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                set(!get());
                SaveAsSeed(chart.pane);
                chart.hfk.SaveDockLayout();
                ApplyFocusOverlays(chart.pane);
                chart.hfk.UpdateFocusControls(chart.pane);
                chart.hfk.DrawFocusChart(chart.pane);
            }
        }
        /// <summary>
        /// Builds rows for a focus chart pane's popup menu and holds the pin, follow and overlay
        /// actions those rows run.
        /// </summary>
        private sealed class FocusMenuContext
        {
            public BrokeragePlusV2View view;
            public Popup popup;
            public StackPanel list;
            public FocusChartPane pane;
            /// <summary>
            /// Checked rows get a "✓" prefix and unchecked rows get spaces, so the labels line up
            /// in one column. The popup closes before act runs.
            /// </summary>
            internal void AddRow(string label, bool on, Action act, string tip)
            {
                var b = new Button { Content = (on ? "✓  " : "     ") + label, Style = (Style)view.FindResource("MenuRow"), ToolTip = tip };
                b.Click += (s, e) => { popup.IsOpen = false; act(); };
                list.Children.Add(b);
            }
            /// <summary>
            /// Clearing Pinned re-points the chart at the view's current detail symbol and account.
            /// The layout is then saved and rebuilt so the change is persisted and shown.
            /// </summary>
            internal void Unpin()
            {
                pane.Pinned = false;
                view.PointFocusChart(pane, view._detailSymbol, view._detailAccount);
                view.UpdateFocusControls(pane);
                view.SaveDockLayout();
                view.RebuildDockLayout();
            }
            /// <summary>
            /// Pinning and following linked symbols exclude each other here: pinning turns
            /// following off. ToggleFollowLinkedSymbols does the reverse.
            /// </summary>
            internal void TogglePin()
            {
                pane.Pinned = !pane.Pinned;
                if (pane.Pinned)
                {
                    pane.FollowLinkedSymbols = false;
                }
                // After unpinning, the pane goes back to the detail symbol. A newly pinned pane
                // with an empty Symbol is also pointed at it, so it has something to show.
                if (!pane.Pinned || string.IsNullOrEmpty(pane.Symbol))
                {
                    view.PointFocusChart(pane, view._detailSymbol, view._detailAccount);
                }
                view.UpdateFocusControls(pane);
                view.SaveDockLayout();
                view.RebuildDockLayout();
            }
            /// <summary>
            /// Turning follow on clears Pinned. Unlike TogglePin, this does not re-point the chart;
            /// it only saves and rebuilds the layout.
            /// </summary>
            internal void ToggleFollowLinkedSymbols()
            {
                pane.FollowLinkedSymbols = !pane.FollowLinkedSymbols;
                if (pane.FollowLinkedSymbols)
                {
                    pane.Pinned = false;
                }
                view.SaveDockLayout();
                view.RebuildDockLayout();
            }
            /// <summary>
            /// The row's state is captured when the menu is built, and the click writes !on rather
            /// than re-reading the pane. A row shown checked (on = true) always sets false. The
            /// popup closes on click, so the menu must be rebuilt to show the new state.
            /// </summary>
            internal void AddToggleRow(string label, bool on, Action<bool> set, string tip)
            {
                bool on2 = on;
                Action<bool> set2 = set;
                AddRow(label, on2, () => { set2(!on2); SaveAsSeed(pane); view.SaveDockLayout(); ApplyFocusOverlays(pane); view.UpdateFocusControls(pane); view.DrawFocusChart(pane); }, tip);
            }
            /// <summary>
            /// These setters are passed as the Action&lt;bool&gt; of AddToggleRow, one for each
            /// pane flag the menu exposes.
            /// </summary>
            internal void SetShowValueArea(bool v)
            {
                pane.ShowValueArea = v;
            }
            internal void SetValueAreaByTime(bool v)
            {
                pane.ValueAreaByTime = v;
            }
            internal void SetValueAreaSession(bool v)
            {
                pane.ValueAreaSession = v;
            }
            internal void SetShowRegression(bool v)
            {
                pane.ShowRegression = v;
            }
            internal void SetShowVwap(bool v)
            {
                pane.ShowVwap = v;
            }
            internal void SetShowPremarket(bool v)
            {
                pane.ShowPremarket = v;
            }
            internal void SetShowPostmarket(bool v)
            {
                pane.ShowPostmarket = v;
            }
        }
        /// <summary>
        /// Same close-then-run behavior as the FocusMenuContext.AddRow click lambda, as a named
        /// handler.
        /// </summary>
        private sealed class FocusMenuRowContext
        {
            public Action act;
            public FocusMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                menu.popup.IsOpen = false;
                act();
            }
        }
        /// <summary>
        /// Uses the snapshot in on, like AddToggleRow: Toggle writes !on whatever the pane holds
        /// now. It then runs the same save/apply/update/redraw sequence.
        /// </summary>
        private sealed class FocusMenuToggleContext
        {
            public Action<bool> set;
            public bool on;
            public FocusMenuContext menu;
            internal void Toggle()
            {
                set(!on);
                SaveAsSeed(menu.pane);
                menu.view.SaveDockLayout();
                ApplyFocusOverlays(menu.pane);
                menu.view.UpdateFocusControls(menu.pane);
                menu.view.DrawFocusChart(menu.pane);
            }
        }
        /// <summary>
        /// Per-pane header state for an extra positions pane. instanceId is appended to the segment
        /// name prefixes, so the status and type segments of different pane instances get different
        /// names.
        /// </summary>
        private sealed class PositionsHeaderContext
        {
            public BrokeragePlusV2View view;
            public string instanceId;
            public ExtraPositionsPane runtime;
            public StackPanel status;
            public StackPanel type;
            public FrameworkElement typeGroup;
            public StackPanel row;
            public Action fitTypeGroupAction;
            /// <summary>
            /// The segment starts checked when the runtime's StatusMode equals mode. Checking it
            /// clears AutoStatusPending before setting the new mode, then updates the status layout
            /// and rebuilds the dock.
            /// </summary>
            internal void AddStatusSegment(string text, PositionsStatusMode mode)
            {
                var b = view.NewSegment(text, "PositionsStatus_" + instanceId, runtime.StatusMode == mode);
                b.Checked += (s, e) =>
                {
                    runtime.AutoStatusPending = false;
                    runtime.StatusMode = mode;
                    view.UpdateExtraPositionsStatusLayout(runtime);
                    view.RebuildDockLayout();
                };
                status.Children.Add(b);
            }
            /// <summary>
            /// Each type segment stands for one long/short combination. Its starting checked state
            /// is true only when both runtime flags match that combination.
            /// </summary>
            internal void AddTypeSegment(string text, bool showLong, bool showShort)
            {
                var b = view.NewSegment(text, "PositionsType_" + instanceId, runtime.TypeShowLong == showLong && runtime.TypeShowShort == showShort);
                b.Checked += (s, e) =>
                {
                    // Skips the work when the chosen combination is already in effect, so
                    // rechecking the current segment does not rebuild the pane.
                    if (runtime.TypeShowLong == showLong && runtime.TypeShowShort == showShort)
                    {
                        return;
                    }
                    runtime.TypeShowLong = showLong;
                    runtime.TypeShowShort = showShort;
                    // The type label is recomputed before the pane is rebuilt, so the rebuild uses
                    // the new label. The dock layout is rebuilt last.
                    view.RecomputeExtraTypeLabel(runtime);
                    view.RebuildExtraPositionsPane(instanceId);
                    view.RebuildDockLayout();
                };
                type.Children.Add(b);
            }
            /// <summary>
            /// FitTypeGroup is deferred to Background priority so it runs after the pending layout
            /// pass, when row.ActualWidth reflects the new size. The delegate is created once and
            /// cached in fitTypeGroupAction. Every size change still queues its own call.
            /// </summary>
            internal void RowSizeChanged(object s, System.Windows.SizeChangedEventArgs e)
            {
                view.Dispatcher.BeginInvoke(fitTypeGroupAction ?? (fitTypeGroupAction = FitTypeGroup),
                    System.Windows.Threading.DispatcherPriority.Background);
            }
            /// <summary>
            /// willHide is true when long or short is filtered out. In that case the type group
            /// stays visible whatever the width.
            /// </summary>
            internal void FitTypeGroup()
            {
                bool willHide = !runtime.TypeShowLong || !runtime.TypeShowShort;
                // Measuring with infinite space gives each part its natural width, regardless of
                // what the current layout has allotted it.
                status.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                type.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                double accountW = 0;
                var ag = runtime.AccountGroup;
                if (ag != null)
                {
                    ag.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    accountW = ag.DesiredSize.Width;
                }
                // Example: account 120 + status 150 + type 140 with TitleRow 40 needs 450. A row
                // 430 wide collapses the type group unless a filter is active, and a row 460 wide
                // shows it. With no AccountGroup, the account width counts as 0.
                double needed = accountW + status.DesiredSize.Width
                              + type.DesiredSize.Width + TitleRow;
                typeGroup.Visibility = willHide || needed <= row.ActualWidth
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Named-handler form of the AddStatusSegment Checked lambda, holding one mode for each
        /// segment.
        /// </summary>
        private sealed class StatusSegmentContext
        {
            public PositionsStatusMode mode;
            public PositionsHeaderContext header;
            internal void OnChecked(object s, RoutedEventArgs e)
            {
                header.runtime.AutoStatusPending = false;
                header.runtime.StatusMode = mode;
                header.view.UpdateExtraPositionsStatusLayout(header.runtime);
                header.view.RebuildDockLayout();
            }
        }
        /// <summary>
        /// Named-handler form of the AddTypeSegment Checked lambda, including the same early return
        /// when nothing changed.
        /// </summary>
        private sealed class TypeSegmentContext
        {
            public bool showLong;
            public bool showShort;
            public PositionsHeaderContext header;
            internal void OnChecked(object s, RoutedEventArgs e)
            {
                if (header.runtime.TypeShowLong == showLong && header.runtime.TypeShowShort == showShort)
                {
                    return;
                }
                header.runtime.TypeShowLong = showLong;
                header.runtime.TypeShowShort = showShort;
                header.view.RecomputeExtraTypeLabel(header.runtime);
                header.view.RebuildExtraPositionsPane(header.instanceId);
                header.view.RebuildDockLayout();
            }
        }
        /// <summary>
        /// Builds the strategies popup as a list of button groups. AddRow appends to whichever list
        /// group currently points at, so NewGroup must run before the first row of each section.
        /// </summary>
        private sealed class StrategiesMenuContext
        {
            public List<List<Button>> groups;
            public List<Button> group;
            public BrokeragePlusV2View view;
            public Popup popup;
            public List<TradingStrategy> countedToday;
            internal void NewGroup()
            {
                // The assignment inside Add makes the new list both the current group and the last
                // entry of groups.
                groups.Add(group = new List<Button>());
            }
            /// <summary>
            /// The popup closes before onClick runs. A null tip leaves the row without a tooltip.
            /// </summary>
            internal void AddRow(string label, Action onClick, string tip = null)
            {
                var b = new Button { Content = label, Style = (Style)view.FindResource("MenuRow"), ToolTip = tip };
                b.Click += (s, e) => { popup.IsOpen = false; onClick(); };
                group.Add(b);
            }
            internal void SwitchOnSelected()
            {
                view.SwitchOn(view.SelectedStrategies());
            }
            /// <summary>
            /// Disables each selected strategy in turn. With no robot or no StrategyRunner, the
            /// null-conditional calls make this do nothing.
            /// </summary>
            internal void DisableSelected()
            {
                foreach (var strat in view.SelectedStrategies())
                {
                    view._robot?.StrategyRunner?.Disable(strat);
                }
            }
            internal void StopAll()
            {
                view._robot?.StrategyRunner?.StopAll();
            }
            /// <summary>
            /// Resets the strategies collected in countedToday when the menu was built, not the
            /// current selection.
            /// </summary>
            internal void ResetToday()
            {
                view._robot?.StrategyRunner?.ResetToday(countedToday);
            }
            internal void SelectAll()
            {
                view._strategiesGrid.SelectAll();
            }
            internal void SelectStrategiesOn()
            {
                view.SelectStrategies(true);
            }
            internal void SelectStrategiesOff()
            {
                view.SelectStrategies(false);
            }
        }
        /// <summary>
        /// Close-then-run named handler for one strategies menu row.
        /// </summary>
        private sealed class StrategiesMenuRowContext
        {
            public Action onClick;
            public StrategiesMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                menu.popup.IsOpen = false;
                onClick();
            }
        }
        /// <summary>
        /// Single-strategy menu. Rows carry an enabled flag instead of a tooltip, so an action can
        /// be shown but not clickable.
        /// </summary>
        private sealed class StrategyMenuContext
        {
            public BrokeragePlusV2View view;
            public Popup popup;
            public StackPanel list;
            internal void AddRow(string label, Action onClick, bool enabled = true)
            {
                var b = new Button { Content = label, Style = (Style)view.FindResource("MenuRow"), IsEnabled = enabled };
                b.Click += (s, e) => { popup.IsOpen = false; onClick(); };
                list.Children.Add(b);
            }
        }
        /// <summary>
        /// Close-then-run named handler for one single-strategy menu row.
        /// </summary>
        private sealed class StrategyMenuRowContext
        {
            public Action onClick;
            public StrategyMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                menu.popup.IsOpen = false;
                onClick();
            }
        }
        /// <summary>
        /// Binds one strategy to the menu's actions. Actions backed by list-taking APIs wrap the
        /// strategy in a one-element list. Calls through _robot, StrategyRunner or Store are
        /// skipped when any of those is null.
        /// </summary>
        private sealed class StrategyActionsContext
        {
            public TradingStrategy strategy;
            public StrategyMenuContext menu;
            internal void Disable()
            {
                menu.view._robot?.StrategyRunner?.Disable(strategy);
            }
            internal void SwitchOn()
            {
                menu.view.SwitchOn(new List<TradingStrategy> { strategy });
            }
            internal void Edit()
            {
                menu.view.EditStrategy(strategy);
            }
            internal void Delete()
            {
                menu.view.DeleteStrategies(new List<TradingStrategy> { strategy });
            }
            internal void ResetToday()
            {
                menu.view._robot?.StrategyRunner?.ResetToday(new List<TradingStrategy> { strategy });
            }
            internal void SaveAsTemplate()
            {
                menu.view.Store?.SaveAsTemplate(strategy);
            }
            internal void GoToAlertWindow()
            {
                menu.view.GoToAlertWindow(strategy);
            }
        }
        /// <summary>
        /// Row-level money machine menu. The two stop actions differ only in the bool passed to
        /// StopMoneyMachineSessions for this row.
        /// </summary>
        private sealed class MoneyMachineRowMenuContext
        {
            public BrokeragePlusV2View view;
            public Popup popup;
            public StackPanel list;
            public MoneyMachineRowViewModel row;
            internal void AddRow(string label, Action onClick)
            {
                var b = new Button { Content = label, Style = (Style)view.FindResource("MenuRow") };
                b.Click += (s, e) => { popup.IsOpen = false; onClick(); };
                list.Children.Add(b);
            }
            internal void StopRowSessionsWithOption()
            {
                view.StopMoneyMachineSessions(row, true);
            }
            internal void StopRowSessionsWithoutOption()
            {
                view.StopMoneyMachineSessions(row, false);
            }
        }
        /// <summary>
        /// Close-then-run named handler for one row-menu item.
        /// </summary>
        private sealed class MoneyMachineRowMenuItemContext
        {
            public Action onClick;
            public MoneyMachineRowMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                menu.popup.IsOpen = false;
                onClick();
            }
        }
        /// <summary>
        /// Like the row menu, but it also offers stop-all actions, which pass null instead of a
        /// row.
        /// </summary>
        private sealed class MoneyMachineMenuContext
        {
            public BrokeragePlusV2View view;
            public Popup popup;
            public StackPanel list;
            public MoneyMachineRowViewModel row;
            internal void AddRow(string label, Action onClick)
            {
                var b = new Button { Content = label, Style = (Style)view.FindResource("MenuRow") };
                b.Click += (s, e) => { popup.IsOpen = false; onClick(); };
                list.Children.Add(b);
            }
            internal void StopRowSessionsWithOption()
            {
                view.StopMoneyMachineSessions(row, true);
            }
            internal void StopRowSessionsWithoutOption()
            {
                view.StopMoneyMachineSessions(row, false);
            }
            internal void StopAllSessionsWithOption()
            {
                view.StopMoneyMachineSessions(null, true);
            }
            internal void StopAllSessionsWithoutOption()
            {
                view.StopMoneyMachineSessions(null, false);
            }
        }
        /// <summary>
        /// Close-then-run named handler for one money machine menu item.
        /// </summary>
        private sealed class MoneyMachineMenuItemContext
        {
            public Action onClick;
            public MoneyMachineMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                menu.popup.IsOpen = false;
                onClick();
            }
        }
        /// <summary>
        /// Bundles the style, converters, grid and runtime used when building extra positions
        /// columns. As a struct it is copied when assigned or passed by value.
        /// </summary>
        private struct ExtraPositionsColumnsContext
        {
            public System.Windows.Style headerRight;
            public System.Windows.Data.IValueConverter money;
            public System.Windows.Data.IValueConverter pnlBrush;
            public System.Windows.Data.IValueConverter changeHeatForeground;
            public System.Windows.Data.IValueConverter changeHeat;
            public DataGrid grid;
            public ExtraPositionsPane runtime;
        }
        /// <summary>
        /// Account picker rows get a check mark when value equals current (a string comparison).
        /// Clicking a row closes the popup and sets the value as the orders account combo's
        /// selected item, so the combo's own selection handling takes over from there.
        /// </summary>
        private sealed class AccountMenuContext
        {
            public string current;
            public BrokeragePlusV2View view;
            public Popup popup;
            public StackPanel list;
            internal void AddRow(string label, string tip, string value)
            {
                var b = new Button { Content = (value == current ? "✓  " : "     ") + label, Style = (Style)view.FindResource("MenuRow"), ToolTip = tip };
                b.Click += (s, e2) => { popup.IsOpen = false; view.ordersAccountCombo.SelectedItem = value; };
                list.Children.Add(b);
            }
        }
        /// <summary>
        /// Named-handler form of the account row click, holding the row's value.
        /// </summary>
        private sealed class AccountMenuRowContext
        {
            public string value;
            public AccountMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e2)
            {
                menu.popup.IsOpen = false;
                menu.view.ordersAccountCombo.SelectedItem = value;
            }
        }
        /// <summary>
        /// Generic action popup. Each row closes the popup and then runs its action.
        /// </summary>
        private sealed class ActionMenuContext
        {
            public BrokeragePlusV2View view;
            public Popup popup;
            public StackPanel list;
            internal void AddRow(string label, string tip, Action onClick)
            {
                var b = new Button { Content = label, Style = (Style)view.FindResource("MenuRow"), ToolTip = tip };
                b.Click += (s, e2) => { popup.IsOpen = false; onClick(); };
                list.Children.Add(b);
            }
        }
        private sealed class ActionMenuRowContext
        {
            public Action onClick;
            public ActionMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e2)
            {
                menu.popup.IsOpen = false;
                onClick();
            }
        }
        private enum DockZone { Center, Left, Right, Top, Bottom }
        /// <summary>
        /// Menu for a floating panel window. NewRow returns the button without adding it to any
        /// panel, so the caller decides where it goes.
        /// </summary>
        private sealed class PanelWindowMenuContext
        {
            public BrokeragePlusV2View view;
            public Popup popup;
            public BrokeragePlusV2PanelWindow window;
            public PaneInstance instance;
            internal Button NewRow(string label, Action onClick)
            {
                var b = new Button { Content = label, Style = (Style)view.FindResource("MenuRow") };
                b.Click += (s, e) => { popup.IsOpen = false; onClick(); };
                return b;
            }
            /// <summary>
            /// A null target sends the window back to the main dock. PanelWindowDockTargetContext
            /// passes a specific dock form instead.
            /// </summary>
            internal void MoveToMainDock()
            {
                window.MoveToDock(null);
            }
            /// <summary>
            /// Closes the popup first, then brings the pane instance back by its InstanceId with
            /// true as the second argument.
            /// </summary>
            internal void BringBackClick(object s, RoutedEventArgs e)
            {
                popup.IsOpen = false;
                view.BringBack(instance.InstanceId, true);
            }
        }
        /// <summary>
        /// Close-then-run named handler for one panel window menu row.
        /// </summary>
        private sealed class PanelWindowMenuRowContext
        {
            public Action onClick;
            public PanelWindowMenuContext menu;
            internal void OnClick(object s, RoutedEventArgs e)
            {
                menu.popup.IsOpen = false;
                onClick();
            }
        }
        /// <summary>
        /// Holds one dock form per target menu entry, so each entry moves the window to its own
        /// target.
        /// </summary>
        private sealed class PanelWindowDockTargetContext
        {
            public CyleNia.TIProGUI.MainDockForm target;
            public PanelWindowMenuContext menu;
            internal void MoveToTarget()
            {
                menu.window.MoveToDock(target);
            }
        }
        /// <summary>
        /// good tells the notifier whether the alert is favorable, separately from its heading and
        /// body text.
        /// </summary>
        private interface IEquityAlertNotifier
        {
            void Notify(string heading, string body, bool good);
        }
        private enum MomentumState { Live, Sample, NoBarsYet, Resuming, Stale }
        private enum OrdersGroupFilter { All, Working, Completed }
        private enum PaneKind
        {
            Positions,
            Orders,
            Executions,
            Messages,
            Accounts,
            Summary,
            EquityCurve,
            PnlDetail,
            FocusChart,
            Strategies,
            MoneyMachine,
            Journal
        }
        /// <summary>
        /// Both is its own mode, not a combination of the other two. AddStatusSegment marks a
        /// segment checked by exact equality with the runtime's StatusMode.
        /// </summary>
        private enum PositionsStatusMode { Open, Closed, Both }
        private enum PositionsView { Table, Cards, Bars, Tiles }
        private enum TicketMode { Hidden, Docked, Sliding, Floating }
    }
}
