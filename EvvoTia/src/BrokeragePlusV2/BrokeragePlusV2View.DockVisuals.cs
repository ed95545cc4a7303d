/*
 * Builds and rebuilds the docking dashboard's visuals and runs the trade ticket's floating window.
 * RebuildDockLayout saves the layout, clears dockRoot and rebuilds it recursively from _root. Each
 * split node becomes a three-cell grid with a GridSplitter whose drag writes the new ratio back to
 * the node. Each leaf group gets either a single bordered heading or a tab strip, plus a drop
 * overlay and indicator that are stored in its Tag for the drag handlers. The floating ticket's
 * time-and-sales tape is attached and detached around the window's lifetime.
 * _ticketTapeWidthApplied records how much width the tape has already added, so the window only
 * ever changes by the difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using WinFormsControl = System.Windows.Forms.Control;
using Fonts = System.Windows.Media.Fonts;
using System.Windows.Threading;
using System.Xml.Linq;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.TradeTicket;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        // The float content is released before the window closes, so the ticket panel can be
        // parented again the next time the ticket is popped out.
        private void CloseTicketFloatWindow()
        {
            // The window is copied to a local first because ReleaseFloatContent sets _ticketWindow
            // to null, and the window still has to be closed afterwards.
            var window = _ticketWindow;
            if (window == null) return;
            ReleaseFloatContent();
            window.CloseQuietly();
        }

        /// <summary>
        /// Every step checks for null, so calling this with nothing floated only resets the fields.
        /// The ParentChanged and WantedHeightChanged handlers are unhooked before their fields are
        /// cleared, because afterwards there would be no reference left to unhook them from.
        /// </summary>
        private void ReleaseFloatContent()
        {
            _ticketWindow?.ClearContent();
            _ticketWindow = null;
            if (_ticketAboveHost != null) _ticketAboveHost.ParentChanged -= TicketAboveHost_ParentChanged;
            _ticketAboveHost = null;
            if (_ticketFloatContent != null)
            {
                // A WPF element can have only one parent, so ticketPanel and the tape are removed
                // here; otherwise they could not be added to the panel of the next float.
                _ticketFloatContent.Children.Remove(ticketPanel);
                if (_ticketTape != null) _ticketFloatContent.Children.Remove(_ticketTape);
            }
            if (_ticketFloatFit != null)
            {
                _ticketFloatFit.WantedHeightChanged -= TicketFloat_WantedHeightChanged;
                _ticketFloatFit.Resources.MergedDictionaries.Clear();
                // The scroll viewer's content and the fit's child are both cleared, which detaches
                // the whole float tree from the fit.
                if (_ticketFloatFit.Child is System.Windows.Controls.ScrollViewer scroll) scroll.Content = null;
                _ticketFloatFit.Child = null;
            }
            // The tape drawer is not disposed here; it is kept for the next float.
            _ticketFloatContent = null;
            _ticketFloatFit = null;
            // Resetting this to zero means the next float starts with no tape width counted, so
            // its first fit adds the tape's full width.
            _ticketTapeWidthApplied = 0;
        }

        // The tape sits inside the floating window to the right of the ticket, in the body's
        // second column.
        private void AttachTicketTape()
        {
            var content = _ticketFloatContent;
            if (content == null) return;
            // The tape is created lazily, only once a ticket exists, and starts open or closed as
            // the settings say. Because it survives across floats, its OpenChanged handler is
            // attached only here, once.
            if (_ticketTape == null && _newTicket != null)
            {
                _ticketTape = new CyleNia.TIProGUI.TradeTicket.TimeAndSalesDrawer(
                    _newTicket, BrokeragePlusV2Settings.Instance.TicketTapeOpen);
                // Toggling the tape saves the new open state and resizes the window by the width
                // change.
                _ticketTape.OpenChanged += open =>
                {
                    BrokeragePlusV2Settings.Instance.TicketTapeOpen = open;
                    BrokeragePlusV2Settings.Instance.Save();
                    FitTicketFloatToTape();
                };
            }
            // The tape is moved only when it is not already in this float's content. It is first
            // removed from a previous Panel parent; if that parent is not a Panel, the cast gives
            // null and the removal is skipped.
            if (_ticketTape != null && !ReferenceEquals(_ticketTape.Parent, content))
            {
                (_ticketTape.Parent as System.Windows.Controls.Panel)?.Children.Remove(_ticketTape);
                System.Windows.Controls.Grid.SetColumn(_ticketTape, 1);
                content.Children.Add(_ticketTape);
            }
            // The tape shows only while there is a ticket and ticketNewHost is visible; when it is
            // collapsed, TicketTapeWanted reports zero.
            if (_ticketTape != null)
                _ticketTape.Visibility = _newTicket != null && ticketNewHost.Visibility == Visibility.Visible
                    ? Visibility.Visible : Visibility.Collapsed;
            FitTicketFloatToTape();
        }

        // The width the tape needs past the ticket: zero when closed.
        private double TicketTapeWanted()
        {
            // A tape that is missing or not visible adds no width.
            if (_ticketTape == null || _ticketTape.Visibility != Visibility.Visible) return 0;
            return _ticketTape.ExtraWidth;
        }

        // The float window is sized to the ticket alone (its fit owns the height). Opening the tape
        // widens it by that amount so the ticket body keeps its width; closing narrows it back. Only
        // the change is applied, so a drag the user has made since is respected, and a maximised
        // window is left alone and resizes once it is restored.
        private void FitTicketFloatToTape()
        {
            var window = _ticketWindow;
            if (window == null || window.IsDisposed || window.Docked
                || window.WindowState != System.Windows.Forms.FormWindowState.Normal) return;
            // Worked example: with ExtraWidth 300 and nothing applied yet, delta is 300 and the
            // window widens by Pixels(300, DipScale). Closing the tape then gives wanted 0 and
            // delta -300, which narrows it back.
            double wanted = TicketTapeWanted();
            double delta = wanted - _ticketTapeWidthApplied;
            if (delta == 0) return;
            _ticketTapeWidthApplied = wanted;
            // The new width never drops below the form's MinimumSize width, even when a user drag
            // has made the window narrower than the tape width being removed.
            window.Width = Math.Max(window.MinimumSize.Width,
                window.Width + CyleNia.TIProGUI.TradeTicket.TicketWindowFit.Pixels(delta, window.DipScale));
        }

        // The user closed the window from its titlebar rather than docking. Tear the ticket down to
        // the position it came from rather than leaving its window dangling.
        private void TicketWindowClosedByUser()
        {
            ReleaseFloatContent();
            // The mode saved before a trade takes precedence; if there is none, the general
            // restore mode is used.
            TicketMode target = _ticketModeBeforeTrade ?? _ticketRestoreMode;
            // The mode is marked Floating before the call, so SetTicketMode starts from the state
            // the ticket was actually in, even though its window is already gone.
            _ticketMode = TicketMode.Floating;
            SetTicketMode(target);
        }

        /// <summary>
        /// Exactly one mode's label is shown as active. Hidden styles both its label and its
        /// chevron.
        /// </summary>
        private void UpdateTicketModeButtons()
        {
            SetTicketModeLabel(ticketHideBtnLabel, _ticketMode == TicketMode.Hidden);
            SetTicketModeLabel(ticketHideChevron, _ticketMode == TicketMode.Hidden);
            SetTicketModeLabel(ticketDockBtnLabel, _ticketMode == TicketMode.Docked);
            SetTicketModeLabel(ticketSlideBtnLabel, _ticketMode == TicketMode.Sliding);
            SetTicketModeLabel(ticketFloatBtnLabel, _ticketMode == TicketMode.Floating);
        }

        private static void SetTicketModeLabel(TextBlock label, bool active)
        {
            label.FontWeight = active ? FontWeights.Bold : FontWeights.SemiBold;
            // SetResourceReference, unlike assigning a brush, keeps the foreground tied to the
            // named resource, so it updates when that resource changes.
            label.SetResourceReference(TextBlock.ForegroundProperty,
                active ? "TextBrush" : "TextMutedBrush");
        }

        /// <summary>
        /// Kinds not listed fall back to the enum name. MoneyMachine takes its title from
        /// MmRobotName rather than a fixed string.
        /// </summary>
        private static string PaneTitle(PaneKind kind) => kind switch
        {
            PaneKind.Positions => "Positions",
            PaneKind.Orders => "Orders",
            PaneKind.Executions => "Executions",
            PaneKind.Messages => "Messages",
            PaneKind.Accounts => "Accounts",
            PaneKind.Summary => "Summary",
            PaneKind.EquityCurve => "Equity Curve",
            PaneKind.PnlDetail => "P&L Detail",
            PaneKind.FocusChart => "Chart",
            PaneKind.Strategies => "Strategies",
            PaneKind.MoneyMachine => MmRobotName,
            PaneKind.Journal => "Journal",
            _ => kind.ToString()
        };

        /// <summary>
        /// Focus charts append a suffix, and equity curves append " · " and the shown name of their
        /// account override when there is one. Positions panes append their account, using "All"
        /// for "All accounts" and nothing for "None selected". The type suffix is added only when
        /// another open Positions pane has the same account label but a different suffix. For
        /// example, an open-only pane and a closed-only pane on one account both get suffixes,
        /// while a lone pane does not.
        /// </summary>
        private string PaneInstanceTitle(PaneInstance instance)
        {
            string baseTitle = PaneTitle(instance.Kind);
            if (instance.Kind == PaneKind.FocusChart)
                return baseTitle + FocusChartTitleSuffix(instance);
            if (instance.Kind == PaneKind.EquityCurve)
                return baseTitle + (_equityCurves.TryGetValue(instance.InstanceId, out var curve)
                    && !string.IsNullOrEmpty(curve.AccountOverride)
                        ? " · " + Privacy.ShownName(curve.AccountOverride) : "");
            if (instance.Kind != PaneKind.Positions) return baseTitle;
            string accountLabel = PositionsAccountLabelFor(instance);
            if (accountLabel != "None selected") baseTitle += " · " + (accountLabel == "All accounts" ? "All" : accountLabel);
            string typeSuffix = PositionsTypeSuffixFor(instance);
            if (!string.IsNullOrEmpty(typeSuffix) && AllOpenInstances().Any(other =>
                other.Kind == PaneKind.Positions
                && other.InstanceId != instance.InstanceId
                && PositionsAccountLabelFor(other) == accountLabel
                && PositionsTypeSuffixFor(other) != typeSuffix))
                baseTitle += " · " + typeSuffix;
            return baseTitle;
        }

        /// <summary>
        /// Panes missing from _extraPositionsPanes, and panes with a null label, both count as "All
        /// accounts".
        /// </summary>
        private string PositionsAccountLabelFor(PaneInstance instance) =>
            _extraPositionsPanes.TryGetValue(instance.InstanceId, out var p) ? p.AccountLabel ?? "All accounts" : "All accounts";

        /// <summary>
        /// Open positions count as shown unless the mode is Closed, and closed positions unless the
        /// mode is Open. These two flags and the long/short flags are passed to TypeFilterSuffix. A
        /// pane with no entry gets an empty suffix.
        /// </summary>
        private string PositionsTypeSuffixFor(PaneInstance instance) =>
            _extraPositionsPanes.TryGetValue(instance.InstanceId, out var p)
                ? TypeFilterSuffix(p.StatusMode != PositionsStatusMode.Closed, p.StatusMode != PositionsStatusMode.Open, p.TypeShowLong, p.TypeShowShort) : "";

        /// <summary>
        /// The layout is saved before anything is torn down. dockRoot's rows, columns and children
        /// are then cleared so the new tree replaces the old one completely.
        /// </summary>
        private void RebuildDockLayout()
        {
            SaveDockLayout();
            RefreshEquityCurveTrackedTab();
            dockRoot.Children.Clear();
            dockRoot.RowDefinitions.Clear();
            dockRoot.ColumnDefinitions.Clear();
            // Clearing the field means a spacer from the old tree is no longer resized if the new
            // top-right group does not create one.
            _edgeTabSpacer = null;
            foreach (var instance in AllGroups().SelectMany(g => g.Tabs))
            {
                FrameworkElement own = PaneOwnHeadingFor(instance);
                if (own != null) own.Visibility = Visibility.Visible;
            }
            // The other refreshes run after the new tree is in place.
            dockRoot.Children.Add(BuildDockNodeVisual(_root));
            RefreshPoppedTitles();
            if (_robot != null) RecomputeHero();
            FollowViewedAccountWithTicket();
        }

        /// <summary>
        /// Leaves become group visuals. A split becomes a grid with the first child, an Auto cell
        /// holding a 4-pixel splitter, and the second child. The ratio becomes star weights, so a
        /// ratio of 0.3 gives 0.3* and 0.7*. PaneMinWidth or PaneMinHeight limits how far the
        /// splitter can squeeze either side.
        /// </summary>
        private FrameworkElement BuildDockNodeVisual(DockNode node)
        {
            if (node.IsLeaf) return BuildGroupVisual(node.Leaf);
            var first = BuildDockNodeVisual(node.First);
            var second = BuildDockNodeVisual(node.Second);
            var grid = new Grid();
            var splitter = new GridSplitter
            {
                ResizeBehavior = GridResizeBehavior.PreviousAndNext
            };
            splitter.SetResourceReference(Control.BackgroundProperty, "LineBrush");
            double firstStar = node.SplitRatio;
            double secondStar = 1d - node.SplitRatio;
            if (node.Orientation == Orientation.Horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(firstStar, GridUnitType.Star), MinWidth = PaneMinWidth });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(secondStar, GridUnitType.Star), MinWidth = PaneMinWidth });
                splitter.Width = 4;
                splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                splitter.VerticalAlignment = VerticalAlignment.Stretch;
                splitter.Cursor = Cursors.SizeWE;
                Grid.SetColumn(first, 0);
                Grid.SetColumn(splitter, 1);
                Grid.SetColumn(second, 2);
                // After a drag the two star values are read back and normalised. For example,
                // weights of 300 and 700 give a ratio of 0.3. The check on the total prevents a
                // division by zero.
                splitter.DragCompleted += (s, e) =>
                {
                    double a = grid.ColumnDefinitions[0].Width.Value;
                    double b = grid.ColumnDefinitions[2].Width.Value;
                    double total = a + b;
                    if (total <= 0) return;
                    node.SplitRatio = a / total;
                    SaveDockLayout();
                };
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(firstStar, GridUnitType.Star), MinHeight = PaneMinHeight });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(secondStar, GridUnitType.Star), MinHeight = PaneMinHeight });
                splitter.Height = 4;
                splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                splitter.VerticalAlignment = VerticalAlignment.Stretch;
                splitter.Cursor = Cursors.SizeNS;
                Grid.SetRow(first, 0);
                Grid.SetRow(splitter, 1);
                Grid.SetRow(second, 2);
                // Same as the horizontal case, using row heights.
                splitter.DragCompleted += (s, e) =>
                {
                    double a = grid.RowDefinitions[0].Height.Value;
                    double b = grid.RowDefinitions[2].Height.Value;
                    double total = a + b;
                    if (total <= 0) return;
                    node.SplitRatio = a / total;
                    SaveDockLayout();
                };
            }
            grid.Children.Add(first);
            grid.Children.Add(splitter);
            grid.Children.Add(second);
            return grid;
        }

        /// <summary>
        /// Horizontal splits take the second (right) child and vertical splits take the first (top)
        /// child, until a leaf is reached. With a null root the result is null.
        /// </summary>
        private PaneGroup TopRightGroup()
        {
            DockNode node = _root;
            while (node != null && !node.IsLeaf)
                node = node.Orientation == Orientation.Horizontal ? node.Second : node.First;
            return node?.Leaf;
        }

        /// <summary>
        /// Each call replaces _edgeTabSpacer, so only the most recently built spacer is tracked and
        /// resized.
        /// </summary>
        private Border NewEdgeTabSpacer()
        {
            _edgeTabSpacer = new Border { Background = Brushes.Transparent, IsHitTestVisible = false };
            UpdateEdgeTabSpacer();
            return _edgeTabSpacer;
        }

        private void UpdateEdgeTabSpacer()
        {
            if (_edgeTabSpacer == null) return;
            // While the edge tab is visible, the spacer is the tab's actual width plus its right
            // margin; otherwise it is zero.
            _edgeTabSpacer.Width = ticketEdgeTab.IsVisible
                ? ticketEdgeTab.ActualWidth + ticketEdgeTab.Margin.Right
                : 0;
        }

        /// <summary>
        /// Row 0 holds either a single heading or a tab bar, and row 1 holds the active pane's
        /// content. A drop overlay over the content and a strip indicator are added last so they
        /// draw on top. Both start collapsed and do not take mouse input.
        /// </summary>
        private FrameworkElement BuildGroupVisual(PaneGroup group)
        {
            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel strip = null;
            if (group.Tabs.Count == 1)
            {
                // A group holding ONE pane gets no expandable header strip: this bordered heading
                // doubles as the drag handle, the options menu, and the visible label -- the pane's
                // own heading, which for some panes sat above this same white space in a third,
                // empty header band, is hidden under it.
                FrameworkElement heading = BuildPaneHeading(group.Tabs[0], group);
                Grid.SetRow(heading, 0);
                root.Children.Add(heading);
                FrameworkElement own = PaneOwnHeadingFor(group.Tabs[0]);
                if (own != null) own.Visibility = Visibility.Collapsed;
            }
            else
            {
                // In this DockPanel, right-docked children stack inward in the order added: the
                // spacer is outermost, then the actions button. The last child, the scrolling tab
                // strip, fills what remains because LastChildFill is true.
                var bar = new System.Windows.Controls.DockPanel
                {
                    Height = 28,
                    LastChildFill = true
                };
                bar.SetResourceReference(Panel.BackgroundProperty, "ChromeBrush");
                // The top-right strip holds the ticket's edge tab, so its only free cell is the
                // right, under the ticket. Give it a transparent spacer as wide as the tab; it
                // shrinks to nothing once the tab hides, and IsHitTestVisible=false keeps it from
                // swallowing clicks.
                if (ReferenceEquals(group, TopRightGroup()))
                {
                    var edgeTabSpacer = NewEdgeTabSpacer();
                    System.Windows.Controls.DockPanel.SetDock(edgeTabSpacer, Dock.Right);
                    bar.Children.Add(edgeTabSpacer);
                }
                var actions = BuildGroupActionsButton(group);
                if (actions != null)
                {
                    System.Windows.Controls.DockPanel.SetDock(actions, Dock.Right);
                    bar.Children.Add(actions);
                }
                strip = new StackPanel { Orientation = Orientation.Horizontal };
                FrameworkElement activeHeader = null;
                foreach (var instance in group.Tabs)
                {
                    var header = BuildTabHeader(instance, group);
                    // The active tab's header is kept so it can be scrolled into view once it has
                    // loaded.
                    if (ReferenceEquals(instance, group.Active)) activeHeader = header;
                    strip.Children.Add(header);
                }
                // The add-pane button follows the last tab inside the scrolling strip.
                strip.Children.Add(BuildAddPaneButton(group));
                var stripScroll = new ScrollViewer
                {
                    Content = strip,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    // Wheeling the bar tilts the whole dashboard: a ScrollViewer takes keyboard
                    // focus on mouse-down, and a focused ScrollViewer answers a wheel scroll by
                    // bringing its focused child into view — this root group's frame — so the
                    // page recentres on every wheel. The strip scrolls by its own buttons.
                    Focusable = false
                };
                // Tabs past the bar's width never push the panes down: the active tab is scrolled
                // into view, and chevrons on the strip's overflowing edges reach the rest.
                if (activeHeader != null)
                    activeHeader.Loaded += (_, __) => activeHeader.BringIntoView();
                bar.Children.Add(OverflowChevrons.Wrap(stripScroll));
                Grid.SetRow(bar, 0);
                root.Children.Add(bar);
            }

            var content = new Grid();
            Grid.SetRow(content, 1);
            root.Children.Add(content);

            // A preview handler runs before the pane's own controls handle the press. A click
            // anywhere in an active Positions pane therefore tells the equity curve to track that
            // pane.
            content.PreviewMouseDown += (_, __) =>
            {
                if (group.Active != null && group.Active.Kind == PaneKind.Positions)
                    TrackEquityCurvePositions(group.Active.InstanceId);
            };
            // Content is attached only when the active pane is among the group's tabs; otherwise
            // the content cell stays empty. The pane is taken from any previous Panel parent, and
            // the Contains check prevents adding it twice.
            if (group.Tabs.Contains(group.Active))
            {
                FrameworkElement paneContent = EnsurePaneContent(group.Active);
                if (paneContent.Parent is Panel oldParent && !ReferenceEquals(oldParent, content))
                    oldParent.Children.Remove(paneContent);
                paneContent.Visibility = Visibility.Visible;
                if (!content.Children.Contains(paneContent)) content.Children.Add(paneContent);
            }

            var overlay = new Border
            {
                BorderThickness = new Thickness(2),
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            };
            overlay.SetResourceReference(Border.BackgroundProperty, "AccentBrushOverlay");
            overlay.SetResourceReference(Border.BorderBrushProperty, "AccentBrush");
            Grid.SetRow(overlay, 1);
            root.Children.Add(overlay);

            var stripIndicator = new Border
            {
                Width = 2,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Stretch,
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            };
            stripIndicator.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
            Grid.SetRow(stripIndicator, 0);
            root.Children.Add(stripIndicator);

            // For single-pane groups Strip is null, because they have no tab strip.
            root.Tag = new GroupDragState
            {
                Group = group,
                Strip = strip,
                ContentHost = content,
                Overlay = overlay,
                StripIndicator = stripIndicator
            };
            // Enabling drop on the group root lets panes dragged from elsewhere land on it.
            root.AllowDrop = true;
            root.DragOver += GroupRoot_DragOver;
            root.DragLeave += GroupRoot_DragLeave;
            root.Drop += GroupRoot_Drop;
            return root;
        }

        /// <summary>
        /// The heading is a grip glyph, the title, an options button and, in the top-right group, a
        /// third column for the edge-tab spacer. The PaneDragPayload in its Tag identifies what a
        /// drag from this heading moves.
        /// </summary>
        private FrameworkElement BuildPaneHeading(PaneInstance instance, PaneGroup group)
        {
            var grip = new TextBlock
            {
                Text = "⣿",
                FontSize = TightTitleRow,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            grip.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            var title = new TextBlock
            {
                FontSize = TightTitleRow,
                VerticalAlignment = VerticalAlignment.Center
            };
            SetPaneTitle(title, instance);
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            var titleAndGrip = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            titleAndGrip.Children.Add(grip);
            titleAndGrip.Children.Add(title);

            var menu = new Button
            {
                Content = "⋯",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Style = (Style)FindResource("HeaderGlyphButton"),
                Padding = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                ToolTip = "Panel options"
            };
            var headingRow = new Grid();
            headingRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headingRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(titleAndGrip, 0);
            Grid.SetColumn(menu, 1);
            headingRow.Children.Add(titleAndGrip);
            headingRow.Children.Add(menu);

            // The top-right group's heading row also holds the ticket's edge tab, so its
            // only free cell is the right end, under the ticket. Give it a transparent
            // spacer as wide as the tab; it shrinks to nothing once the tab hides.
            if (ReferenceEquals(group, TopRightGroup()))
            {
                headingRow.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = GridLength.Auto });
                var edgeTabSpacer = NewEdgeTabSpacer();
                Grid.SetColumn(edgeTabSpacer, 2);
                headingRow.Children.Add(edgeTabSpacer);
            }
            var heading = new Border
            {
                Height = 28,
                Padding = new Thickness(10, 0, 0, 0),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = headingRow,
                Tag = new PaneDragPayload { Instance = instance, Source = group }
            };
            heading.SetResourceReference(Border.BackgroundProperty, "TabActiveBrush");
            heading.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            // Hovering brightens the grip and shows the move cursor. Leaving sets the cursor back
            // to null so the inherited cursor applies again.
            heading.MouseEnter += (_, __) =>
            {
                grip.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                heading.Cursor = Cursors.SizeAll;
            };
            heading.MouseLeave += (_, __) =>
            {
                grip.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
                heading.Cursor = null;
            };
            menu.Click += (_, __) => ShowPaneHeadingMenu(menu, heading, instance, group);
            // Presses go through a filter that ignores clicks on buttons, and only then start the
            // shared tab-drag logic.
            heading.MouseLeftButtonDown += PaneHeading_MouseLeftButtonDown;
            heading.MouseMove += TabHeader_MouseMove;
            heading.MouseLeftButtonUp += PaneHeading_MouseLeftButtonUp;
            return heading;
        }

        /// <summary>
        /// The popup is built fresh on each open and closes on an outside click because StaysOpen
        /// is false. Its rows are: the content actions, Add Tab, Move Panel, Pop out (only when
        /// CanPopOut allows it) and Close Panel.
        /// </summary>
        private void ShowPaneHeadingMenu(FrameworkElement anchor, Border heading,
            PaneInstance instance, PaneGroup group)
        {
            var popup = new Popup
            {
                PlacementTarget = anchor,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true
            };
            var menuRoot = new StackPanel();
            AppendPaneContentActions(menuRoot, popup, instance);
            menuRoot.Children.Add(MakeMenuRow("Add Tab", () =>
                ShowAddPaneMenu(heading, group)));
            menuRoot.Children.Add(MakeMenuRow("Move Panel", () => BeginPaneRelocation(instance, group)));
            if (CanPopOut(instance)) menuRoot.Children.Add(MakePopOutRow(popup, instance, group));
            menuRoot.Children.Add(MakeMenuRow("Close Panel", () => ClosePanel(instance, group)));
            var border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                MinWidth = 150,
                Child = menuRoot
            };
            border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            popup.Child = border;
            popup.IsOpen = true;
        }

        private void PaneHeading_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without this check, pressing the options button would also begin a drag of the
            // heading.
            if (e.OriginalSource is DependencyObject source && IsWithinButton(source)) return;
            TabHeader_MouseLeftButtonDown(sender, e);
        }

        private void PaneHeading_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            _tabDragCandidate = false;
        }

        /// <summary>
        /// The walk uses the visual parent for Visual and Visual3D nodes and the logical parent
        /// otherwise. Content elements such as a Run inside a TextBlock have no visual parent. It
        /// returns true at the first ButtonBase ancestor.
        /// </summary>
        private static bool IsWithinButton(DependencyObject source)
        {
            for (DependencyObject current = source; current != null;
                current = current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current))
            {
                if (current is ButtonBase) return true;
            }
            return false;
        }

        /// <summary>
        /// Only Accounts and Summary have a heading of their own; for every other kind this returns
        /// null, which callers check before using it.
        /// </summary>
        private FrameworkElement PaneOwnHeadingFor(PaneInstance instance) => instance.Kind switch
        {
            PaneKind.Accounts => accountsOwnHeading,
            PaneKind.Summary => summaryOwnHeading,
            _ => null
        };
    }
}
