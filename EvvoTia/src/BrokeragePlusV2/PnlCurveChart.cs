/*
 * Draws a profit-and-loss history as a WPF visual tree built entirely in code. A header holds the
 * heading, an optional scope picker, the headline dollar figure and a live status. Below it, a
 * canvas holds a zero-split area/line curve, axis gridlines, time ticks, high/low callouts, an
 * endpoint badge, a hover crosshair with tooltip and a draggable alert line. The constructor
 * builds every element once, and Render lays them out from one series and stores its scale in
 * fields. UpdateHover, ValueAt and the alert-line methods later read those fields to map between
 * pixels and dollars, so a drawn Render must come before hover or alert mapping works. Mouse input
 * arrives through handlers on the plot host and leaves through the events, so the owner decides
 * what a picked alert level, scope click or headline toggle does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Locally drawn P&amp;L history chart (no external chart library): the today's-P&amp;L headline and a
    /// WealthCharts-style area/line curve with a labelled saturated endpoint badge. Self-contained for the pane.
    /// </summary>
    public class PnlCurveChart
    {
        /// <summary>
        /// The outermost element for the owner to place in its layout; its height changes drive the
        /// compact-header switch.
        /// </summary>
        public Grid Root { get; }
        /// <summary>
        /// Raised on every resize of the plot host, so the owner can call Render again, since
        /// Render reads the host's actual size and shows only the empty state at zero size.
        /// </summary>
        public event Action LayoutInvalidated;
        /// <summary>
        /// Passes the scope button itself, so a menu can be anchored to it; it can only fire while
        /// ScopePickerEnabled makes the button hit-testable.
        /// </summary>
        public event Action<FrameworkElement> ScopeMenuRequested;

        // Click-through on the TODAY'S P&L label; clickable only while the toggle is enabled.
        private readonly Button _headlineButton;
        /// <summary>
        /// Its visibility doubles as the stored state of HeadlineToggleEnabled; there is no
        /// separate flag.
        /// </summary>
        private readonly TextBlock _switchMark;
        public event Action HeadlineToggleRequested;
        /// <summary>
        /// Setting true shows the switch glyph, makes the heading button hit-testable and gives it
        /// a hand cursor; false reverses all three, so clicks pass through and
        /// HeadlineToggleRequested cannot fire.
        /// </summary>
        public bool HeadlineToggleEnabled
        {
            get { return _switchMark.Visibility == Visibility.Visible; }
            set
            {
                _switchMark.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                _headlineButton.IsHitTestVisible = value;
                _headlineButton.Cursor = value ? Cursors.Hand : null;
            }
        }

        // Drag-to-alert: a dashed line at the alert level the trader can pull to a new value.
        private readonly Line _alertLine;
        private readonly Border _alertBadge;
        private readonly TextBlock _alertBadgeText;
        /// <summary>
        /// True between a left press on the alert line and the matching release; while set, mouse
        /// moves drag the line instead of updating the hover, and RenderAlertLine leaves the line
        /// where the pointer put it.
        /// </summary>
        private bool _draggingAlert;
        /// <summary>
        /// Vertical distance in pixels within which the pointer counts as on the alert line, both
        /// for the resize cursor and for starting a drag.
        /// </summary>
        private const double AlertGrabPixels = 6;
        /// <summary>
        /// Dollar level of the alert line on the next Render; null hides the line, as does a level
        /// outside that render's axis range.
        /// </summary>
        public double? AlertLevel { get; set; }
        /// <summary>
        /// When non-empty, replaces the badge's dollar text at rest; during a drag the badge shows
        /// the live dollar value instead.
        /// </summary>
        public string AlertLabel { get; set; }
        /// <summary>
        /// Raised with the dollar value chosen by a drag release or a right-click. The class never
        /// assigns AlertLevel itself, so after a drag the next Render puts the line back at
        /// AlertLevel unless the owner has updated it.
        /// </summary>
        public event Action<double> AlertLevelPicked;

        /// <summary>
        /// When set, overrides the headline figure Render would otherwise write, in both the empty
        /// and the drawn paths.
        /// </summary>
        public double? HeadlineValue { get; set; }

        /// <summary>
        /// Both Render paths call this last, so it wins over what they wrote. Zero gets a bare "$"
        /// and the neutral brush, unlike Render, which counts zero as profit: 0 reads "$0" here but
        /// "+$0" from Render; -1234.6 reads "-$1,235" in an en-US culture.
        /// </summary>
        private void ApplyHeadlineOverride()
        {
            if (HeadlineValue == null) return;
            var v = HeadlineValue.Value;
            _value.Text = (v > 0 ? "+$" : v < 0 ? "-$" : "$") + Math.Abs(v).ToString("N0");
            _value.SetResourceReference(TextBlock.ForegroundProperty,
                v > 0 ? "GainBrush" : v < 0 ? "LossBrush" : "TextBrush");
        }

        // Height-aware title: full hero block on a tall chart; one compact line on a short bottom dock.
        private StackPanel _titleBlock;
        private Grid _headerRow;
        /// <summary>
        /// Current layout mode, used to skip redundant moves and read by the header-row size
        /// handler to keep the status panel hidden while compact.
        /// </summary>
        private bool _compactHeader;
        private const double CompactPanelHeight = 240;
        /// <summary>
        /// Moves the one _value TextBlock between parents: compact puts it in the header grid's
        /// right column at 20pt and hides the status panel, and tall returns it to the bottom of
        /// the title stack at 30pt. An element can have only one parent, so it is removed before
        /// being added. The early return stops a second add when sizes change without crossing the
        /// threshold.
        /// </summary>
        private void SetCompactHeader(bool compact)
        {
            if (compact == _compactHeader || _headerRow == null) return;
            _compactHeader = compact;
            if (compact)
            {
                _titleBlock.Children.Remove(_value);
                _value.FontSize = 20;
                _value.VerticalAlignment = VerticalAlignment.Top;
                _value.Margin = new Thickness(8, -4, 0, 0);
                Grid.SetColumn(_value, 1);
                _headerRow.Children.Add(_value);
                _statusPanel.Visibility = Visibility.Collapsed;
                _headerRow.Margin = new Thickness(0, 0, 0, 4);
            }
            else
            {
                _headerRow.Children.Remove(_value);
                _value.FontSize = 30;
                _value.VerticalAlignment = VerticalAlignment.Stretch;
                _value.Margin = new Thickness(0);
                _titleBlock.Children.Add(_value);
                // Reapplies the header-row handler's 360-pixel rule here, since that handler kept
                // the panel hidden while compact and may not run again after the switch back.
                _statusPanel.Visibility = _headerRow.ActualWidth < 360 ? Visibility.Collapsed : Visibility.Visible;
                _headerRow.Margin = new Thickness(0, 0, 0, 16);
            }
        }

        /// <summary>The basis caption under the headline, shown only when given.</summary>
        public string BasisNote
        {
            get { return _basisNote.Text; }
            set
            {
                // Null is stored as an empty string, and the caption collapses for null or empty
                // so it takes no vertical space.
                _basisNote.Text = value ?? "";
                _basisNote.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        private readonly TextBlock _todayLabel, _basisNote, _scopeText, _caret, _value, _updated, _emptyState;
        private readonly Button _scopeButton;
        private readonly StackPanel _statusPanel;
        private readonly Grid _host;
        private readonly Canvas _canvas;
        private readonly Line _baseline, _crosshair;
        private readonly Polygon _area, _areaBelow;
        private readonly Polyline _line, _lineBelow;
        private readonly Ellipse _dot;
        private readonly Border _endBadge, _tooltip;
        private readonly TextBlock _endBadgeText, _tooltipTime, _tooltipValue;
        private readonly Line _highStem, _lowStem;
        private readonly Ellipse _highDot, _lowDot;
        private readonly Border _highBadge, _lowBadge;
        private readonly TextBlock _highBadgeText, _lowBadgeText;

        /// <summary>Hit-testing state captured at the last data render, so the cursor can be tracked without a refetch.</summary>
        private List<(DateTime time, double value)> _series;
        /// <summary>
        /// The last drawn render's scale: left and right insets, plot top and height, host size and
        /// the axis range after margins. ValueAt, AlertY, NearAlertLine and UpdateHover all map
        /// through these, so Render assigns them together.
        /// </summary>
        private double _pad, _rightPad, _plotTop, _plotHeight, _w, _h, _min, _max;

        /// <summary>Time labels (e.g. open / midday / close) drawn along the bottom axis, in the order given.</summary>
        public IEnumerable<DateTime> TimeTicks { get; set; } = new List<DateTime>();
        /// <summary>The zone's short abbreviation (e.g. "EST") appended to the hover tooltip time, like WealthCharts.</summary>
        public string TimeZoneAbbreviation { get; set; } = "";

        /// <summary>
        /// Every element Render creates per call (gridlines, axis labels, time ticks), kept so the
        /// next Render removes exactly those and leaves the permanent elements alone.
        /// </summary>
        private readonly List<UIElement> _gridlines = new List<UIElement>();

        /// <summary>
        /// Builds the whole element tree once; afterwards Render and the mouse handlers only
        /// reposition, restyle, show or hide these elements, apart from the per-render items in
        /// _gridlines.
        /// </summary>
        public PnlCurveChart()
        {
            // The chart's single header: the heading plus an optional scope name with a muted caret while the
            // scope picker is enabled.
            _todayLabel = new TextBlock { Text = "TODAY'S P&L", FontSize = 9, VerticalAlignment = VerticalAlignment.Center };
            // Colors are bound as dynamic resource references, so a theme change restyles the
            // chart without a new Render.
            _todayLabel.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            _scopeText = new TextBlock { FontSize = 9, VerticalAlignment = VerticalAlignment.Center };
            _scopeText.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            _caret = new TextBlock { Text = " ⌄", FontSize = 9, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, -5, 0, 0), Visibility = Visibility.Collapsed };
            _caret.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            var scopeContent = new StackPanel { Orientation = Orientation.Horizontal };
            scopeContent.Children.Add(_scopeText);
            scopeContent.Children.Add(_caret);
            // Starts collapsed and not hit-testable; Render shows it when a scope string is given,
            // and ScopePickerEnabled makes it clickable.
            _scopeButton = new Button
            {
                Content = scopeContent, Background = Brushes.Transparent,
                BorderThickness = new Thickness(0), Padding = new Thickness(0),
                Cursor = Cursors.Hand, Visibility = Visibility.Collapsed, IsHitTestVisible = false,
                VerticalAlignment = VerticalAlignment.Center
            };
            // With a transparent (not null) background the templated button stays hit-testable
            // across its whole area while drawing no default chrome.
            _scopeButton.Template = TransparentButtonTemplate();
            _scopeButton.Click += delegate { if (ScopeMenuRequested != null) ScopeMenuRequested(_scopeButton); };
            // Header-only click-through on the heading label; the chart below never switches anything.
            // The switch icon + pointer cursor show only while the toggle is enabled.
            _switchMark = new TextBlock
            {
                Text = " ⇄", FontSize = 11, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2, -2, 4, 0), Visibility = Visibility.Collapsed
            };
            _switchMark.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            var headlineContent = new StackPanel { Orientation = Orientation.Horizontal };
            headlineContent.Children.Add(_todayLabel);
            headlineContent.Children.Add(_switchMark);
            _headlineButton = new Button
            {
                Content = headlineContent, Background = Brushes.Transparent,
                BorderThickness = new Thickness(0), Padding = new Thickness(0),
                IsHitTestVisible = false, VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "Switch between today's and total P&L - the chart keeps showing today"
            };
            _headlineButton.Template = TransparentButtonTemplate();   // no chrome or hover fill: invisible until the icon or pointer shows
            _headlineButton.Click += delegate { if (HeadlineToggleRequested != null) HeadlineToggleRequested(); };
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            titleRow.Children.Add(_headlineButton);
            titleRow.Children.Add(_scopeButton);

            // The headline figure; SetCompactHeader moves this one element between layouts, and
            // its text comes from Render or HeadlineValue.
            _value = new TextBlock { Text = "$0", FontSize = 30, FontWeight = FontWeights.Bold };
            _value.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            _basisNote = new TextBlock { FontSize = 9, Margin = new Thickness(0, -2, 0, 2), Visibility = Visibility.Collapsed };
            _basisNote.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            var titleBlock = new StackPanel { Orientation = Orientation.Vertical };
            titleBlock.Children.Add(titleRow);
            titleBlock.Children.Add(_basisNote);
            titleBlock.Children.Add(_value);
            Grid.SetColumn(titleBlock, 0);
            _titleBlock = titleBlock;

            var liveDot = new Ellipse { Width = 6, Height = 6, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 5, 0) };
            liveDot.SetResourceReference(Shape.FillProperty, "GainBrush");
            var liveText = new TextBlock { Text = "Live", FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
            liveText.SetResourceReference(TextBlock.ForegroundProperty, "GainBrush");
            _updated = new TextBlock { Text = "", FontSize = 10.5, VerticalAlignment = VerticalAlignment.Center };
            _updated.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            // The "Live" dot and text never change; only the timestamp text in _updated is set, by
            // each Render call.
            _statusPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 6) };
            _statusPanel.Children.Add(liveDot);
            _statusPanel.Children.Add(liveText);
            _statusPanel.Children.Add(_updated);
            Grid.SetColumn(_statusPanel, 1);

            // Two columns: the title stack fills the width and the status panel sizes to its
            // content at the right.
            var headerRow = new Grid { Margin = new Thickness(0, 0, 0, 16) };
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerRow.Children.Add(titleBlock);
            headerRow.Children.Add(_statusPanel);

            // Drop "Live" + updated timestamp when their column gets squeezed, so they never wrap or truncate mid-word.
            headerRow.SizeChanged += delegate (object s, SizeChangedEventArgs e)
            {
                _statusPanel.Visibility = (!_compactHeader && e.NewSize.Width >= 360) ? Visibility.Visible : Visibility.Collapsed;
            };
            Grid.SetRow(headerRow, 0);
            _headerRow = headerRow;

            // Clipping keeps callouts, tooltip and badges from drawing outside the plot host.
            _canvas = new Canvas { ClipToBounds = true };
            // The dashed zero line; Render shows it only when zero lies inside the axis range.
            _baseline = new Line { StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 3 }, Visibility = Visibility.Collapsed };
            _baseline.SetResourceReference(Shape.StrokeProperty, "SparkZeroBrush");
            _canvas.Children.Add(_baseline);
            // The drag-to-alert line + its value badge are created here but added to the canvas last, above the curve.
            _alertLine = new Line { StrokeThickness = 1.4, StrokeDashArray = new DoubleCollection { 5, 3 }, Visibility = Visibility.Collapsed };
            _alertLine.SetResourceReference(Shape.StrokeProperty, "AccentBrush");
            _alertBadgeText = new TextBlock { FontSize = 10 };
            _alertBadgeText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            _alertBadge = new Border { CornerRadius = new CornerRadius(3), Padding = new Thickness(5, 0, 5, 2), Child = _alertBadgeText, Visibility = Visibility.Collapsed };
            _alertBadge.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            _alertBadge.SetResourceReference(Border.BorderBrushProperty, "AccentBrushBorder");
            _alertBadge.BorderThickness = new Thickness(1);
            _area = new Polygon();
            _areaBelow = new Polygon();
            // Both polylines get the same point list; Render clips one above the zero line and one
            // below so each half gets its own brush.
            _line = NewCurvePolyline();
            _lineBelow = NewCurvePolyline();
            // The canvas draws children in insertion order, so the fills sit under both strokes
            // and everything added after them (crosshair, callouts, endpoint dot and badge,
            // tooltip) draws above the curve.
            _canvas.Children.Add(_area);
            _canvas.Children.Add(_areaBelow);
            _canvas.Children.Add(_line);
            _canvas.Children.Add(_lineBelow);
            _crosshair = new Line { StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 }, Visibility = Visibility.Collapsed };
            _canvas.Children.Add(_crosshair);
            // Peak/trough callouts: a stem from the extreme point to a value badge, drawn as a side stub
            // on a short chart.
            _highStem = new Line { StrokeThickness = 1, Visibility = Visibility.Collapsed };
            _highDot = new Ellipse { Width = 6, Height = 6, Visibility = Visibility.Collapsed };
            _highBadge = NewExtremeBadge("High ", out _highBadgeText);
            _canvas.Children.Add(_highStem);
            _canvas.Children.Add(_highDot);
            _canvas.Children.Add(_highBadge);
            _lowStem = new Line { StrokeThickness = 1, Visibility = Visibility.Collapsed };
            _lowDot = new Ellipse { Width = 6, Height = 6, Visibility = Visibility.Collapsed };
            _lowBadge = NewExtremeBadge("Low ", out _lowBadgeText);
            _canvas.Children.Add(_lowStem);
            _canvas.Children.Add(_lowDot);
            _canvas.Children.Add(_lowBadge);

            // Endpoint marker at the latest sample, colored by the sign of that sample.
            _dot = new Ellipse { Width = 7, Height = 7, Visibility = Visibility.Collapsed };
            _canvas.Children.Add(_dot);
            // A spot badge pinned to the right edge at the current-value height — a WealthCharts-style saturated
            // color block — drawn above the area/line.
            _endBadge = new Border { Visibility = Visibility.Collapsed, CornerRadius = new CornerRadius(3), Padding = new Thickness(5, 2, 5, 2) };
            _endBadgeText = new TextBlock { FontSize = 10.5, FontWeight = FontWeights.Bold };
            _endBadge.Child = _endBadgeText;
            _canvas.Children.Add(_endBadge);
            _tooltipTime = new TextBlock { FontSize = 10 };
            _tooltipTime.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            _tooltipValue = new TextBlock { FontSize = 12, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 2, 0, 0) };
            var tooltipPanel = new StackPanel();
            tooltipPanel.Children.Add(_tooltipTime);
            tooltipPanel.Children.Add(_tooltipValue);
            _tooltip = new Border { Visibility = Visibility.Collapsed, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 5, 8, 5), Child = tooltipPanel };
            _tooltip.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            _tooltip.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            _canvas.Children.Add(_tooltip);

            _emptyState = new TextBlock { Text = "No P&L history yet today", FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            _emptyState.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");

            // A transparent background, unlike a null one, lets empty parts of the host receive
            // mouse events, which the hover and alert handlers rely on.
            _host = new Grid { Background = Brushes.Transparent };
            _host.Children.Add(_canvas);
            _host.Children.Add(_emptyState);
            _host.SizeChanged += delegate { LayoutInvalidated?.Invoke(); };
            // Added after the tooltip so the alert line and badge draw above every permanent
            // element; axis and tick labels appended later by Render still land above them.
            _canvas.Children.Add(_alertLine);
            _canvas.Children.Add(_alertBadge);
            _host.MouseMove += delegate (object s, MouseEventArgs e)
            {
                var p = e.GetPosition(_host);
                // While dragging, each move only repositions the line and badge; hover tracking
                // pauses until release.
                if (_draggingAlert)
                {
                    DragAlertTo(p.Y);
                    return;
                }
                // A vertical-resize cursor appears when the pointer is within AlertGrabPixels of a
                // visible alert line, cueing that it can be dragged.
                _host.Cursor = NearAlertLine(p) ? Cursors.SizeNS : null;
                UpdateHover(p);
            };
            _host.MouseLeftButtonDown += delegate (object s, MouseButtonEventArgs e)
            {
                // Presses away from the alert line are ignored and left unhandled.
                if (!NearAlertLine(e.GetPosition(_host))) return;
                _draggingAlert = true;
                // Capturing the mouse keeps move and release events coming to the host when the
                // pointer leaves it mid-drag.
                _host.CaptureMouse();
                e.Handled = true;
            };
            _host.MouseLeftButtonUp += delegate (object s, MouseButtonEventArgs e)
            {
                if (!_draggingAlert) return;
                _draggingAlert = false;
                _host.ReleaseMouseCapture();
                // Converts the release height to dollars through ValueAt; a null result, from a
                // pointer outside the plot and its grab band, raises no event.
                var level = ValueAt(e.GetPosition(_host).Y);
                if (level != null && AlertLevelPicked != null) AlertLevelPicked(level.Value);
                e.Handled = true;
            };
            // Right-click the chart = set the alert line at that level ("set an alert here").
            _host.MouseRightButtonUp += delegate (object s, MouseButtonEventArgs e)
            {
                // Same conversion as a drag release; clicks outside the plot band are left
                // unhandled.
                var level = ValueAt(e.GetPosition(_host).Y);
                if (level == null) return;
                if (AlertLevelPicked != null) AlertLevelPicked(level.Value);
                e.Handled = true;
            };
            // Leaving the host hides only the hover pair; the alert line, callouts and end badge
            // stay.
            _host.MouseLeave += delegate { _tooltip.Visibility = Visibility.Collapsed; _crosshair.Visibility = Visibility.Collapsed; };
            Grid.SetRow(_host, 1);

            // Row 0 is the auto-height header; row 1 gives the plot host all remaining height.
            var grid = new Grid { Margin = new Thickness(14, 16, 14, 10) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(headerRow);
            grid.Children.Add(_host);

            Root = new Grid();
            Root.Children.Add(grid);
            // Below CompactPanelHeight the header drops to one line so the chart itself keeps its room.
            Root.SizeChanged += delegate (object s, SizeChangedEventArgs e) { SetCompactHeader(e.NewSize.Height > 0 && e.NewSize.Height < CompactPanelHeight); };
        }

        /// <summary>
        /// A chrome-free button template: a transparent border with the content vertically centered.
        /// </summary>
        private static ControlTemplate TransparentButtonTemplate()
        {
            // A factory-built template: a Border with a transparent brush around a vertically
            // centred ContentPresenter.
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.AppendChild(content);
            return new ControlTemplate(typeof(Button)) { VisualTree = border };
        }

        private static Polyline NewCurvePolyline()
        {
            return new Polyline { StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
        }

        /// <summary>
        /// The returned border keeps its label TextBlock in Tag, so PositionExtremeCallout can
        /// resize and recolor it along with the value text returned through valueText.
        /// </summary>
        private static Border NewExtremeBadge(string label, out TextBlock valueText)
        {
            var labelText = new TextBlock { Text = label, FontSize = 9.5, VerticalAlignment = VerticalAlignment.Center };
            valueText = new TextBlock { FontSize = 9.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(labelText);
            panel.Children.Add(valueText);
            return new Border { Visibility = Visibility.Collapsed, CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 3, 6, 3), BorderThickness = new Thickness(1), Child = panel, Tag = labelText };
        }

        /// <summary>Allow the scope label to open the scope switcher.</summary>
        public bool ScopePickerEnabled
        {
            // The scope button's hit-testability is the stored state; setting it also toggles the
            // tooltip and the caret glyph.
            get => _scopeButton.IsHitTestVisible;
            set
            {
                _scopeButton.IsHitTestVisible = value;
                _scopeButton.ToolTip = value ? "Change which account this chart shows" : null;
                _caret.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>The placeholder shown when there is no P&amp;L history yet.</summary>
        public string EmptyStateText
        {
            get => _emptyState.Text;
            set => _emptyState.Text = value;
        }

        /// <summary>Update the headline and the curve together from one history sample.</summary>
        public void Render(List<(DateTime time, double value)> series, string heading, string scope, string updatedText, string emptyValueText)
        {
            // Privacy effects are reapplied on every call, so a change to Private shows on the
            // next Render.
            ApplyPrivacy();
            _todayLabel.Text = heading;
            // A null scope hides the button; an empty string still shows it.
            if (scope == null) { _scopeButton.Visibility = Visibility.Collapsed; }
            else { _scopeText.Text = scope; _scopeButton.Visibility = Visibility.Visible; }
            _updated.Text = updatedText;
            var w = _host.ActualWidth;
            var h = _host.ActualHeight;
            // A line needs at least two samples, and before layout the host's actual size is zero.
            // The empty path clears _series, so hover and the crosshair stay off until a later
            // drawn render.
            if (series == null || series.Count < 2 || w <= 0 || h <= 0)
            {
                _series = null;   // no curve to hit-test against until there's a fresh sample
                _canvas.Visibility = Visibility.Collapsed;
                _emptyState.Visibility = Visibility.Visible;
                // emptyValueText fills the headline, which HeadlineValue may still override just
                // below.
                _value.Text = emptyValueText;
                _value.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                ApplyHeadlineOverride();
                _tooltip.Visibility = Visibility.Collapsed;
                _crosshair.Visibility = Visibility.Collapsed;
                _endBadge.Visibility = Visibility.Collapsed;
                _highStem.Visibility = _highDot.Visibility = _highBadge.Visibility = Visibility.Collapsed;
                _lowStem.Visibility = _lowDot.Visibility = _lowBadge.Visibility = Visibility.Collapsed;
                return;
            }

            _canvas.Visibility = Visibility.Visible;
            _emptyState.Visibility = Visibility.Collapsed;
            // Drops the previous render's gridlines, axis labels and time ticks before making new
            // ones.
            foreach (var gridline in _gridlines) { _canvas.Children.Remove(gridline); }
            _gridlines.Clear();

            // The latest point never earns a callout, nor does a first point that is a flat zero start.
            int highIdx = 0, lowIdx = 0;
            // Strict comparisons keep the earliest index on ties: values 0, 50, 50, 20 give
            // highIdx 1 and lowIdx 0.
            for (int i = 1; i < series.Count; i++)
            {
                if (series[i].value > series[highIdx].value) highIdx = i;
                if (series[i].value < series[lowIdx].value) lowIdx = i;
            }
            var firstIsZero = series[0].value == 0;
            // For 0, 50, 50, 20 the low sits on a zero first sample and gets no callout, while the
            // high at index 1 does; a series whose latest sample is its peak draws no high
            // callout.
            var highAnnotated = !(highIdx == 0 && firstIsZero) && highIdx != series.Count - 1;
            var lowAnnotated = !(lowIdx == 0 && firstIsZero) && lowIdx != series.Count - 1;
            // h minus the 4-pixel top inset and 18-pixel bottom strip is the plot height; under
            // 110, that is a host under 132 pixels tall, callouts sit beside their point instead
            // of above or below it.
            var beside = h - 4 - 18 < 110;   // a short plot puts the callouts beside the extremes

            var dataMax0 = double.MinValue; var dataMin0 = double.MaxValue;
            foreach (var p in series) { if (p.value < dataMin0) dataMin0 = p.value; if (p.value > dataMax0) dataMax0 = p.value; }
            // The 0.01 floor keeps a flat series from producing a zero span.
            var span0 = Math.Max(dataMax0 - dataMin0, 0.01);
            // Pin the zero baseline when the data sits within reading distance of it,
            // so the curve stays visibly meaningful instead of the viewport floating wherever the trough happens.
            var zeroMin0 = dataMin0;
            var zeroMax0 = dataMax0;
            // Data from 100 to 300 has span 200, and 100 lies within half of it, so the range
            // starts at 0; data from 150 to 300 (span 150, limit 75) keeps 150. The else branch
            // mirrors this, pinning the top at zero for an all-negative series.
            if (0 < zeroMin0 && zeroMin0 - 0 <= span0 * 0.5) zeroMin0 = 0;
            else if (0 > zeroMax0 && 0 - zeroMax0 <= span0 * 0.5) zeroMax0 = 0;
            var plotTop = 4.0;
            // The 18 pixels under the plot hold the time-tick labels placed at bottom + 4.
            var plotHeight = Math.Max(0, h - plotTop - 18);
            var bottom = plotTop + plotHeight;
            // 26 pixels of headroom when a badge is stacked above or below its point, 6 otherwise.
            double Margin(bool annotated, bool besideStub) { return annotated && !beside ? 26 : 6; }   // headroom for stacked badges
            var topMargin = Margin(highAnnotated, highAnnotated && !beside);
            var bottomMargin = Margin(lowAnnotated, lowAnnotated && !beside);
            var minValue = zeroMin0;
            var maxValue = zeroMax0;
            // A range under one dollar is widened by half a dollar each way, so an all-zero series
            // gets -0.5 to 0.5 rather than a near-zero divisor.
            if (maxValue - minValue < 1) { minValue -= 0.5; maxValue += 0.5; }
            // Margins are converted to dollars at the scale of the remaining pixels and added to
            // the range. Example: plotHeight 178 with margins 26 and 6 leaves 146 pixels; a 0 to
            // 300 range is about 2.05 dollars per pixel, so it becomes about -12.3 to 353.4. The
            // 10-pixel floor keeps the divisor positive on a tiny plot.
            var usable = Math.Max(10, plotHeight - topMargin - bottomMargin);
            var perPixel = (maxValue - minValue) / usable;
            minValue -= bottomMargin * perPixel;   // room below for the low callout
            maxValue += topMargin * perPixel;
            // The axis only steps in readable round numbers.
            var step = NiceStep((maxValue - minValue) / 4.0);
            // 4 pixels on the left and 56 on the right, where the axis labels and end badge sit.
            var plotWidth = Math.Max(0, w - 4 - 56);
            // XAt spaces samples evenly by index, not by timestamp; YAt maps minValue to the plot
            // bottom and maxValue to plotTop.
            double XAt(int idx) => series.Count == 1 ? 4 : 4 + (double)idx / (series.Count - 1) * plotWidth;
            double YAt(double v) => plotTop + (1 - (v - minValue) / (maxValue - minValue)) * plotHeight;

            // Assigned before RenderAlertLine, which maps AlertLevel through these fields; they
            // stay in use for hover and dragging until the next drawn Render.
            _series = series;
            _pad = 4;
            _rightPad = 56;
            _plotTop = plotTop;
            _plotHeight = plotHeight;
            _w = w;
            _h = h;
            _min = minValue;
            _max = maxValue;
            RenderAlertLine();

            // The end badge marks the live tick at the plot's right edge; an axis gridline jammed tight beside it
            // just reads as clutter, so the label is dropped when the two sit closer than its own height plus air.
            var badgeY = YAt(series[series.Count - 1].value);
            // Starts at the first multiple of step at or above minValue; the 1e-6 tolerance keeps
            // a top level landing on maxValue from being lost to floating-point drift. Step 100
            // over -12.3 to 353.4 gives 0, 100, 200 and 300.
            for (double level = Math.Ceiling(minValue / step) * step; level <= maxValue + step * 1e-6; level += step)
            {
                var y = YAt(level);
                var gridline = new Line { X1 = 4, X2 = w - 56, Y1 = y, Y2 = y, StrokeThickness = 1 };
                gridline.SetResourceReference(Shape.StrokeProperty, "GridLineBrush");
                // Inserting at index 0 puts each gridline beneath every other canvas child.
                _canvas.Children.Insert(0, gridline);
                _gridlines.Add(gridline);
                // Within 13 pixels of the end badge's centre the gridline is kept but its label is
                // skipped.
                if (Math.Abs(y - badgeY) < 13) continue;
                // Labels get the blur as they are created, since ApplyPrivacy only covers the
                // permanent elements.
                var axis = new TextBlock { Text = FormatAxisDollar(level), FontSize = 10, Effect = Private ? Privacy.Blur : null };
                axis.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
                Canvas.SetRight(axis, 2);
                // Clamped so the label stays within the plot's vertical extent.
                Canvas.SetTop(axis, Math.Min(bottom - 12, Math.Max(plotTop - 7, y - 7)));
                _canvas.Children.Add(axis);
                _gridlines.Add(axis);
            }

            foreach (var tickTime in TimeTicks)
            {
                // With samples one minute apart starting at 9:30, a 12:00 tick maps to index 150.
                var index = (int)Math.Round((tickTime - series[0].time).TotalMinutes);
                if (index < 0 || index >= series.Count) continue;
                var tickX = XAt(index);
                var tick = new TextBlock { Text = tickTime.ToString("h:mm"), FontSize = 10 };
                tick.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
                tick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Centred on its sample, then clamped so it neither starts left of the inset nor
                // runs into the right-hand axis column.
                Canvas.SetLeft(tick, Math.Max(4, Math.Min(w - 56 - tick.DesiredSize.Width, tickX - tick.DesiredSize.Width / 2)));
                Canvas.SetTop(tick, bottom + 4);
                _canvas.Children.Add(tick);
                _gridlines.Add(tick);
            }

            var points = new PointCollection();
            for (int index = 0; index < series.Count; index++) points.Add(new Point(XAt(index), YAt(series[index].value)));

            // Split the polylines at the zero baseline so exactly one stroke renders per side of the line (green profit /
            // red loss, clipped above/below) — no doubled translucent segment where the curve crosses zero.
            var baselineY = YAt(0);
            // If zero lies outside the plot, the split clamps to its top or bottom edge, so a
            // curve entirely above zero is stroked wholly in the gain brush and one entirely below
            // in the loss brush.
            var splitY = Math.Max(plotTop, Math.Min(bottom, baselineY));
            // The fill runs from the split height under the first point, along the curve, and back
            // to the split height under the last point, so one polygon clipped twice fills between
            // curve and zero on each side.
            var areaPoints = new PointCollection { new Point(XAt(0), splitY) };
            foreach (var p in points) areaPoints.Add(p);
            areaPoints.Add(new Point(XAt(series.Count - 1), splitY));

            // The header number is the latest curve point: the value and the dot are the same sample, computed once here.
            var last = series[series.Count - 1].value;
            // Zero counts as profit here, so a flat-zero finish shows "+$0" in the gain brush.
            var profit = last >= 0;

            _line.Points = points;
            // Clip rectangles span the full host width; only their heights divide at splitY.
            _line.Clip = new RectangleGeometry(new Rect(0, 0, w, splitY));
            _line.SetResourceReference(Shape.StrokeProperty, "GainBrush");
            _lineBelow.Points = points;
            _lineBelow.Clip = new RectangleGeometry(new Rect(0, splitY, w, h - splitY));
            _lineBelow.SetResourceReference(Shape.StrokeProperty, "LossBrush");
            _area.Points = areaPoints;
            _area.Clip = new RectangleGeometry(new Rect(0, 0, w, splitY));
            _area.SetResourceReference(Shape.FillProperty, "SparkGainFillBrush");
            _areaBelow.Points = areaPoints;
            _areaBelow.Clip = new RectangleGeometry(new Rect(0, splitY, w, h - splitY));
            _areaBelow.SetResourceReference(Shape.FillProperty, "SparkLossFillBrush");
            _baseline.X1 = 4; _baseline.X2 = w - 56; _baseline.Y1 = _baseline.Y2 = baselineY;
            // Hidden when the padded axis range excludes zero.
            _baseline.Visibility = 0 >= minValue && 0 <= maxValue ? Visibility.Visible : Visibility.Collapsed;

            var endX = XAt(series.Count - 1);
            var endY = YAt(last);
            Canvas.SetLeft(_dot, endX - _dot.Width / 2);
            Canvas.SetTop(_dot, endY - _dot.Height / 2);
            _dot.SetResourceReference(Shape.FillProperty, profit ? "GainBrush" : "LossBrush");
            _dot.Visibility = Visibility.Visible;

            var signGlyph = profit ? "+" : "-";
            // For -1234.6 this reads "-$1,235" in an en-US culture.
            _value.Text = signGlyph + "$" + Math.Abs(last).ToString("N0");
            _value.SetResourceReference(TextBlock.ForegroundProperty, profit ? "GainBrush" : "LossBrush");
            ApplyHeadlineOverride();
            _endBadgeText.Text = signGlyph + Math.Abs(last).ToString("N0");
            _endBadgeText.SetResourceReference(TextBlock.ForegroundProperty, profit ? "GainBrush" : "LossBrush");
            _endBadge.SetResourceReference(Border.BackgroundProperty, profit ? "SparkGainFillBrush" : "SparkLossFillBrush");
            _endBadge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Clearing Left with NaN lets the Right offset pin the badge 2 pixels from the canvas
            // edge, over the axis column, centred vertically on the last sample.
            Canvas.SetLeft(_endBadge, double.NaN);
            Canvas.SetRight(_endBadge, 2);
            Canvas.SetTop(_endBadge, endY - _endBadge.DesiredSize.Height / 2);
            _endBadge.Visibility = Visibility.Visible;

            // Both callouts get the plot's right edge as their width limit and a 5-pixel stem;
            // skip hides a callout whose extreme is not annotated.
            PositionExtremeCallout(_highStem, _highDot, _highBadge, _highBadgeText, highIdx, series,
                XAt, YAt, w - 56, 4, plotTop, bottom, 5, above: true, beside: beside, skip: !highAnnotated);
            PositionExtremeCallout(_lowStem, _lowDot, _lowBadge, _lowBadgeText, lowIdx, series,
                XAt, YAt, w - 56, 4, plotTop, bottom, 5, above: false, beside: beside, skip: !lowAnnotated);

            // Re-tracks the pointer against the new data, so an open tooltip updates without a
            // mouse move; a pointer outside the plot keeps it hidden.
            UpdateHover(Mouse.GetPosition(_host));
        }

        /// <summary>Blur toggle for shared screens: a blur effect on whatever draws a render's money amounts
        /// (axis, headline, end badge, callouts, tooltip). The curve lines are shapes with no blur effect — a stroke
        /// keeps its readable slope while the money figures stay hidden.</summary>
        public bool Private { get; set; }

        private void ApplyPrivacy()
        {
            // Null removes any blur a previous call set.
            var blur = Private ? Privacy.Blur : null;
            _value.Effect = Private ? Privacy.StrongBlur : null;   // the hero is a whole dollar figure - full blur
            _endBadgeText.Effect = blur;
            _highBadgeText.Effect = blur;
            _lowBadgeText.Effect = blur;
            _tooltipValue.Effect = blur;
        }

        /// <summary>
        /// Positions a peak/trough callout (dot + stem + value badge) at series index
        /// idx. The badge sits above/below the extreme's dot, or as a side stub when
        /// beside is set, flipping to the left when the right side has no room.
        /// </summary>
        private static void PositionExtremeCallout(Line stem, Ellipse dot, Border badge, TextBlock badgeText,
            int idx, List<(DateTime time, double value)> series,
            Func<int, double> xAt, Func<double, double> yAt, double w, double pad,
            double plotTop, double plotBottom, double stemLength, bool above, bool beside, bool skip)
        {
            // A skipped callout hides all three parts, so a previous render's callout does not
            // linger.
            if (skip) { dot.Visibility = badge.Visibility = stem.Visibility = Visibility.Collapsed; return; }
            var value = series[idx].value;
            var profit = value >= 0;
            var cx = xAt(idx);
            var cy = yAt(value);
            // The side stub uses a slightly smaller type size to fit beside the curve.
            var fontSize = beside ? 8.5 : 9.5;
            badgeText.FontSize = fontSize;
            if (badge.Tag is TextBlock labelText) labelText.FontSize = fontSize;
            badge.Padding = beside ? new Thickness(4, 1, 4, 1) : new Thickness(6, 3, 6, 3);
            // Unlike the headline, positives carry no plus sign: a high of 812.4 reads "High
            // $812".
            badgeText.Text = (value < 0 ? "-$" : "$") + Math.Abs(value).ToString("N0");
            badge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var bw = badge.DesiredSize.Width;
            var bh = badge.DesiredSize.Height;
            double bx, by, stemEndX = cx, stemEndY;
            if (beside)
            {
                // Beside: the badge goes stemLength right of the point if it fits before w,
                // otherwise to the left, centred on the point's height and kept inside the plot,
                // with a horizontal stem to its near side. Example: cx 280, badge width 50, w 300
                // does not fit right, so bx is 225 and the stem ends at 275.
                var fitsRight = cx + stemLength + bw <= w;
                bx = fitsRight ? cx + stemLength : cx - stemLength - bw;
                by = Math.Max(plotTop, Math.Min(plotBottom - bh, cy - bh / 2));
                stemEndX = fitsRight ? bx : bx + bw;
                stemEndY = cy;
            }
            else
            {
                // Stacked: the badge is centred on the point and kept between the insets, then
                // placed stemLength above (not past the canvas top) or below (not past the plot
                // bottom), with a vertical stem to its near edge.
                bx = Math.Max(pad, Math.Min(w - pad - bw, cx - bw / 2));
                by = above ? Math.Max(0, cy - stemLength - bh) : Math.Min(plotBottom - bh, cy + stemLength);
                stemEndY = above ? by + bh : by;
            }
            Canvas.SetLeft(dot, cx - dot.Width / 2);
            Canvas.SetTop(dot, cy - dot.Height / 2);
            dot.SetResourceReference(Shape.FillProperty, profit ? "GainBrush" : "LossBrush");
            dot.Visibility = Visibility.Visible;
            stem.X1 = cx; stem.X2 = stemEndX;
            stem.Y1 = cy; stem.Y2 = stemEndY;
            stem.SetResourceReference(Shape.StrokeProperty, profit ? "GainBrush" : "LossBrush");
            stem.Visibility = Visibility.Visible;
            badge.SetResourceReference(Border.BackgroundProperty, profit ? "SparkGainFillBrush" : "SparkLossFillBrush");
            badge.SetResourceReference(Border.BorderBrushProperty, profit ? "GainBrush" : "LossBrush");
            badgeText.SetResourceReference(TextBlock.ForegroundProperty, "ChartBadgeFgBrush");
            // The label TextBlock kept in Tag gets the same foreground as the value.
            if (badge.Tag is TextBlock labelText2) labelText2.SetResourceReference(TextBlock.ForegroundProperty, "ChartBadgeFgBrush");
            Canvas.SetLeft(badge, bx);
            Canvas.SetTop(badge, by);
            badge.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The P&amp;L value under a screen-Y on the chart — the inverse of the
        /// row projection — or null when the position is off the chart or the canvas
        /// has no scale (no data rendered yet, degenerate range).
        /// </summary>
        private double? ValueAt(double y)
        {
            // Before any drawn render the fields are zero, so this returns null.
            if (_plotHeight <= 0 || _max <= _min) return null;
            // A small grab band above/below the plot still counts as on the chart.
            if (y < _plotTop - 6 || y > _plotTop + _plotHeight + 6) return null;
            // Inverse of YAt: plotTop gives _max, the plot bottom gives _min; with -12.3 to 353.4,
            // halfway down gives 170.55.
            var fraction = 1 - (y - _plotTop) / _plotHeight;
            return _min + fraction * (_max - _min);
        }

        /// <summary>
        /// Same projection as Render's YAt; RenderAlertLine checks _max &gt; _min before calling
        /// it.
        /// </summary>
        private double AlertY(double value) { return _plotTop + (1 - (value - _min) / (_max - _min)) * _plotHeight; }

        private bool NearAlertLine(Point p)
        {
            // The line must be visible and the pointer inside the plot's horizontal span, so
            // hovering level with the line over the axis column does not grab it.
            return _alertLine != null && _alertLine.Visibility == Visibility.Visible
                && Math.Abs(p.Y - _alertLine.Y1) <= AlertGrabPixels
                && p.X >= _pad && p.X <= _w - _rightPad;
        }

        /// <summary>
        /// The line stays within the plot's vertical extent, so it can reach the top or bottom edge
        /// but not pass it; the badge shows the dollar value at that height while AlertLevel itself
        /// is unchanged.
        /// </summary>
        private void DragAlertTo(double y)
        {
            var clamped = Math.Max(_plotTop, Math.Min(_plotTop + _plotHeight, y));
            _alertLine.Y1 = _alertLine.Y2 = clamped;
            var level = ValueAt(clamped);
            if (level != null) PlaceAlertBadge(clamped, MoneyLabel(level.Value));
        }

        private static string MoneyLabel(double value)
        {
            // Sign only for negatives and whole dollars, matching the callout badges.
            return (value < 0 ? "-$" : "$") + Math.Abs(value).ToString("N0");
        }

        /// <summary>
        /// The badge sits just inside the left inset, centred on the line and kept from rising
        /// above the canvas top.
        /// </summary>
        private void PlaceAlertBadge(double y, string text)
        {
            _alertBadgeText.Text = text;
            _alertBadge.Visibility = Visibility.Visible;
            _alertBadge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(_alertBadge, _pad + 4);
            Canvas.SetTop(_alertBadge, Math.Max(0, y - _alertBadge.DesiredSize.Height / 2));
        }

        /// <summary>Draws the alert line at AlertLevel, mapped through the render's axis range.</summary>
        private void RenderAlertLine()
        {
            if (_alertLine == null) return;
            // During a drag the line and badge stay where the pointer placed them, so a render
            // arriving mid-drag does not snap them back; otherwise a missing level or an unusable
            // scale hides both.
            if (AlertLevel == null || _plotHeight <= 0 || _max <= _min || _draggingAlert)
            {
                if (!_draggingAlert) { _alertLine.Visibility = Visibility.Collapsed; _alertBadge.Visibility = Visibility.Collapsed; }
                return;
            }
            var level = AlertLevel.Value;
            // A level outside this render's padded range is hidden rather than clamped to an edge.
            if (level < _min || level > _max) { _alertLine.Visibility = Visibility.Collapsed; _alertBadge.Visibility = Visibility.Collapsed; return; }
            var y = AlertY(level);
            _alertLine.X1 = _pad;
            _alertLine.X2 = _w - _rightPad;
            _alertLine.Y1 = _alertLine.Y2 = y;
            _alertLine.Visibility = Visibility.Visible;
            PlaceAlertBadge(y, string.IsNullOrEmpty(AlertLabel) ? MoneyLabel(level) : AlertLabel);
        }

        /// <summary>Snap the crosshair + an inline tooltip to the nearest sample under the pointer.</summary>
        private void UpdateHover(Point mouse)
        {
            // Rebuilds Render's XAt and YAt from the stored scale, so the crosshair and tooltip
            // line up with the drawn curve without the series being passed again.
            var series = _series;
            if (series == null || series.Count < 2)
            {
                _tooltip.Visibility = Visibility.Collapsed;
                _crosshair.Visibility = Visibility.Collapsed;
                return;
            }

            var pad = _pad;
            var rightPad = _rightPad;
            var plotTop = _plotTop;
            var plotHeight = _plotHeight;
            var w = _w;
            var h = _h;
            var minValue = _min;
            var maxValue = _max;
            var plotWidth = Math.Max(0, w - pad - rightPad);
            double XAt(int i) => series.Count == 1 ? pad : pad + (double)i / (series.Count - 1) * plotWidth;
            double YAt(double v) => plotTop + (1 - (v - minValue) / (maxValue - minValue)) * plotHeight;

            // Outside the plot's horizontal span or the host's height, the hover pair is hidden.
            if (mouse.X < pad || mouse.X > w - rightPad || mouse.Y < 0 || mouse.Y > h || plotWidth <= 0)
            {
                _tooltip.Visibility = Visibility.Collapsed;
                _crosshair.Visibility = Visibility.Collapsed;
                return;
            }

            // Snaps to the nearest sample by rounding the pointer's fraction of the plot width:
            // 391 samples over 300 pixels with the pointer 150 pixels in gives t 0.5 and index
            // 195.
            var t = (mouse.X - pad) / plotWidth;
            int index = Math.Max(0, Math.Min(series.Count - 1, (int)Math.Round(t * (series.Count - 1))));
            var markerX = XAt(index);
            var markerY = YAt(series[index].value);

            _crosshair.X1 = markerX;
            _crosshair.X2 = markerX;
            _crosshair.Y1 = plotTop;
            _crosshair.Y2 = plotTop + plotHeight;
            _crosshair.SetResourceReference(Shape.StrokeProperty, "LineHoverBrush");
            _crosshair.Visibility = Visibility.Visible;

            var value = series[index].value;
            var profit = value >= 0;
            _tooltipTime.Text = series[index].time.ToString("h:mm tt") + " " + TimeZoneAbbreviation;
            // Two decimals here, unlike the whole-dollar headline and badges; zero shows "+$0.00".
            _tooltipValue.Text = (profit ? "+" : "-") + "$" + Math.Abs(value).ToString("N2");
            _tooltipValue.SetResourceReference(TextBlock.ForegroundProperty, profit ? "GainBrush" : "LossBrush");
            _tooltip.Visibility = Visibility.Visible;
            _tooltip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var tooltipWidth = _tooltip.DesiredSize.Width;
            // Prefers 10 pixels right of the marker and flips to the left if it would cross into
            // the axis column, never starting left of the inset; it sits 10 pixels above the
            // marker, clamped at the canvas top.
            var left = markerX + 10;
            if (left + tooltipWidth > w - rightPad) left = markerX - tooltipWidth - 10;
            Canvas.SetLeft(_tooltip, Math.Max(pad, left));
            Canvas.SetTop(_tooltip, Math.Max(0, markerY - _tooltip.DesiredSize.Height - 10));
        }

        /// <summary>Round-number gridline interval: 1/2/2.5/5 × 10ⁿ nearest the rough 4-line step.</summary>
        private static double NiceStep(double rough)
        {
            // A non-positive rough step returns 1, so the gridline loop in Render gets a positive
            // increment.
            if (rough <= 0) return 1;
            var magnitude = Math.Floor(Math.Log10(rough));
            // Splits rough into a power of ten and a fraction from 1 up to 10.
            var fraction = rough / Math.Pow(10, magnitude);
            // Picks the candidate whose ratio to the fraction is closest to 1 on a log scale: 3.7
            // maps to 5 (ratio 1.35) over 2.5 (ratio 1.48), so a rough step of 37 gives 50; 10
            // lets fractions near 10 round up to the next power.
            var nice = new[] { 1.0, 2.0, 2.5, 5.0, 10.0 }.OrderBy(n => Math.Abs(Math.Log(n / fraction))).First();
            return nice * Math.Pow(10, magnitude);
        }

        private static string FormatAxisDollar(double v)
        {
            // Uses the current culture's grouping, so in en-US -1500 reads "-$1,500" and 0 reads
            // "$0".
            return (v < 0 ? "-$" : "$") + Math.Abs(v).ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}
