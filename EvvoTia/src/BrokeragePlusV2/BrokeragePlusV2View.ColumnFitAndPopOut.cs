/*
 * Draws the positions pane's P&L bar chart, keeps DataGrid columns wide enough for their content,
 * and moves panes between the dock and their own windows. Grid fitting works per grid through a
 * GridFit kept in _gridFits. A size change restarts a debounce timer, whose tick runs
 * FitGridColumns. That method measures cells and headers, moves the grid between fit levels 0 to
 * 2, then sets column MinWidth. SetFitLevel applies a level and makes every row re-raise its
 * bindings. Popping out records in _popped where a pane sat and removes it from its tab group, and
 * BringBack reinserts it from that record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using CefSharp;
using Microsoft.Win32;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using DoubleAnimation = System.Windows.Media.Animation.DoubleAnimation;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Orientation = System.Windows.Controls.Orientation;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using UserControl = System.Windows.Controls.UserControl;

namespace EvvoTia.BrokeragePlusV2;

public partial class BrokeragePlusV2View : INotifyPropertyChanged
{
    /// <summary>
    /// Builds one of the two bar-mode toggles, where today picks TodayProfit over TotalProfit. A
    /// click on the mode already shown returns at once, so there is no redraw and no layout save.
    /// </summary>
    private Button MakeBarsModeButton(string label, ExtraPositionsPane runtime, bool today)
    {
        var button = new Button
        {
            Content = label,
            Style = (Style)FindResource("FlatButton"),
            Cursor = Cursors.Hand,
            Padding = new Thickness(11, 3, 11, 3),
            Margin = new Thickness(4, 0, 0, 0),
            FontSize = 11,
        };
        button.ToolTip = today
            ? "What each position has done since the close"
            : "What each position has made or lost altogether - unrealized plus realized";
        // Order matters: flip the flag, restyle both toggles, redraw from the new flag, then save
        // the dock layout.
        button.Click += (_, _) =>
        {
            if (runtime.BarsShowToday == today)
            {
                return;
            }
            runtime.BarsShowToday = today;
            UpdateBarsModeButtons(runtime);
            RefreshPositionBars(runtime);
            SaveDockLayout();
        };
        return button;
    }

    private void UpdateBarsModeButtons(ExtraPositionsPane runtime)
    {
        // The null guard lets this run before either toggle exists. Resource references, not fixed
        // brushes, let a theme switch recolour the toggles.
        void Style(Button button, bool on)
        {
            if (button is null)
            {
                return;
            }
            button.SetResourceReference(Control.BackgroundProperty, on ? "AccentBrushSelect" : "ChromeBrush");
            button.SetResourceReference(Control.ForegroundProperty, on ? "TextBrush" : "TextMutedBrush");
        }
        // The two calls take opposite flags, so exactly one toggle shows as selected.
        Style(runtime.BarsOverallButton, !runtime.BarsShowToday);
        Style(runtime.BarsTodayButton, runtime.BarsShowToday);
    }

    /// <summary>
    /// Uses the grid's own money converter so the bar totals are formatted the same way as the grid
    /// cells.
    /// </summary>
    private static string Money(decimal value) =>
        (string)new MoneyConverter().Convert(value, null, null, CultureInfo.InvariantCulture);

    private static Brush PnlBrush(decimal value) =>
        (Brush)new PnLBrushConverter().Convert(value, null, null, CultureInfo.InvariantCulture);

    /// <summary>
    /// Does nothing unless the pane has a bar chart and is showing the Bars view. Rows are synced
    /// first so the bars follow the current filter and sort.
    /// </summary>
    private void RefreshPositionBars(ExtraPositionsPane runtime)
    {
        if (runtime?.Bars is null || runtime.View != PositionsView.Bars)
        {
            return;
        }
        DataGrid grid = runtime.Grid;
        SyncViewRows(runtime);

        // Both flags stay true unless the status mode is Open or Closed. For example, Closed gives
        // open false and closed true.
        bool open = runtime.StatusMode != PositionsStatusMode.Closed;
        bool closed = runtime.StatusMode != PositionsStatusMode.Open;
        // Each view row becomes one bar, marked selected if the grid selects it. Rows without a
        // symbol are dropped before any sum is taken.
        var bars = runtime.ViewRows
            .Select(p => new PositionBar
            {
                Symbol = p.Symbol,
                Value = runtime.BarsShowToday ? p.TodayProfit : p.TotalProfit,
                Selected = grid != null && grid.SelectedItems.Contains(p),
                Focused = p.IsFocus,
                Closed = !p.IsOpen,
            })
            .Where(b => !string.IsNullOrEmpty(b.Symbol))
            .ToList();

        // scope is "" when both flags are set, so "No positions" reads cleanly. Otherwise it is
        // "closed " or "open ", with the trailing space built in.
        string scope = open && closed ? "" : (closed ? "closed " : "open ");
        runtime.Bars.SetData(bars, $"No {(scope == "" ? "" : scope)}positions");

        // For bars of +300, -120 and +50: gains is 350, losses is -120, total is 230.
        decimal gains = bars.Where(b => b.Value > 0).Sum(b => b.Value);
        decimal losses = bars.Where(b => b.Value < 0).Sum(b => b.Value);
        decimal total = gains + losses;
        if (runtime.BarsTitle is not null)
        {
            runtime.BarsTitle.Text = (open && closed ? "Position" : (closed ? "Closed position" : "Open position")) + " P&L";
        }
        if (runtime.BarsTotal is not null)
        {
            runtime.BarsTotal.Text = Money(total);
            runtime.BarsTotal.Foreground = PnlBrush(total);
        }
        if (runtime.BarsGains is not null)
        {
            runtime.BarsGains.Text = Money(gains);
            // A sign is passed rather than the sum, so gains take the positive brush whenever any
            // gain exists and a zero sum takes the zero brush.
            runtime.BarsGains.Foreground = PnlBrush(gains > 0 ? 1 : 0);
        }
        if (runtime.BarsLosses is not null)
        {
            runtime.BarsLosses.Text = Money(losses);
            runtime.BarsLosses.Foreground = PnlBrush(losses < 0 ? -1 : 0);
        }
        if (runtime.BarsCaption is not null)
        {
            // Reads like "Since entry · 3 open positions", with a singular noun when the count is
            // 1.
            runtime.BarsCaption.Text = (runtime.BarsShowToday ? "Since the close" : "Since entry")
                + " · " + bars.Count + " " + scope + (bars.Count == 1 ? "position" : "positions");
        }
    }

    /// <summary>
    /// Creates a grid's GridFit on first request, so the converter, the timer and the fitter all
    /// share one state object per grid.
    /// </summary>
    private GridFit FitFor(DataGrid grid)
    {
        if (!_gridFits.TryGetValue(grid, out var fit))
        {
            fit = new GridFit();
            _gridFits[grid] = fit;
        }
        return fit;
    }

    /// <summary>
    /// The lambda reads fit.CompactMoney at each conversion rather than once. Later changes to the
    /// fit state therefore reach cells that are re-converted.
    /// </summary>
    private IValueConverter CompactMoneyFor(DataGrid grid, IValueConverter inner)
    {
        GridFit fit = FitFor(grid);
        return new CompactMoneyConverter(inner, () => fit.CompactMoney);
    }

    /// <summary>
    /// Sets up a 150 ms background-priority timer and restarts it on every width change. Only the
    /// last change in a burst of resizing leads to a fit.
    /// </summary>
    private void AttachColumnFit(DataGrid grid)
    {
        GridFit fit = FitFor(grid);
        fit.Debounce = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(150) };
        fit.Debounce.Tick += (_, _) =>
        {
            fit.Debounce.Stop();
            // RefitNow makes the fit apply new widths at once, skipping the delay normally placed
            // on shrinking.
            fit.RefitNow = true;
            FitGridColumns(grid);
        };
        grid.SizeChanged += (_, e) =>
        {
            // Changes of less than one unit of width, and height-only changes, are ignored.
            if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) < 1)
            {
                return;
            }
            fit.Debounce.Stop();
            fit.Debounce.Start();
        };
    }

    private void FitAllGrids()
    {
        foreach (ExtraPositionsPane runtime in _extraPositionsPanes.Values)
        {
            if (runtime.Grid is not null)
            {
                FitGridColumns(runtime.Grid);
            }
            if (runtime.ClosedGrid is not null)
            {
                FitGridColumns(runtime.ClosedGrid);
            }
        }
    }

    /// <summary>
    /// Clears the widths where higher fit levels failed and drops each grid to level 0. When fill
    /// sizing is off, it puts back the MinWidth each column had before fitting touched it.
    /// </summary>
    private void ResetColumnFits()
    {
        foreach (KeyValuePair<DataGrid, GridFit> entry in _gridFits.ToList())
        {
            Array.Clear(entry.Value.FailedWidth, 0, entry.Value.FailedWidth.Length);
            entry.Value.RefitNow = true;
            SetFitLevel(entry.Key, entry.Value, 0);
            if (!_columnSizingFill)
            {
                foreach (KeyValuePair<DataGridColumn, double> original in entry.Value.OriginalMinWidth)
                {
                    original.Key.MinWidth = original.Value;
                }
            }
        }
    }

    /// <summary>
    /// Returns early unless fill sizing is on, the grid is visible and it is at least 60 wide.
    /// </summary>
    private void FitGridColumns(DataGrid grid)
    {
        if (!_columnSizingFill || !grid.IsVisible || grid.ActualWidth < 60)
        {
            return;
        }
        GridFit fit = FitFor(grid);

        var visible = grid.Columns.Where(c => c.Visibility == Visibility.Visible).ToList();
        if (visible.Count == 0)
        {
            return;
        }

        // The signature is the visible column indexes, such as "0|2|3". When it changes, failure
        // widths recorded for the old column set no longer apply, so they are cleared.
        string signature = string.Join("|", visible.Select(c => grid.Columns.IndexOf(c)));
        if (signature != fit.VisibleSignature)
        {
            fit.VisibleSignature = signature;
            fit.RefitNow = true;
            Array.Clear(fit.FailedWidth, 0, fit.FailedWidth.Length);
        }

        var scroll = FindVisualDescendants<ScrollViewer>(grid).FirstOrDefault();
        // Prefers the inner ScrollViewer's viewport. Without one, 20 is kept back from the grid
        // width.
        double available = scroll is not null && scroll.ViewportWidth > 0
            ? scroll.ViewportWidth - 1
            : grid.ActualWidth - 20;

        var need = MeasureColumnNeeds(grid, visible, out Dictionary<DataGridColumn, double> content, out Dictionary<DataGridColumn, double> header);

        // Columns with no measured need count at their current MinWidth.
        double total = visible.Sum(c => need.TryGetValue(c, out double w) ? w : c.MinWidth);

        var symbolCol = grid.Columns.FirstOrDefault();
        double logoReserve = PositionsSymbolCell.ShowsLogo(SymbolLayout) ? (double)(TryFindResource("SymbolLogoSize") as double? ?? 16) + 6 : 0;
        // padAvailable is how far the symbol column's content exceeds its header, capped at the
        // logo reserve. With a 16 logo the reserve is 22; content 80 against header 50 gives
        // min(22, 30) = 22.
        double padAvailable = symbolCol != null && content.TryGetValue(symbolCol, out double symbolContent)
            ? Math.Max(0, Math.Min(logoReserve, symbolContent - (header.TryGetValue(symbolCol, out double symbolHeader) ? symbolHeader : 0)))
            : 0;
        // textFits asks whether dropping the logo width would fit. It is forced false when the
        // width is within 1 of where level 2 was already found not to help.
        bool textFits = (total - padAvailable) <= available && Math.Abs(available - fit.IconsUselessAt) > 1;

        int nextLevel = fit.Level + 1;
        // Level 1 is skipped when cents are hidden.
        if (nextLevel == 1 && !MoneyConverter.ShowCents)
        {
            nextLevel = 2;
        }
        // Overflow below level 2 steps up one level. Moving to level 2 happens only if textFits.
        // Each level passed records this width, so level 0 with cents hidden stores the width in
        // FailedWidth[0] and [1].
        if (total > available && fit.Level < 2)
        {
            if (nextLevel != 2 || textFits)
            {
                for (int i = fit.Level; i < nextLevel; i++)
                {
                    fit.FailedWidth[i] = available;
                }
                SetFitLevel(grid, fit, nextLevel);
                return;
            }
        }
        // Still overflowing at level 2 means hiding logos did not help. The width is remembered
        // and the grid drops back to level 1.
        if (fit.Level == 2 && total > available)
        {
            fit.IconsUselessAt = available;
            SetFitLevel(grid, fit, 1);
            return;
        }
        if (fit.Level > 0)
        {
            int restore = fit.Level - 1;
            if (restore == 1 && !MoneyConverter.ShowCents)
            {
                restore = 0;
            }
            // The 16 margin stops flapping between levels. With FailedWidth[0] at 400, level 0
            // returns only once available exceeds 416.
            if (available > fit.FailedWidth[restore] + 16)
            {
                SetFitLevel(grid, fit, restore);
                return;
            }
        }

        // Growth is applied at once. A shrink of 8 or more waits until a later call finds it
        // pending for ShrinkDelay, and smaller shrinks are dropped. An immediate pass applies
        // every target.
        DateTime now = DateTime.UtcNow;
        bool immediate = fit.RefitNow;
        fit.RefitNow = false;
        foreach (DataGridColumn column in visible)
        {
            if (!fit.OriginalMinWidth.ContainsKey(column))
            {
                // The first MinWidth seen for each column is kept so ResetColumnFits can restore
                // it.
                fit.OriginalMinWidth[column] = column.MinWidth;
            }
            if (!need.TryGetValue(column, out double wanted))
            {
                continue;
            }
            // Widths are rounded up with a floor of 24, so a need of 57.3 becomes 58.
            double target = Math.Max(24, Math.Ceiling(wanted));
            if (immediate || target > column.MinWidth)
            {
                if (Math.Abs(column.MinWidth - target) >= 1)
                {
                    column.MinWidth = target;
                }
                fit.ShrinkSince.Remove(column);
            }
            else if (target <= column.MinWidth - 8)
            {
                if (!fit.ShrinkSince.TryGetValue(column, out DateTime since))
                {
                    fit.ShrinkSince[column] = now;
                }
                else if (now - since >= ShrinkDelay)
                {
                    column.MinWidth = target;
                    fit.ShrinkSince.Remove(column);
                }
            }
            else
            {
                fit.ShrinkSince.Remove(column);
            }
        }

        // Schedules one check after layout at Loaded priority. If the scroll extent still exceeds
        // the viewport by more than 0.5, it refits at once. The flag is still set during that
        // nested call, so no second check stacks up, and finally clears it on every exit.
        if (!fit.Rechecking)
        {
            fit.Rechecking = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                try
                {
                    ScrollViewer sv = FindVisualDescendants<ScrollViewer>(grid).FirstOrDefault();
                    if (sv is null || sv.ViewportWidth <= 0)
                    {
                        return;
                    }
                    if (sv.ExtentWidth <= sv.ViewportWidth + 0.5)
                    {
                        return;
                    }
                    fit.RefitNow = true;
                    FitGridColumns(grid);
                }
                finally
                {
                    fit.Rechecking = false;
                }
            }));
        }
    }

    /// <summary>
    /// Only cells and headers present in the visual tree are measured. Each cell is measured
    /// unconstrained with 10 added, and the largest per column wins.
    /// </summary>
    private static Dictionary<DataGridColumn, double> MeasureColumnNeeds(DataGrid grid, List<DataGridColumn> visible,
        out Dictionary<DataGridColumn, double> contentNeed, out Dictionary<DataGridColumn, double> headerNeed)
    {
        HashSet<DataGridColumn> set = new HashSet<DataGridColumn>(visible);
        Dictionary<DataGridColumn, double> need = new Dictionary<DataGridColumn, double>();
        contentNeed = new Dictionary<DataGridColumn, double>();
        headerNeed = new Dictionary<DataGridColumn, double>();
        Size unbounded = new Size(double.PositiveInfinity, double.PositiveInfinity);

        foreach (DataGridCell cell in FindVisualDescendants<DataGridCell>(grid))
        {
            if (cell.Column is null || !set.Contains(cell.Column) || cell.Content is not UIElement element)
            {
                continue;
            }
            element.Measure(unbounded);
            double wanted = element.DesiredSize.Width + 10;
            // Invalidating afterwards makes the next layout pass measure again under the real
            // constraints.
            element.InvalidateMeasure();
            if (!need.TryGetValue(cell.Column, out double recorded) || wanted > recorded)
            {
                need[cell.Column] = wanted;
            }
            if (!contentNeed.TryGetValue(cell.Column, out double seen) || wanted > seen)
            {
                contentNeed[cell.Column] = wanted;
            }
        }

        foreach (DataGridColumnHeader header in FindVisualDescendants<DataGridColumnHeader>(grid))
        {
            // Only string headers are measured.
            if (header.Column is null || !set.Contains(header.Column) || header.Column.Header is not string text)
            {
                continue;
            }
            Typeface face = new Typeface(header.FontFamily, header.FontStyle, header.FontWeight, header.FontStretch);
            double dip = VisualTreeHelper.GetDpi(header).PixelsPerDip;
            // Uses the widest single word, so "Market Value" needs the wider of "Market" and
            // "Value" plus padding and 2. This allows the header to wrap at spaces.
            double width = text.Split(' ').Max(word => new FormattedText(
                    word,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    face,
                    header.FontSize,
                    Brushes.Black,
                    dip).WidthIncludingTrailingWhitespace)
                + header.Padding.Left + header.Padding.Right + 2;
            // need holds the larger of content and header. headerNeed keeps the last header seen
            // for the column.
            if (!need.TryGetValue(header.Column, out double recorded) || width > recorded)
            {
                need[header.Column] = width;
            }
            headerNeed[header.Column] = width;
        }

        return need;
    }

    /// <summary>
    /// A repeated level is a no-op. At level 2 or above, the logo size is set to 0 in the grid's
    /// own resources only when the symbol layout still shows text. Otherwise the local override is
    /// removed.
    /// </summary>
    private void SetFitLevel(DataGrid grid, GridFit fit, int level)
    {
        if (fit.Level == level)
        {
            return;
        }
        fit.Level = level;
        fit.RefitNow = true;
        if (level >= 2 && PositionsSymbolCell.ShowsText(SymbolLayout))
        {
            grid.Resources["SymbolLogoSize"] = 0.0;
        }
        else
        {
            grid.Resources.Remove("SymbolLogoSize");
        }
        // Rows re-raise every property so bindings read the new level. The list is a snapshot.
        if (grid.ItemsSource is IEnumerable<PositionRowViewModel> rows)
        {
            foreach (PositionRowViewModel row in rows.ToList())
            {
                row.RaiseAll();
            }
        }
    }

    /// <summary>
    /// Widths measured under the old money format are stale, so the fits are reset before the
    /// refresh. Account rows are re-raised as well.
    /// </summary>
    private void SetShowCents(bool show)
    {
        MoneyConverter.ShowCents = show;
        BrokeragePlusV2Settings.Instance.ShowCents = MoneyConverter.ShowCents;
        BrokeragePlusV2Settings.Instance.Save();
        ResetColumnFits();
        RefreshTick();
        foreach (AccountRowViewModel account in Accounts)
        {
            account.RaiseAll();
        }
    }

    /// <summary>
    /// Walks the tree depth-first, parents before children. It keeps searching inside a match and
    /// yields lazily, so FirstOrDefault stops at the first hit.
    /// </summary>
    private static IEnumerable<T> FindVisualDescendants<T>(DependencyObject root) where T : DependencyObject
    {
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, i);
            if (child is T match)
            {
                yield return match;
            }
            foreach (T descendant in FindVisualDescendants<T>(child))
            {
                yield return descendant;
            }
        }
    }

    /// <summary>
    /// Allows only the six listed kinds and panes not already popped. Across all groups there must
    /// be more than one tab, so the dock always keeps at least one.
    /// </summary>
    private bool CanPopOut(PaneInstance instance) =>
        instance is not null
        && (instance.Kind is PaneKind.Positions or PaneKind.Orders or PaneKind.FocusChart or PaneKind.EquityCurve or PaneKind.MoneyMachine or PaneKind.Journal)
        && !_popped.ContainsKey(instance.InstanceId)
        && AllGroups().Sum(g => g.Tabs.Count) > 1;

    private Button MakePopOutRow(Popup popup, PaneInstance instance, PaneGroup group)
    {
        var button = new Button
        {
            Content = "Pop Out to TI Pro Window",
            Style = (Style)FindResource("MenuRow"),
            ToolTip = "Open this panel in its own CyleNia window, to dock anywhere in your layout",
        };
        // The menu popup is closed before the pane moves.
        button.Click += (_, _) =>
        {
            popup.IsOpen = false;
            PopOut(instance, group);
        };
        return button;
    }
    /// <summary>
    /// Unknown or null input is ignored; the name must parse to a PaneKind. The request goes to the
    /// shared view for the engine.
    /// </summary>
    internal static void OpenPanelWindow(BrokeragePlusV2Engine engine, string kindName)
    {
        if (engine == null || !Enum.TryParse(kindName, out PaneKind kind))
        {
            return;
        }
        Shared(engine).PopKindOut(kind);
    }

    /// <summary>
    /// A live window already holding this kind is brought forward instead. Otherwise Positions
    /// always gets a new numbered tab, and charts and curves use the bare id only while none is
    /// open. Other kinds reuse an open instance or create one.
    /// </summary>
    private void PopKindOut(PaneKind kind)
    {
        PaneInstance instance;
        PoppedPane existing = _popped.Values.FirstOrDefault(p => p.Instance.Kind == kind && p.Window != null && !p.Window.IsDisposed);
        if (existing != null)
        {
            existing.Window.BringToFront();
            existing.Window.Activate();
            return;
        }
        switch (kind)
        {
            case PaneKind.Positions:
                instance = PaneInstance.ForNewPositionsTab("Positions:" + _nextPositionsSeq++);
                break;
            case PaneKind.FocusChart:
                instance = PaneInstance.ForNewChart(AllOpenInstances().Any(i => i.Kind == PaneKind.FocusChart)
                    ? "FocusChart:" + _nextChartSeq++
                    : "FocusChart");
                break;
            case PaneKind.EquityCurve:
                instance = PaneInstance.ForNewCurve(AllOpenInstances().Any(i => i.Kind == PaneKind.EquityCurve)
                    ? "EquityCurve:" + _nextCurveSeq++
                    : "EquityCurve");
                break;
            default:
                instance = AllOpenInstances().FirstOrDefault(i => i.Kind == kind) ?? PaneInstance.ForKind(kind);
                break;
        }
        PaneGroup group = AllGroups().FirstOrDefault(g => g.Tabs.Contains(instance));
        // PopOut requires the instance to sit in a group, so a new instance is first added to the
        // first group. With no groups there is nothing to pop from.
        if (group == null)
        {
            group = AllGroups().FirstOrDefault();
            if (group == null)
            {
                return;
            }
            AddPaneToGroup(instance, group);
        }
        PopOut(instance, group);
        BrokeragePlusV2PanelWindow window = BrokeragePlusV2PanelWindow.Find(instance.InstanceId);
        if (window != null && !window.IsDisposed)
        {
            window.BringToFront();
            window.Activate();
        }
    }

    /// <summary>
    /// Bounds come from the remembered ones, else from the content's size. Index is saved for
    /// reinsertion. A lone tab records its split side, orientation, ratio and the instance ids on
    /// the other side of the split instead of neighbours.
    /// </summary>
    private void PopOut(PaneInstance instance, PaneGroup group)
    {
        if (!CanPopOut(instance) || !group.Tabs.Contains(instance))
        {
            return;
        }
        FrameworkElement content = EnsurePaneContent(instance);
        Rectangle? remembered = RememberedPopBounds(instance.InstanceId);
        Rectangle bounds = remembered ?? PopBoundsFor(content);
        PoppedPane popPane = new PoppedPane { Instance = instance, Index = group.Tabs.IndexOf(instance) };

        popPane.Neighbors = group.Tabs.Where(t => t != instance).Select(t => t.InstanceId).ToList();
        if (popPane.Neighbors.Count == 0)
        {
            DockNode node = FindLeafNode(_root, group);
            DockNode parent = FindParentNode(_root, node);
            if (parent != null)
            {
                popPane.SplitFirst = parent.First == node;
                popPane.SplitOrientation = parent.Orientation;
                popPane.SplitRatio = parent.SplitRatio;
                popPane.SplitSiblings = AllGroups(popPane.SplitFirst ? parent.Second : parent.First)
                    .SelectMany(g => g.Tabs).Select(t => t.InstanceId).ToList();
            }
        }
        group.Tabs.Remove(instance);
        if (group.Active == instance)
        {
            // Picks the tab now at the same index, else the last one. With tabs A, B, C, popping B
            // makes C active. If no tab is left, the index is -1 and Active becomes null.
            group.Active = group.Tabs.ElementAtOrDefault(Math.Min(popPane.Index, group.Tabs.Count - 1));
        }
        NormalizeGroups();

        _popped[instance.InstanceId] = popPane;
        RebuildDockLayout();
        BuildPoppedChrome(popPane);
        // Reuses a panel window already open for this instance id, else opens a new one.
        AttachPoppedWindow(popPane, BrokeragePlusV2PanelWindow.Find(instance.InstanceId) ?? OpenPopWindow(popPane, remembered, bounds));
    }

    /// <summary>
    /// An unknown id is a no-op. closeWindow is false when the window is already closing. The
    /// content is cleared before the host and chrome are emptied, so the pane can be reinserted
    /// into the dock. If no host form exists but a robot does, the main dock window is shown.
    /// </summary>
    private void BringBack(string instanceId, bool closeWindow = true)
    {
        if (!_popped.TryGetValue(instanceId, out PoppedPane popPane))
        {
            return;
        }
        _popped.Remove(instanceId);
        if (popPane.Window != null)
        {
            popPane.Window.ClearContent();
            if (closeWindow)
            {
                popPane.Window.CloseQuietly();
            }
            popPane.Window = null;
        }
        popPane.ContentHost?.Children.Clear();
        popPane.Chrome?.Resources.MergedDictionaries.Clear();
        ReinsertPopped(popPane);
        RebuildDockLayout();
        if (HostForm == null && _robot != null)
        {
            BrokeragePlusV2Window.ShowInstance(_robot, GuiEnvironment.openInDockWindow, "MainDockForm", "CyleNia Pro Dock");
        }
    }
}
