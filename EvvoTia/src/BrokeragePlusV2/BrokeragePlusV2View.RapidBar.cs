using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The members that the positions pane's Rapid bar (BuildExtraRapidBar) is built from: its
    /// buttons and icons, the grip that docks it to another edge, the verbs it runs on the
    /// selected rows, and the body layout that places it.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>Each pane's Rapid buttons, by the background key they were built with.</summary>
        private readonly Dictionary<ExtraPositionsPane, Dictionary<string, Button>> _rapidButtons =
            new Dictionary<ExtraPositionsPane, Dictionary<string, Button>>();

        /// <summary>The pane whose Rapid button was clicked last: the one its action governs.</summary>
        private ExtraPositionsPane _rapidPane;

        /// <summary>
        /// The pane whose Rapid bar is being built: its bar exists and its grid is not yet set
        /// (the grid is handed to the pane after the bar is built).
        /// </summary>
        private ExtraPositionsPane ExtraPaneBeingBuilt()
        {
            return _extraPositionsPanes.Values.LastOrDefault(p => p.RapidStack != null && p.Grid == null);
        }

        /// <summary>
        /// A Rapid action button on the pane being built, coloured from the three theme keys and
        /// added to its bar; a click runs the action for that pane.
        /// </summary>
        private Button RapidBtn(string content, string bgKey, string lineKey, string fgKey, Action onClick)
        {
            ExtraPositionsPane pane = ExtraPaneBeingBuilt();
            var button = new Button
            {
                Style = (Style)FindResource("RapidAct"),
                Content = content
            };
            button.SetResourceReference(Control.BackgroundProperty, bgKey);
            button.SetResourceReference(Control.BorderBrushProperty, lineKey);
            button.SetResourceReference(Control.ForegroundProperty, fgKey);
            button.Click += delegate
            {
                _rapidPane = pane;
                onClick?.Invoke();
            };
            if (pane != null)
            {
                pane.RapidStack.Children.Add(button);
                Dictionary<string, Button> buttons;
                if (!_rapidButtons.TryGetValue(pane, out buttons))
                    _rapidButtons[pane] = buttons = new Dictionary<string, Button>();
                buttons[bgKey] = button;
            }
            return button;
        }

        /// <summary>A compact text icon for a Rapid button.</summary>
        private static TextBlock RapidIconText(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
        }

        /// <summary>A compact drawn icon for a Rapid button, stroked with the theme brush <paramref name="fgKey"/>.</summary>
        private static Path RapidIcon(string data, string fgKey, double width, double height)
        {
            var icon = new Path
            {
                Data = Geometry.Parse(data),
                Width = width,
                Height = height,
                Stretch = Stretch.Uniform,
                StrokeThickness = 1.3,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                VerticalAlignment = VerticalAlignment.Center
            };
            icon.SetResourceReference(Shape.StrokeProperty, fgKey);
            return icon;
        }

        /// <summary>
        /// Registers a button's compact icon next to its full content, so the bar can switch to
        /// icons when it runs short of room; the name is the tooltip where none was set.
        /// </summary>
        private void ApplyExtraBtnTheme(Button button, object icon, string name)
        {
            if (button == null) return;
            ExtraPositionsPane pane = ExtraPaneBeingBuilt();
            pane?.RapidContents.Add((button, button.Content, icon));
            if (button.ToolTip == null)
                button.ToolTip = name;
        }

        /// <summary>Draws the grip's dots: a column of them beside a horizontal bar, a row of them
        /// above a vertical one.</summary>
        private static void LayoutRapidGrip(Grid grip, bool vertical)
        {
            if (grip == null) return;
            grip.Children.Clear();
            var dots = new WrapPanel
            {
                Orientation = vertical ? Orientation.Vertical : Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            grip.Width = vertical ? double.NaN : 10;
            grip.Height = vertical ? 10 : double.NaN;
            dots.Width = vertical ? double.NaN : 6;
            dots.Height = vertical ? 6 : double.NaN;
            grip.Margin = vertical ? new Thickness(0, 0, 0, 6) : new Thickness(0, 0, 6, 0);
            for (int i = 0; i < 6; i++)
            {
                var dot = new Ellipse { Width = 2, Height = 2, Margin = new Thickness(0.5) };
                dot.SetResourceReference(Shape.FillProperty, "TextMutedBrush");
                dots.Children.Add(dot);
            }
            grip.Children.Add(dots);
        }

        /// <summary>
        /// Dragging the grip over the pane body shows where the bar would dock (the edge nearest
        /// the pointer) and the drop docks it there.
        /// </summary>
        private void AttachRapidDrag(Grid grip, Grid body, Border overlay, Func<DockZone> getZone,
            Action<DockZone> setZone, Action drop)
        {
            bool dragging = false;
            grip.MouseLeftButtonDown += (s, e) =>
            {
                dragging = true;
                setZone(DockZone.None);
                grip.CaptureMouse();
                e.Handled = true;
            };
            grip.MouseMove += (s, e) =>
            {
                if (!dragging || body == null) return;
                DockZone zone = RapidZoneAt(body, e.GetPosition(body));
                setZone(zone);
                if (overlay == null) return;
                if (zone == DockZone.None)
                    overlay.Visibility = Visibility.Collapsed;
                else
                    UpdateOverlay(overlay, body, zone);
            };
            grip.MouseLeftButtonUp += (s, e) =>
            {
                if (!dragging) return;
                dragging = false;
                grip.ReleaseMouseCapture();
                if (overlay != null) overlay.Visibility = Visibility.Collapsed;
                if (getZone() != DockZone.None) drop();
                e.Handled = true;
            };
            grip.LostMouseCapture += (s, e) =>
            {
                dragging = false;
                if (overlay != null) overlay.Visibility = Visibility.Collapsed;
            };
        }

        /// <summary>The edge of <paramref name="body"/> nearest the point; None outside the body.</summary>
        private static DockZone RapidZoneAt(FrameworkElement body, Point pos)
        {
            double w = body.ActualWidth, h = body.ActualHeight;
            if (w <= 0 || h <= 0 || pos.X < 0 || pos.Y < 0 || pos.X > w || pos.Y > h)
                return DockZone.None;
            // Distances are taken relative to the size, so a wide body does not favour top and
            // bottom.
            double left = pos.X / w, right = 1 - left, top = pos.Y / h, bottom = 1 - top;
            double least = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
            if (least == left) return DockZone.Left;
            if (least == right) return DockZone.Right;
            if (least == top) return DockZone.Top;
            return DockZone.Bottom;
        }

        /// <summary>Docks the Rapid bar of the pane holding <paramref name="grid"/> to an edge.</summary>
        private void DockExtraPane(DataGrid grid, DockZone zone)
        {
            ExtraPositionsPane pane = _extraPositionsPanes.Values.FirstOrDefault(p => p.Grid == grid);
            if (pane == null || zone == DockZone.None || zone == DockZone.Center) return;
            pane.RapidZone = zone;
            SaveRapidZone(zone);
            RebuildExtraPositionsBody(pane);
        }

        /// <summary>
        /// Places the pane body's parts: the outcome band on top, the Rapid bar on its edge (a
        /// column of buttons on the left or right, a row on the top or bottom), the views in the
        /// middle and the drop overlay over everything.
        /// </summary>
        private void RebuildExtraPositionsBody(ExtraPositionsPane runtime)
        {
            Grid body = runtime?.Body;
            if (body == null) return;
            body.RowDefinitions.Clear();
            body.ColumnDefinitions.Clear();
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });                      // outcome band
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });                      // bar on top
            body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // views
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });                      // bar at bottom
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            DockZone zone = runtime.RapidZone == DockZone.None || runtime.RapidZone == DockZone.Center
                ? DockZone.Bottom : runtime.RapidZone;
            bool vertical = zone == DockZone.Left || zone == DockZone.Right;
            foreach (UIElement child in body.Children)
            {
                if (child == runtime.OutcomeBand)
                    Place(child, 0, 0, 1, 3);
                else if (child == runtime.DropOverlay)
                    Place(child, 1, 0, 3, 3);
                else if (child == runtime.RapidBar)
                {
                    if (zone == DockZone.Top) Place(child, 1, 0, 1, 3);
                    else if (zone == DockZone.Bottom) Place(child, 3, 0, 1, 3);
                    else Place(child, 2, zone == DockZone.Left ? 0 : 2, 1, 1);
                }
                else
                    Place(child, 2, 1, 1, 1);
            }
            if (runtime.RapidBar != null)
            {
                runtime.RapidBar.Visibility = runtime.RapidVisible ? Visibility.Visible : Visibility.Collapsed;
                // The divider line faces the views.
                runtime.RapidBar.BorderThickness = zone == DockZone.Top ? new Thickness(0, 0, 0, 1)
                    : zone == DockZone.Bottom ? new Thickness(0, 1, 0, 0)
                    : zone == DockZone.Left ? new Thickness(0, 0, 1, 0) : new Thickness(1, 0, 0, 0);
                var scroller = runtime.RapidBar.Child as ScrollViewer;
                if (scroller != null)
                {
                    scroller.HorizontalScrollBarVisibility = vertical ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Hidden;
                    scroller.VerticalScrollBarVisibility = vertical ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Disabled;
                }
            }
            if (runtime.RapidStack != null)
                runtime.RapidStack.Orientation = vertical ? Orientation.Vertical : Orientation.Horizontal;
            LayoutRapidGrip(runtime.RapidHandle, vertical);
            // A new edge changes the room the buttons have.
            runtime.RapidFullWidth = 0;
            ReconcileOverflowToggle(runtime);

            void Place(UIElement element, int row, int column, int rowSpan, int columnSpan)
            {
                Grid.SetRow(element, row);
                Grid.SetColumn(element, column);
                Grid.SetRowSpan(element, rowSpan);
                Grid.SetColumnSpan(element, columnSpan);
            }
        }

        /// <summary>The band in the pane body that tells what a Rapid action did.</summary>
        private void BuildRapidOutcomeBand(ExtraPositionsPane runtime)
        {
            if (runtime?.Body == null) return;
            var band = new RapidOutcomeBand();
            runtime.OutcomeBand = band;
            runtime.Body.Children.Add(band);
        }

        /// <summary>Shows what the Rapid action did on the pane; rows without a report (no engine)
        /// are skipped.</summary>
        private void ShowRapidOutcome(ExtraPositionsPane runtime, IEnumerable<RapidActionReport> reports)
        {
            runtime?.OutcomeBand?.Show((reports ?? Enumerable.Empty<RapidActionReport>()).Where(r => r != null).ToList());
        }

        /// <summary>
        /// Enables the pane's order actions: each needs the engine and a selected row; the stop
        /// needs an open one.
        /// </summary>
        private void UpdateExtraRapidPerm(ExtraPositionsPane runtime)
        {
            Dictionary<string, Button> buttons;
            if (runtime == null || !_rapidButtons.TryGetValue(runtime, out buttons)) return;
            List<PositionRowViewModel> rows = ExtraSelectedRows(runtime);
            bool any = _robot != null && rows.Count > 0;
            foreach (string key in new[] { "RapidFlattenBg", "RapidHalfBg", "RapidDoubleBg", "RapidReverseBg", "RapidLimitOutBg" })
            {
                Button button;
                if (buttons.TryGetValue(key, out button)) button.IsEnabled = any;
            }
            Button stop;
            if (buttons.TryGetValue("RapidStopBg", out stop))
                stop.IsEnabled = _robot != null && rows.Any(r => r.IsOpen);
        }

        /// <summary>
        /// After a selection or size change: refreshes which actions may run, then shows the
        /// buttons with their full captions where the bar has room for them and as compact icons
        /// where it does not.
        /// </summary>
        private void ReconcileOverflowToggle(ExtraPositionsPane runtime)
        {
            if (runtime == null) return;
            UpdateExtraRapidPerm(runtime);
            if (runtime.RapidBar == null || runtime.RapidStack == null || runtime.RapidContents.Count == 0) return;
            bool vertical = runtime.RapidStack.Orientation == Orientation.Vertical;
            double room = vertical ? runtime.RapidBar.ActualHeight : runtime.RapidBar.ActualWidth;
            if (room <= 0) return;
            if (!runtime.RapidIconMode || runtime.RapidFullWidth <= 0)
            {
                // The full width is measured with the captions showing.
                SetRapidIconMode(runtime, false);
                runtime.RapidStack.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                runtime.RapidFullWidth = vertical ? runtime.RapidStack.DesiredSize.Height : runtime.RapidStack.DesiredSize.Width;
            }
            Thickness pad = runtime.RapidBar.Padding;
            SetRapidIconMode(runtime, runtime.RapidFullWidth > room - (vertical ? pad.Top + pad.Bottom : pad.Left + pad.Right));
        }

        private static void SetRapidIconMode(ExtraPositionsPane runtime, bool icons)
        {
            runtime.RapidIconMode = icons;
            foreach (var entry in runtime.RapidContents)
            {
                object wanted = icons && entry.Content != null ? entry.Content : entry.Panel;
                if (!ReferenceEquals(entry.Button.Content, wanted))
                    entry.Button.Content = wanted;
            }
        }

        private static List<PositionRowViewModel> ExtraSelectedRows(ExtraPositionsPane runtime)
        {
            return runtime?.Grid?.SelectedItems.OfType<PositionRowViewModel>().ToList() ?? new List<PositionRowViewModel>();
        }

        /// <summary>Selects the pane's long rows, or its short ones; rows of unknown side are in
        /// neither.</summary>
        private static void SelectExtraByType(ExtraPositionsPane runtime, bool longs)
        {
            DataGrid grid = runtime?.Grid;
            if (grid == null) return;
            grid.UnselectAll();
            foreach (PositionRowViewModel row in (grid.ItemsSource as IEnumerable<PositionRowViewModel>) ?? Enumerable.Empty<PositionRowViewModel>())
            {
                if (row.IsLong == longs)
                    grid.SelectedItems.Add(row);
            }
        }

        /// <summary>Runs a Rapid verb for the pane whose button was clicked.</summary>
        private void RunExtraVerb(Action<ExtraRapidVerbs> verb)
        {
            if (_rapidPane == null || verb == null) return;
            verb(new ExtraRapidVerbs(this, _rapidPane));
        }

        /// <summary>Asks before flattening the selected rows of the pane whose button was clicked.</summary>
        private void AskExtraFlatten()
        {
            ExtraPositionsPane pane = _rapidPane;
            List<PositionRowViewModel> rows = ExtraSelectedRows(pane);
            if (rows.Count == 0) return;
            string what = rows.Count == 1 ? rows[0].Model?.Symbol : rows.Count + " positions";
            if (System.Windows.Forms.MessageBox.Show(OwnerWindow, "Flatten " + what + " at the market?", "Flatten",
                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)
                != System.Windows.Forms.DialogResult.Yes)
                return;
            new ExtraRapidVerbs(this, pane).Apply(pane.Grid, -100d, TradeOrderSource.Flatten);
        }

        /// <summary>Opens the stop editor for the selected open rows of the pane whose button was
        /// clicked: the single editor for one, the bulk editor for several.</summary>
        private void AskExtraStop()
        {
            ExtraPositionsPane pane = _rapidPane;
            List<PositionRowViewModel> open = ExtraSelectedRows(pane).Where(r => r.IsOpen).ToList();
            Button anchor = null;
            Dictionary<string, Button> buttons;
            if (pane != null && _rapidButtons.TryGetValue(pane, out buttons)) buttons.TryGetValue("RapidStopBg", out anchor);
            if (open.Count == 1)
                OpenStopEditor(open[0], anchor);
            else if (open.Count > 1)
                OpenBulkStopEditor(open, anchor);
        }

        /// <summary>Shows the new type filter on the pane's toggle and in its title, and rebuilds it.</summary>
        private void TypeFilterChanged(string instanceId, ExtraPositionsPane runtime)
        {
            RecomputeExtraTypeLabel(runtime);
            if (runtime.TypeToggle != null)
                runtime.TypeToggle.Content = runtime.TypeLabel;
            RebuildExtraPositionsPane(instanceId);
            // The pane title carries the type filter, and the layout keeps it.
            RebuildDockLayout();
        }

        /// <summary>The order verbs of a pane's Rapid bar, run on the rows selected in a grid.</summary>
        private sealed class ExtraRapidVerbs
        {
            private readonly BrokeragePlusV2View _view;
            private readonly ExtraPositionsPane _pane;

            internal ExtraRapidVerbs(BrokeragePlusV2View view, ExtraPositionsPane pane)
            {
                _view = view;
                _pane = pane;
            }

            private static List<PositionRowViewModel> Selected(DataGrid grid)
            {
                return grid?.SelectedItems.OfType<PositionRowViewModel>().ToList() ?? new List<PositionRowViewModel>();
            }

            /// <summary>Sends the percentage change for each selected row and shows one report a row.</summary>
            internal void Apply(DataGrid grid, double percentage, TradeOrderSource source)
            {
                var reports = new List<RapidActionReport>();
                foreach (PositionRowViewModel row in Selected(grid))
                    reports.Add(_view._robot?.ApplyRapidPositionAction(row.Model, percentage, source));
                _view.ShowRapidOutcome(_pane, reports);
            }

            internal void RapidHalf(DataGrid grid) { Apply(grid, -50d, TradeOrderSource.Half); }

            internal void RapidDouble(DataGrid grid) { Apply(grid, 100d, TradeOrderSource.Double); }

            internal void RapidReverse(DataGrid grid) { Apply(grid, -200d, TradeOrderSource.Reverse); }

            /// <summary>Asks for the limit offset, then limits out every row selected when asked.</summary>
            internal void RapidLimitOut(DataGrid grid)
            {
                List<PositionRowViewModel> rows = Selected(grid);
                if (rows.Count == 0 || _view._robot == null) return;
                _view.ShowLimitOut(rows, offset =>
                {
                    foreach (PositionRowViewModel row in rows)
                        _view._robot?.LimitOutRapid(row.Model, offset, _view.LimitOutReference);
                });
            }
        }
    }
}
