using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyleNia.TIProGUI.ChartV2;

namespace EvvoTia.MoneyMachine
{
    // ============================================================
    // Timo's chart — one PIP chart looking at whatever he is talking
    // about, with his entry and stop marked on it.
    //
    // The chart has ITS OWN STATE and ITS OWN ZOOM, so a range switch
    // made here never moves another chart. The range and the zoom are
    // saved in the settings when the pane goes away and restored the
    // next time it is built.
    // ============================================================
    internal sealed class TimoChartPane : Grid, IDisposable
    {
        // The chart's data source, supplied by the host.
        public static Func<IChartDataSource> MakeSource;
        /// <summary>
        /// Both shares are held at this value, and Place divides the host's size by it, so the
        /// chart gets exactly the host's area. For example, a 710-pixel host asks for 1000.
        /// </summary>
        private const double Share = 0.71;

        public const string MarketSymbol = "SPY";

        private IChartDataSource _source;
        private PipChart _pip;
        private string _symbol;
        // What Timo last drew — a repeat of the same chart with the same
        // levels is not rebuilt.
        private double _entry;
        /// <summary>
        /// Null means no stop is marked. A repeat call compares it with the new stop, so null
        /// equals null.
        /// </summary>
        private double? _stop;
        // The window slot count the user last chose; restored to every
        // new chart and persisted.
        private double? _keepSlots;
        // Saved in place of a range while the 5-minute day is shown.
        public const string FiveMinute = "FiveMinute";

        private readonly TextBlock _caption = new TextBlock
        {
            FontSize = 11.5,
            Margin = new Thickness(0, 0, 0, 3),
            TextTrimming = TextTrimming.CharacterEllipsis,
            Cursor = Cursors.Hand
        };
        private readonly Grid _host = new Grid { ClipToBounds = true };
        private readonly Grid _frame = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        private readonly TranslateTransform _lift = new TranslateTransform();
        // The chart's own state, filling `Share` of the place it is given.
        private readonly PipState _state = new PipState
        {
            Range = default(PipRange),
            Kind = (ChartKind)3,
            X = 0,
            Y = 0,
            WidthShare = Share,
            HeightShare = Share
        };
        /// <summary>
        /// This starts true, so a pane with no saved range, or with an unparsable one, opens on the
        /// 5-minute day.
        /// </summary>
        private bool _fiveMin = true;

        public TimoChartPane()
        {
            UseLayoutRounding = true;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            _caption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            _caption.ToolTip = "Click to try another time frame";
            _caption.MouseLeftButtonUp += (s, e) => ShowRangeMenu();
            Children.Add(_caption);

            Grid.SetRow(_host, 1);
            Children.Add(_host);
            // the chart is placed by hand from the real area and clipped to
            // it — and it is LIFTED by the header's height, because the
            // control draws that header above the candles
            _frame.RenderTransform = _lift;
            _host.Children.Add(_frame);
            // Every resize re-places the chart. Place returns early until the host has a real
            // size.
            _host.SizeChanged += (s, e) => Place();

            try
            {
                _source = MakeSource?.Invoke();
                if (_source != null)
                {
                    // the last range and zoom the user left the pane at
                    try
                    {
                        // A failure reading the settings leaves the 5-minute default and no kept
                        // zoom. The chart is still built.
                        var opts = EvvoTia.BrokeragePlusV2.BrokeragePlusV2Settings.Instance;
                        if (FiveMinute == opts.TimoChartRange)
                            _fiveMin = true;
                        else if (Enum.TryParse<PipRange>(opts.TimoChartRange, out var r))
                        {
                            _state.Range = r;
                            _fiveMin = false;
                        }
                        // A saved count below 2 is taken as no zoom. Dispose writes 0 for that
                        // case.
                        if (opts.TimoChartSlots >= 2) _keepSlots = opts.TimoChartSlots;
                    }
                    catch (Exception ex) { ex.ToString(); }
                    _pip = new PipChart(_source, _state, null, this);
                    _pip.KeepSlots = _keepSlots;
                    // This shows 5-minute bars from today's open, or the last weekday's open
                    // before 9:30.
                    if (_fiveMin) _pip.ShowTimeframe(5, false, false, TodaysOpenTimeT(), 200);
                    // leaving the custom timeframe drops the 5-minute day
                    // and its zoom
                    _pip.CustomCleared += () =>
                    {
                        _fiveMin = false;
                        _keepSlots = null;
                        _pip.KeepSlots = null;
                    };
                    _pip.UserViewChanged += () =>
                    {
                        // Any pan or zoom by the user becomes the slot count kept for later charts
                        // and saved on Dispose.
                        _keepSlots = _pip.VisibleSlots;
                        _pip.KeepSlots = _keepSlots;
                    };
                    // the chart draws WITH the header — the area it is given
                    // includes the height the header is lifted by
                    _pip.PlaceArea = () => new Size(_host.ActualWidth, _host.ActualHeight + HeaderHeight());
                    _frame.Children.Add(_pip);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                _pip = null;
            }

            // This catches both a missing data source and a failed build. In either case Show and
            // the range menu do nothing from here on.
            if (_pip == null)
                _caption.Text = "Charts aren't available here.";
        }

        public string Symbol => _symbol;

        // Shows the symbol with the entry and the stop marked on it; a
        // level that is not above zero is simply not marked.
        public void Show(string symbol, string caption, double entry = 0, double? stop = null)
        {
            if (_pip == null || string.IsNullOrWhiteSpace(symbol)) return;
            symbol = symbol.Trim().ToUpperInvariant();
            // The caption is rebuilt before the repeat check, so a changed caption text still
            // shows even when the chart is not touched.
            _caption.Text = caption ?? symbol;
            // the label after the caption is the click that changes the range
            _caption.Text = _caption.Text + "  ·  " + Label() + " ▾";
            // the same ticker with the same levels is the chart already
            // on screen
            if (symbol == _symbol && _state.Visible && entry == _entry && stop == _stop) return;
            _entry = entry;
            _stop = stop;
            try
            {
                var marks = new System.Collections.Generic.List<PriceMarker>();
                // Only positive levels get a marker. An entry of 0, the default, or a stop of null
                // or of 0 or less, draws nothing.
                if (entry > 0) marks.Add(new PriceMarker
                    { Id = "entry", Price = entry, Color = "#4072E8", Tooltip = "TIGmo's entry", Draggable = false });
                if (stop.HasValue && stop.Value > 0) marks.Add(new PriceMarker
                    { Id = "stop", Price = stop.Value, Color = "#E04F5F", Tooltip = "TIGmo's stop", Draggable = false });
                _pip.SetMarkers(marks);
                // the same symbol already shown needs no rebuild — only
                // the marks changed
                if (symbol == _symbol && _state.Visible) return;
                _symbol = symbol;
                _state.Visible = true;
                _pip.SetSymbol(symbol);
                Place();
            }
            catch (Exception ex) { ex.ToString(); }
        }

        // The chart's own range menu with a 5-minute entry added at the
        // top, opened against the caption.
        private void ShowRangeMenu()
        {
            if (_pip == null) return;
            try
            {
                var menu = _pip.BuildRangeMenu();
                var fiveItem = new MenuItem { Header = (_fiveMin ? "✓  " : "     ") + "5 min    today on 5-minute bars" };
                if (menu.Items.Count > 0 && menu.Items[0] is MenuItem first && first.Style != null)
                    fiveItem.Style = first.Style;
                fiveItem.Click += (s, e) =>
                {
                    // Clicking 5 min while already on it keeps the current zoom instead of
                    // resetting it.
                    if (_fiveMin) return;
                    _fiveMin = true;
                    _keepSlots = null;
                    _pip.KeepSlots = null;
                    _pip.ShowTimeframe(5, false, false, TodaysOpenTimeT(), 200);
                };
                menu.Items.Insert(0, fiveItem);
                // These are captured before the menu opens, so Closed can tell whether the user
                // moved to a different daily range.
                var before = _state.Range;
                bool wasFive = _fiveMin;
                menu.Closed += (s, e) =>
                {
                    // a new daily range drops the zoom the old one was left at
                    bool changed = !_fiveMin && (_state.Range != before || wasFive);
                    if (changed)
                    {
                        _keepSlots = null;
                        _pip.KeepSlots = null;
                        _pip.ResetView();
                    }
                    // the caption's label follows the chart, not the click
                    if (!string.IsNullOrEmpty(_symbol))
                        _caption.Text = _caption.Text.Split('·')[0].TrimEnd() + "  ·  " + Label() + " ▾";
                };
                menu.PlacementTarget = _caption;
                menu.IsOpen = true;
            }
            catch (Exception ex) { ex.ToString(); }
        }

        // What the label after the caption names — "5 min" while Timo is
        // on his 5-minute day, the range's own name otherwise.
        private string Label()
            => _fiveMin ? "5 min"
                       : PipMath.LabelOf(_state.Range);

        // Today's 9:30 in New York, as UTC epoch seconds — the anchor of the
        // 5-minute day. Before 9:30 it is the previous day's open, and a
        // weekend counts as Friday.
        internal static long TodaysOpenTimeT()
        {
            try
            {
                var et = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
                var nowEt = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, et);
                // Before 9:30 New York time the day steps back first. The weekend loop then
                // carries a Saturday or a Sunday back to Friday. For example, Monday at 8:00
                // becomes the previous Friday.
                var day = nowEt.TimeOfDay < new TimeSpan(9, 30, 0) ? nowEt.Date.AddDays(-1) : nowEt.Date;
                while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                    day = day.AddDays(-1);
                // Converting through the Eastern zone applies daylight saving, so the open is
                // 13:30 or 14:30 UTC.
                var open = TimeZoneInfo.ConvertTimeToUtc(day.AddHours(9).AddMinutes(30), et);
                return (long)(open - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            }
            catch (Exception)
            {
                // If the zone cannot be found, the anchor falls back to midnight UTC today.
                var utc = DateTime.UtcNow.Date;
                return (long)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
            }
        }

        // The header row the chart draws, at the app's font scale — the
        // chart is lifted by exactly this.
        private double HeaderHeight()
        {
            object s = TryFindResource("AppFontScale");
            // A scale outside the range 0.4 to 6, or a resource that is not a double, counts as 1.
            // For example, at a scale of 1.25 the header is 38 pixels.
            double f = (s is double && (double)s > 0.4 && (double)s < 6) ? (double)s : 1;
            return Math.Round(30 * f);
        }

        private void Place()
        {
            // Below one pixel in either direction the layout is not yet real, and dividing a zero
            // size would request an empty chart.
            if (_pip == null || _host.ActualWidth < 1 || _host.ActualHeight < 1) return;
            double header = HeaderHeight();
            _state.WidthShare = Share;
            _state.HeightShare = Share;
            // lift the control up so the chart's top edge lands on the host's
            _lift.Y = -header;
            // whole pixels, so the chart's edges stay sharp
            double w = Math.Floor(_host.ActualWidth);
            double h = Math.Floor(_host.ActualHeight);
            // Both sizes are divided by Share, so the chart's Share-sized part fills the host
            // exactly. For example, a 355 by 200 host with a 30-pixel header gives a request of
            // 500 by 323.9.
            _pip.Reposition(new Size(w / Share, (h + header) / Share));
        }

        public void Dispose()
        {
            try
            {
                // the range and the zoom the user left are what the next
                // pane opens with
                var opts = EvvoTia.BrokeragePlusV2.BrokeragePlusV2Settings.Instance;
                // The range is written first and the resources are disposed afterwards, so a
                // failed save never keeps the chart and its source alive.
                opts.TimoChartRange = _fiveMin ? FiveMinute : _state.Range.ToString();
                // A null zoom is saved as 0, which the constructor reads back as no zoom.
                opts.TimoChartSlots = _keepSlots.GetValueOrDefault(0);
                opts.Save();
            }
            catch (Exception ex) { ex.ToString(); }
            try { _pip?.Dispose(); } catch (Exception ex) { ex.ToString(); }
            try { ((IDisposable)_source)?.Dispose(); } catch (Exception ex) { ex.ToString(); }
            _pip = null;
            _source = null;
        }
    }
}
