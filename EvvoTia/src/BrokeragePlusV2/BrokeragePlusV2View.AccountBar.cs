/*
 * Drives the account bar of the brokerage view. It sums per-account today's P&L and open-position
 * counts from the robot's positions, then orders and filters connected accounts into the rail and
 * draws a P&L sparkline for each. It lays the bar out on whichever window edge the settings name.
 * RecomputeHero feeds RefreshAccountRail, which rebuilds grids, order and execution filters and
 * extra positions panes only when the set of connected accounts changes. Scale, edge and rail
 * order live in BrokeragePlusV2Settings and are saved when changed. It also decides which
 * positions pane the equity curve follows and resolves each positions pane's account and strategy
 * scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        // Per-account today's P&L and open-position counts for the account rows.
        private void RecomputeAccountsToday()
        {
            // Sums SessionTodayProfit over every position of an account, flat ones included, so
            // closed trades still count toward today. Positions without an account are skipped,
            // since a null key would make ToDictionary throw.
            var today = _robot.PositionsList
                .Where(p => p.Account != null)
                .GroupBy(p => p.Account)
                .ToDictionary(g => g.Key, g => g.Sum(p => BrokeragePlusV2Engine.SessionTodayProfit(p)));
            // Only positions with nonzero shares count as open. For example, three positions on
            // one account with one of them flat gives a count of 2.
            var open = _robot.PositionsList
                .Where(p => p.Account != null && p.Shares != 0)
                .GroupBy(p => p.Account)
                .ToDictionary(g => g.Key, g => g.Count());
            // Accounts missing from both dictionaries are set to 0, so values from an earlier pass
            // never linger on a row.
            foreach (var account in Accounts)
            {
                account.OpenPositions = open.TryGetValue(account.Model, out var count) ? count : 0;
                account.Today = today.TryGetValue(account.Model, out var pnl) ? (double)pnl : 0;
            }
        }

        private void RecomputeHero()
        {
            // Row figures are refreshed first so the label and the rail below reflect current
            // positions.
            RecomputeAccountsToday();
            var selected = Accounts.Where(a => a.IsFilterSelected).ToList();
            // True when no accounts are loaded or every row is selected. With no rows, the
            // selected count is 0, so the label reads "All accounts" rather than "None selected".
            var all = Accounts.Count == 0 || selected.Count == Accounts.Count;
            // The single-selection check comes first. One of one account shows that account's
            // name, two of five shows "2 selected", and none of five shows "None selected".
            AccountFilterLabel = selected.Count == 1 ? selected[0].Name
                : all ? "All accounts"
                : selected.Count == 0 ? "None selected"
                : selected.Count + " selected";
            RefreshAccountRail();
        }

        private BrokeragePlusV2View.PaneInstance ActiveTab()
        {
            // Returns the active pane of the first group that has one, in AllGroups order, or null
            // when no group has an active pane.
            return AllGroups()
                .Select(g => g.Active)
                .FirstOrDefault(a => a != null);
        }

        private void RefreshEquityCurveTrackedTab()
        {
            // Only positions panes that are the active tab of a group, or that sit in a popped-out
            // window, are candidates.
            if (_robot == null) return;
            var previous = _equityCurveTrackedInstanceId;
            var positionsIds = AllGroups()
                .Select(g => g.Active)
                .Concat(_popped.Values.Select(p => p.Instance))
                .Where(a => a != null && a.Kind == PaneKind.Positions)
                .Select(a => a.InstanceId)
                .ToList();
            // A pane counts as newly opened when it was not in the previous snapshot and is not
            // already tracked. The first such pane in group order wins.
            var opened = positionsIds.FirstOrDefault(id =>
                id != previous && !_activePositionsIds.Contains(id));
            // The snapshot is replaced on each call, so a pane is treated as newly opened only
            // once.
            _activePositionsIds = new HashSet<string>(positionsIds);
            if (opened != null)
            {
                // A positions pane just opened — the new tab takes the
                // curve.
                _equityCurveTrackedInstanceId = opened;
            }
            else if (previous == null
                || !AllOpenInstances().Any(i => i.InstanceId == previous))
            {
                // Tracked pane gone — the first remaining positions tab
                // adopts the curve.
                _equityCurveTrackedInstanceId =
                    AllOpenInstances().FirstOrDefault(i => i.Kind == PaneKind.Positions)?.InstanceId;
            }
            // Equity curves are redrawn only when the tracked pane actually changed, not on every
            // refresh.
            if (_equityCurveTrackedInstanceId != previous)
                UpdateEquityCurves();
        }

        private void TrackEquityCurvePositions(string instanceId)
        {
            // Null ids and the pane already tracked are ignored, so no redundant redraw happens.
            if (instanceId == null || instanceId == _equityCurveTrackedInstanceId) return;
            _equityCurveTrackedInstanceId = instanceId;
            UpdateEquityCurves();
        }

        // One positions pane's scope — selected accounts intersected with
        // loaded ones.
        private HashSet<string> EffectiveAccounts(ExtraPositionsPane runtime)
        {
            // A null result means no account filter, and callers then show every account.
            var selected = runtime?.SelectedAccounts;
            if (selected == null || selected.Count == 0)
                return null;
            // Before any accounts load, the saved selection is returned unchanged so the pane
            // keeps its choice.
            if (Accounts.Count == 0)
                return selected;
            // Names not among the loaded accounts are dropped. If none remain, the result falls
            // back to null, so a pane whose chosen accounts are all missing shows all accounts
            // rather than none.
            var scoped = new HashSet<string>(selected.Where(name =>
                Accounts.Any(a => a.Name == name)));
            return scoped.Count > 0 ? scoped : null;
        }

        private List<AccountRowViewModel> AccountsForPositionsInstance(string instanceId)
        {
            // Unknown or null ids, and panes with no effective filter, get every account.
            if (instanceId != null && _extraPositionsPanes.TryGetValue(instanceId, out var runtime))
            {
                var scoped = EffectiveAccounts(runtime);
                return scoped == null
                    ? Accounts.ToList()
                    : Accounts.Where(a => scoped.Contains(a.Name)).ToList();
            }

            return Accounts.ToList();
        }

        // Strategy scope of one positions pane — null = all strategies.
        private HashSet<string> StrategiesForPositionsInstance(string instanceId)
        {
            // Callers must treat a null result as no strategy filter.
            return instanceId != null && _extraPositionsPanes.TryGetValue(instanceId, out var runtime)
                ? runtime.SelectedStrategies
                : null;
        }

        private string StrategyLabelForPositionsInstance(string instanceId)
        {
            // Falls back to "All" when the id has no pane runtime, matching the unfiltered case.
            return instanceId != null && _extraPositionsPanes.TryGetValue(instanceId, out var runtime)
                ? runtime.StrategyLabel
                : "All";
        }

        private string LabelForPositionsInstance(string instanceId)
        {
            // Falls back to "All accounts", the same wording RecomputeHero uses for an unfiltered
            // bar.
            return instanceId != null && _extraPositionsPanes.TryGetValue(instanceId, out var runtime)
                ? runtime.AccountLabel
                : "All accounts";
        }

        // Accounts currently flagged as connected.
        private List<AccountRowViewModel> ConnectedAccounts
        {
            // Builds a new list on each read, so callers get a snapshot that later changes to
            // Accounts do not affect.
            get { return Accounts.Where(a => a != null && a.IsConnected).ToList(); }
        }

        // A broker counts as live when its own probe says so, or when the
        // engine has not seen the user disconnect it.
        private static bool BrokerIsLive(Account account)
        {
            // A missing broker, or a probe that throws, counts as not live. When the probe says
            // disconnected, the broker still counts as live unless the engine exists and records a
            // user disconnect.
            IBroker broker = account?.Broker;
            if (broker == null) return false;
            try { if (broker.IsConnected()) return true; } catch { return false; }
            var engine = BrokeragePlusV2Engine.Existing;
            return engine == null || !engine.UserDisconnected(broker);
        }

        private void RefreshAccountRail()
        {
            // Hidden accounts are left off the rail but still count in the connected key below, so
            // hiding one does not trigger the full rebuild.
            var hidden = HeroHiddenAccounts();
            var connected = ConnectedAccounts.Where(a => !hidden.Contains(a.Name)).ToList();
            // Custom rail ordering; anything not in the saved order trails
            // in its current order. The saved order is written by
            // PersistAccountRailOrder.
            var savedOrder = BrokeragePlusV2Settings.Instance.AccountRailOrder;
            if (!string.IsNullOrEmpty(savedOrder))
            {
                // Unranked accounts get int.MaxValue, and OrderBy is stable. For example, saved
                // "B,A" with connected [A,C,B] gives ranks A=1, C=MaxValue, B=0, so the rail reads
                // B, A, C.
                var order = savedOrder.Split(',').ToList();
                connected = connected.OrderBy(a =>
                {
                    var rank = order.IndexOf(a.Name);
                    return rank < 0 ? int.MaxValue : rank;
                }).ToList();
            }
            // The bound collection is emptied and refilled in the computed order.
            RailAccounts.Clear();
            foreach (var account in connected)
                RailAccounts.Add(account);
            // Tile marking runs after the rail holds its final order.
            MarkRailTiles();
            // Rebuild the account-dependent views only when the set of
            // connected accounts changes.
            var connectedKey = string.Join(",",
                ConnectedAccounts.Select(a => a.Name).OrderBy(n => n, StringComparer.Ordinal));
            // The key is sorted ordinally, so reordering or hiding accounts leaves it unchanged
            // and the expensive rebuild below is skipped.
            if (_lastConnectedAccountKey == connectedKey)
                return;
            _lastConnectedAccountKey = connectedKey;
            RebuildGridAccounts();
            PopulateOrdersAccountFilter();
            PopulateExecutionsAccountFilter();
            // Keys are copied first so the loop does not enumerate the dictionary while panes are
            // rebuilt. Each id is looked up again before its label and toggle content are
            // refreshed.
            foreach (var id in _extraPositionsPanes.Keys.ToList())
            {
                if (_extraPositionsPanes.TryGetValue(id, out var extraRuntime))
                {
                    RecomputeExtraAccountLabel(extraRuntime);
                    if (extraRuntime.AccountToggle != null)
                        extraRuntime.AccountToggle.Content = AccountFilterContent(extraRuntime);
                }
                RebuildExtraPositionsPane(id);
            }
            // Orders, executions and the dock layout are rebuilt after the per-pane rebuilds.
            RebuildOrders();
            RebuildExecutions();
            RebuildDockLayout();
        }

        private void PersistAccountRailOrder()
        {
            // Starts from the on-screen order and splices in saved names that are not on screen.
            var order = RailAccounts.Select(a => a.Name).ToList();
            var current = (BrokeragePlusV2Settings.Instance.AccountRailOrder ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var saved in current)
            {
                // Example: saved "A,X,B" with rail [B,A] and X disconnected. X's nearest earlier
                // on-screen name is A, so X goes after A, and the saved value becomes "B,A,X".
                if (order.Contains(saved)) continue;
                // Keep the relative positions of accounts not on screen
                // (disconnected) between the on-screen names saved around
                // them.
                var previous = current.Take(current.IndexOf(saved))
                    .LastOrDefault(n => order.Contains(n));
                // A saved name with no on-screen name before it in the old order goes to the
                // front.
                order.Insert(previous == null ? 0 : order.IndexOf(previous) + 1, saved);
            }
            BrokeragePlusV2Settings.Instance.AccountRailOrder = string.Join(",", order);
            BrokeragePlusV2Settings.Instance.Save();
        }

        // Accounts hidden from the bar, one per line in the settings.
        private static HashSet<string> HeroHiddenAccounts()
        {
            // Empty lines are dropped, so an empty or null setting hides nothing.
            return new HashSet<string>((BrokeragePlusV2Settings.Instance.HeroHiddenAccounts ?? "")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private void ApplyHeroScale(double scale)
        {
            // The scale is clamped to HeroMinScale..HeroMaxScale before use or storage, so drags
            // cannot push it out of range.
            scale = Math.Max(HeroMinScale, Math.Min(HeroMaxScale, scale));
            _heroScaleValue = scale;
            heroScale.ScaleX = scale;
            heroScale.ScaleY = scale;
            // Padding grows with scale and is rounded with Math.Round's default midpoint rule. At
            // scale 1.25, vertical padding is 12.5, which rounds to 12, and horizontal padding is
            // 8.75, which rounds to 9.
            var pad = Math.Round((AccountBarIsVertical ? 10 : 7) * scale);
            if (AccountBarIsVertical)
            {
                heroScroll.Margin = new Thickness(6, pad, 6, pad);
                // A vertical bar is as wide as one scaled card. A horizontal bar uses NaN, which
                // lets WPF size the width automatically.
                heroBar.Width = HeroCardWidth * scale;
            }
            else
            {
                heroScroll.Margin = new Thickness(23, pad, 4, pad);
                heroBar.Width = double.NaN;
            }
            ApplyMomentumPlacement();
            ApplyMomentumVisible();
            // Compact cards drop the sparkline.
            var sparkline = scale >= MomentumLeavesBelow ? Visibility.Visible : Visibility.Collapsed;
            // The property and its change notice move only when the scale crosses
            // MomentumLeavesBelow. Sparklines are redrawn on becoming visible because
            // RefreshSparklines does nothing while they are hidden.
            if (sparkline != HeroSparklineVisibility)
            {
                HeroSparklineVisibility = sparkline;
                OnPropertyChanged(nameof(HeroSparklineVisibility));
                if (sparkline == Visibility.Visible)
                    RefreshSparklines();
            }
        }

        // Full hero cards only — the compact bar has no per-account sparkline.
        public Visibility HeroSparklineVisibility { get; private set; }

        // One P&L sparkline per rail account, built from its positions'
        // session series.
        private void RefreshSparklines()
        {
            // Does nothing while the bar or the sparklines are hidden, so the lines can be stale
            // until ApplyHeroScale shows them again.
            if (_robot == null || heroBar.Visibility != Visibility.Visible || HeroSparklineVisibility != Visibility.Visible)
                return;
            // The positions list is snapshotted once and then filtered per account by reference to
            // the account model.
            var all = _robot.PositionsList.ToList();
            var showPremarket = BrokeragePlusV2Settings.Instance.EquityCurveShowPremarket;
            foreach (var account in RailAccounts.ToList())
            {
                var series = BuildPnlSeries(all.Where(p => p.Account == account.Model), null, showPremarket);
                double zeroAt, smin, smax;
                // zeroAt, smin and smax come from the downsampled series and decide the line's
                // coloring.
                account.Sparkline = SparklineGeometry(series, out zeroAt, out smin, out smax);
                account.SparklineBrush = SparklineBrush(zeroAt, smin, smax);
            }
        }

        // All-gain line green, all-loss red, flat gray; a line crossing zero
        // switches from gain to loss color at zero.
        private Brush SparklineBrush(double zeroAt, double min, double max)
        {
            // Hard-coded colors stand in when the theme has no GainBrush or LossBrush resource.
            var gain = (TryFindResource("GainBrush") as SolidColorBrush)?.Color
                ?? Color.FromRgb(0x3F, 0xB9, 0x50);
            var loss = (TryFindResource("LossBrush") as SolidColorBrush)?.Color
                ?? Color.FromRgb(0xE5, 0x53, 0x4B);
            Brush brush;
            // Non-negative data is drawn in the gain color when any point is above zero, and in
            // the dim text color when the line sits at zero.
            if (min >= 0)
                brush = new SolidColorBrush(max > 0
                    ? gain : (TryFindResource("TextDimBrush") as SolidColorBrush)?.Color ?? Colors.Gray);
            else if (max <= 0)
                brush = new SolidColorBrush(loss);
            else
                brush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0), EndPoint = new Point(0, 1),
                    GradientStops =
                    {
                        new GradientStop(gain, 0),
                        new GradientStop(gain, zeroAt), new GradientStop(loss, zeroAt),
                        new GradientStop(loss, 1),
                    },
                };
            // Freezing makes the brush immutable, which WPF allows to be shared across threads and
            // rendered more cheaply.
            brush.Freeze();
            return brush;
        }

        // Downsample to ~48 points and map into a unit box (Y flipped: up is
        // up). Returns zeroAt = where $0 falls along the 0..1 top-down axis
        // (0.5 when the line is flat).
        private static Geometry SparklineGeometry(List<(DateTime At, double RawPnl)> series,
            out double zeroAt, out double min, out double max)
        {
            // Defaults returned with a null geometry when the series has fewer than two samples.
            zeroAt = 0.5;
            min = 0;
            max = 0;
            if (series == null || series.Count < 2)
                return null;

            // The step keeps at most about 47 sampled points plus the last one. With 95 samples
            // the step is 2, giving indices 0,2,…,92 plus index 94, which is 48 points; with 10
            // samples the step is 1 and every point is kept.
            var step = Math.Max(1.0, (series.Count - 1) / 47.0);
            var points = new List<double>();
            for (var i = 0.0; i < series.Count - 1; i += step)
                points.Add(series[(int)i].RawPnl);
            points.Add(series[series.Count - 1].RawPnl);
            min = points.Min();
            max = points.Max();
            var span = max - min;
            // zeroAt is the fraction of the height from the top down to $0. With min -50 and max
            // 150 the span is 200, so zeroAt is 0.75. All-positive data gives a ratio above 1,
            // which is clamped to 1; for example, min 10 and max 30 gives 1.5, clamped to 1.
            zeroAt = span <= 0 ? 0.5 : Math.Max(0, Math.Min(1, max / span));
            var geom = new StreamGeometry();
            using (var ctx = geom.Open())
            {
                // Invisible diagonal pins the bounds to the unit box.
                ctx.BeginFigure(new Point(0, 0), false, false);
                ctx.LineTo(new Point(1, 1), false, false);
                for (var i = 0; i < points.Count; i++)
                {
                    // X coordinates spread the points evenly from 0 to 1.
                    var x = points.Count == 1 ? 0 : (double)i / (points.Count - 1);
                    // Y is inverted because screen Y grows downward, so the highest P&L sits at 0.
                    // A flat line is centred at 0.5.
                    var y = span <= 0 ? 0.5 : 1 - (points[i] - min) / span;
                    // The first data point starts its own figure so no stroke joins it to the
                    // invisible diagonal.
                    if (i == 0)
                        ctx.BeginFigure(new Point(x, y), false, false);
                    else
                        ctx.LineTo(new Point(x, y), true, true);
                }
            }
            geom.Freeze();
            return geom;
        }

        // Persist only — the scale itself is applied live on every DragDelta.
        private void SaveHeroScale()
        {
            // Invariant culture keeps the decimal separator stable across locales, and "0.###"
            // keeps up to three decimals, so 1.23456 is saved as "1.235".
            BrokeragePlusV2Settings.Instance.HeroScale = _heroScaleValue.ToString("0.###", CultureInfo.InvariantCulture);
            BrokeragePlusV2Settings.Instance.Save();
        }

        /// <summary>
        /// Intentionally empty; scaling happens in DragDelta and saving in DragCompleted.
        /// </summary>
        private void HeroResize_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void HeroResize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Dragging away from the bar's edge grows the cards.
            var outward = AccountBarIsVertical
                ? (AccountBarEdge == "Right" ? -e.HorizontalChange : e.HorizontalChange)
                : (AccountBarAtBottom ? -e.VerticalChange : e.VerticalChange);
            // Each drag delta is converted to a scale change relative to the card size, so
            // dragging by one full card height on a horizontal bar adds 1.0 before clamping. On
            // the Right and Bottom edges the sign is flipped so outward still means larger.
            ApplyHeroScale(_heroScaleValue + (AccountBarIsVertical
                ? outward / HeroCardWidth
                : outward / HeroCardHeight));
        }

        private void HeroResize_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveHeroScale();
        }

        // Double-click on the grip resets the cards to the default size.
        private void HeroResize_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks pass through untouched so dragging the grip still works.
            if (e.ClickCount < 2) return;
            e.Handled = true;
            ApplyHeroScale(1.0);
            SaveHeroScale();
        }

        private string AccountBarEdge
        {
            get
            {
                // Matching ignores case, and a null, empty or unrecognised value falls back to
                // "Top".
                switch ((BrokeragePlusV2Settings.Instance.AccountBarEdge ?? "").ToLowerInvariant())
                {
                    case "bottom": return "Bottom";
                    case "left": return "Left";
                    case "right": return "Right";
                    default: return "Top";
                }
            }
        }

        private bool AccountBarAtBottom { get { return AccountBarEdge == "Bottom"; } }

        private bool AccountBarIsVertical
        {
            get
            {
                var edge = AccountBarEdge;
                return edge == "Left" || edge == "Right";
            }
        }

        /// <summary>
        /// The change notice is raised only when the margin really differs, so redundant layout
        /// passes are avoided.
        /// </summary>
        public Thickness RailTileMargin
        {
            get { return _railTileMargin; }
            private set
            {
                if (_railTileMargin == value)
                    return;
                _railTileMargin = value;
                OnPropertyChanged(nameof(RailTileMargin));
            }
        }

        private void ApplyAccountBarEdge()
        {
            var edge = AccountBarEdge;
            var vertical = AccountBarIsVertical;
            var left = edge == "Left";
            var bottom = edge == "Bottom";
            // Gap after each tile along the bar.
            RailTileMargin = vertical ? new Thickness(0, 0, 0, 8)
                : new Thickness(0, 0, 8, 0);
            heroScroll.Margin = vertical
                ? new Thickness(left ? 8 : 10, 8, left ? 10 : 8, 8)
                : new Thickness(23, 10, 4, 10);
            // Vertical bars occupy row 2 in column 0 or 2. Horizontal bars span all three columns
            // in row 1 for the top edge or row 3 for the bottom edge.
            Grid.SetRow(heroBar, vertical ? 2 : bottom ? 3 : 1);
            Grid.SetColumn(heroBar, vertical ? (left ? 0 : 2) : 0);
            Grid.SetColumnSpan(heroBar, vertical ? 1 : 3);
            heroBar.BorderThickness = vertical
                ? left ? new Thickness(0, 0, 1, 0) : new Thickness(1, 0, 0, 0)
                : bottom ? new Thickness(0, 1, 0, 0) : new Thickness(0, 0, 0, 1);
            // The items panel is rebuilt from a XAML string so the stack direction follows the
            // bar's orientation.
            heroItems.ItemsPanel = (ItemsPanelTemplate)System.Windows.Markup.XamlReader.Parse(
                "<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>"
                + "<StackPanel Orientation='" + (vertical ? "Vertical" : "Horizontal") + "' /></ItemsPanelTemplate>");
            // Only the axis the bar runs along can scroll. The horizontal scrollbar is hidden
            // rather than disabled, so scrolling still works without a visible bar.
            heroScroll.VerticalScrollBarVisibility = vertical ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            heroScroll.HorizontalScrollBarVisibility = vertical ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Hidden;
            // Grip sits on the inner side of the bar.
            heroResizeGrip.Width = vertical ? 7 : double.NaN;
            heroResizeGrip.Height = vertical ? double.NaN : 7;
            heroResizeGrip.Cursor = vertical ? Cursors.SizeWE : Cursors.SizeNS;
            heroResizeGrip.HorizontalAlignment = vertical
                ? (left ? HorizontalAlignment.Right : HorizontalAlignment.Left) : HorizontalAlignment.Stretch;
            heroResizeGrip.VerticalAlignment = vertical ? VerticalAlignment.Stretch
                : (bottom ? VerticalAlignment.Top : VerticalAlignment.Bottom);
            heroMoveGrip.Width = vertical ? 22 : 23;
            heroMoveGrip.Height = double.NaN;
            heroMoveGrip.HorizontalAlignment = HorizontalAlignment.Left;
            heroMoveGrip.HorizontalContentAlignment = vertical ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            heroMoveGrip.Padding = vertical ? new Thickness(0) : new Thickness(10, 0, 0, 0);
            heroMoveGrip.VerticalAlignment = VerticalAlignment.Stretch;
            // On the side edges the move grip and the menu button share the
            // header row; on top/bottom the header row is hidden.
            heroHeader.Visibility = vertical ? Visibility.Visible : Visibility.Collapsed;
            // On side edges both controls move into the header host; otherwise Reparent sends them
            // back to the bar's own panel.
            Reparent(heroMenuButton, vertical ? heroHeaderHost : null, Dock.Right);
            Reparent(heroMoveGrip, vertical ? heroHeaderHost : null, Dock.Left);
            if (!vertical)
            {
                // Back in the bar's panel, grid positions put the move grip in the left column and
                // the menu button in the right column.
                Grid.SetRow(heroMoveGrip, 1);
                Grid.SetColumn(heroMoveGrip, 0);
                Grid.SetRow(heroMenuButton, 1);
                Grid.SetColumn(heroMenuButton, 2);
            }
            // Re-apply the scale so sizes follow the new orientation.
            ApplyHeroScale(_heroScaleValue);
            SyncHeroEdgeButtons();
        }

        private void SyncHeroEdgeButtons()
        {
            // Skipped when the edge button panel does not exist.
            if (heroEdgeButtons == null) return;
            var current = AccountBarEdge;
            // A button is checked only when its Tag equals the canonical edge name exactly, such
            // as "Left".
            foreach (var b in heroEdgeButtons.Children.OfType<ToggleButton>())
                b.IsChecked = (b.Tag as string) == current;
        }

        private void HeroEdge_Click(object sender, RoutedEventArgs e)
        {
            // The Tag string becomes the stored edge. An unrecognised value is saved unchanged and
            // read back as "Top" by AccountBarEdge.
            if (!(sender is FrameworkElement fe) || !(fe.Tag is string edge) || edge.Length == 0) return;
            SetAccountBarEdge(edge);
            SyncHeroEdgeButtons();
        }

        // Moves a header element into `into`, or back into the bar's own
        // panel when `into` is null.
        private void Reparent(FrameworkElement element, Panel into, Dock dock)
        {
            // The bar's child panel serves as the default host, and nothing moves when that panel
            // or the element is missing.
            var stack = heroBar.Child as Panel;
            if (element == null || stack == null) return;
            var host = into ?? stack;
            var parent = element.Parent as Panel;
            // An element already in the target host is not moved; inside a dock host only its dock
            // side is refreshed.
            if (ReferenceEquals(parent, host))
            {
                if (into != null) DockPanel.SetDock(element, dock);
                return;
            }
            parent?.Children.Remove(element);
            if (into == null)
            {
                host.Children.Add(element);
                return;
            }
            DockPanel.SetDock(element, dock);
            // Left-docked elements are inserted first because DockPanel lays out children in
            // order, so the grip lands on the far left.
            if (dock == Dock.Left) host.Children.Insert(0, element);
            else host.Children.Add(element);
        }

        // Persist and re-apply; shared by the edge buttons and the move-grip
        // drop.
        private void SetAccountBarEdge(string edge)
        {
            // Saved before re-applying, so AccountBarEdge reads the new value during layout.
            BrokeragePlusV2Settings.Instance.AccountBarEdge = edge;
            BrokeragePlusV2Settings.Instance.Save();
            ApplyAccountBarEdge();
        }

        // Dragging the move grip docks the bar to the edge nearest the
        // release point; small motions are ignored.
        private void HeroMove_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Motion is measured as horizontal plus vertical distance, so a drag of 10 pixels
            // right and 10 down (20 in total) is ignored as a click.
            if (Math.Abs(e.HorizontalChange) + Math.Abs(e.VerticalChange) < 24) return;
            // The drop edge comes from the cursor's position within this control, not from the
            // drag delta.
            var cursor = System.Windows.Input.Mouse.GetPosition(this);
            var w = ActualWidth;
            var h = ActualHeight;
            if (w <= 0 || h <= 0) return;
            var dl = cursor.X;
            var dr = w - cursor.X;
            var dt = cursor.Y;
            var db = h - cursor.Y;
            // Ties resolve in the order Left, Right, Top, Bottom. In a 1000×600 control, a release
            // at (900, 300) gives distances of 900, 100, 300 and 300, so the bar docks Right.
            var nearest = Math.Min(Math.Min(dl, dr), Math.Min(dt, db));
            var dropped = nearest == dl ? "Left" : nearest == dr ? "Right"
                : nearest == dt ? "Top" : "Bottom";
            // Dropping on the current edge neither saves nor re-lays out the bar.
            if (dropped != AccountBarEdge)
                SetAccountBarEdge(dropped);
        }
    }
}
