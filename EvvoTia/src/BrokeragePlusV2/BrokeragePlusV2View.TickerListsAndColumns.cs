using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CefSharp;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.SymbolListsCacheManager;

namespace EvvoTia.BrokeragePlusV2
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A list counts as claimed only while some account currently maps to it; ids remembered in
        /// settings but not loaded into the map don't count.
        /// </summary>
        private bool ClaimedTickerList(int listId) { return _accountSymbolListIds.ContainsValue(listId); }
        private static int SavedTickerListId(string key)
        {
            // Settings hold one "key=id" pair per line. An absent setting, a missing key or an
            // unparsable id all give 0.
            foreach (var line in (BrokeragePlusV2Settings.Instance.PositionsTickerListIds ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The last '=' splits the pair, so a key may itself contain '='. A line starting
                // with '=' (eq == 0) never matches.
                int eq = line.LastIndexOf('=');
                if (eq > 0 && line.Substring(0, eq) == key) { return int.TryParse(line.Substring(eq + 1), out int id) ? id : 0; }
            }
            return 0;
        }
        private static void RememberTickerListId(string key, int listId)
        {
            // Drops any earlier line for this key, and any line with no key before its '=', then
            // appends the new pair. Each key keeps at most one entry, and the latest write wins.
            var lines = (BrokeragePlusV2Settings.Instance.PositionsTickerListIds ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.LastIndexOf('=') > 0 && l.Substring(0, l.LastIndexOf('=')) != key).ToList();
            lines.Add(key + "=" + listId);
            BrokeragePlusV2Settings.Instance.PositionsTickerListIds = string.Join("\n", lines);
            BrokeragePlusV2Settings.Instance.Save();
        }

        /// <summary>
        /// Runs its work once per distinct set of account keys. A repeat call with the same
        /// accounts returns early, so a stray that appears later is only seen after the account set
        /// changes.
        /// </summary>
        private void MarkStrayTickerLists()
        {
            // The cache has to be loaded, or every list would look absent and the counts would be
            // meaningless.
            if (_symbolListsCache == null || !_symbolListsCache.Ready) { return; }
            // The keys are sorted so the same accounts in a different order produce the same
            // signature, e.g. keys 3,1 and 1,3 both give "1,3".
            string ours0 = string.Join(",", _accountSymbolListIds.Keys.OrderBy(k => k));
            if (ours0 == _straysReportedFor) { return; }
            _straysReportedFor = ours0;
            // Maps every name this window could have given a list, with or without UnusedSuffix,
            // to the account's current name. That current name plus the suffix is what a stray is
            // renamed to.
            var ours = new Dictionary<string, string>();                 // either name form -> its current name
            var oursAsCurrent = new HashSet<string>();
            foreach (AccountRowViewModel acc0 in Accounts)
            {
                string curName = TickerListName(acc0);
                string legacyName = LegacyTickerListName(acc0);
                // A blank name, or the bare "BP2 - " prefix, identifies no account, so matching on
                // it could catch lists that aren't this window's.
                if (string.IsNullOrWhiteSpace(curName) || curName == "BP2 - ") { continue; }
                ours[curName] = curName;
                ours[curName + UnusedSuffix] = curName;                  // already marked on an earlier run
                if (!string.IsNullOrWhiteSpace(legacyName) && legacyName != "BP2 - " && legacyName != curName)
                {
                    ours[legacyName] = curName;
                    ours[legacyName + UnusedSuffix] = curName;
                    oursAsCurrent.Add(legacyName);                       // an old run minted this name
                }
            }
            // When there are too many leftovers to account for, they are reported, not touched.
            HashSet<int> keep = new HashSet<int>(_accountSymbolListIds.Values);
            // A stray needs a real id, must not be mapped to any account, and must carry one of
            // this window's names. Lists with any other name are never considered.
            var strays = _symbolListsCache.GetSymbolLists().Where(l => l.Id > 0 && !keep.Contains(l.Id) && ours.ContainsKey(l.Name)).ToList();
            var current = strays.Where(l => !l.Name.EndsWith(UnusedSuffix, StringComparison.Ordinal)).ToList();
            // The cap counts only unmarked strays. Already-marked ones don't push it over, but
            // they are reported alongside.
            if (current.Count > MaxStraysReported)
            {
                _robot?.Note("[Ticker] " + current.Count + " leftover Symbol Lists match this window's own names and are not marked yet - too many to list, and none have been touched"
                    + (strays.Count > current.Count ? " (" + (strays.Count - current.Count) + " already marked)" : "") + ". Something is making them faster than they can be accounted for; worth saying so before any are removed.");
                return;
            }
            foreach (var l in strays)
            {
                bool marked = l.Name.EndsWith(UnusedSuffix, StringComparison.Ordinal);
                bool named = oursAsCurrent.Contains(l.Name);
                string curName = ours[l.Name] + UnusedSuffix;
                // Renamed to the current name plus the suffix before deletion, so if the delete
                // doesn't take, the list stays recognisable as marked on the next run.
                if (l.Name != curName) { _symbolListsCache.RenameList(l.Id, curName); }
                _symbolListsCache.DeleteList(l.Id);
                _robot?.Note("[Ticker] leftover Symbol List " + l.Id + " (" + (marked ? "marked on an earlier run" : named ? "was carrying the account number" : "current name")
                    + ", " + (l.Symbols?.Count ?? 0) + " symbols) - REMOVED.");
            }
        }

        private static HashSet<string> ActiveTickerStrategies()
        {
            // The mode settings take priority over the clock. Verbose beats Custom, Custom beats
            // the time-of-day sets, and pre- and post-market each use a single strategy.
            if (TickerVerbose) { return new HashSet<string> { "Verbose" }; }
            if (TickerCustom) { return new HashSet<string>(CustomTickerKeys()); }
            DateTime dt = ServerFormats.Now;
            if (GuiEnvironment.IsPreMarket(dt)) { return new HashSet<string> { "PreMarket" }; }
            if (GuiEnvironment.IsPostMarket(dt)) { return new HashSet<string> { "PostMarket" }; }
            return new HashSet<string> { "15Min", "Daily", "52Week" };
        }

        // Every open account pane re-stamps its ticker.
        private void RefreshAllPositionsTickers()
        {
            foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values) { RefreshExtraPositionsTicker(pane); }
        }

        // Stops every account's ticker feed.
        private void StopAllPositionsTickerFeeds()
        {
            foreach (StreamingAlerts feed in _positionsTickerFeeds.Values) { feed.Stop(); }
            _positionsTickerFeeds.Clear();
        }

        private static string BuildTickerConfig(List<int> listIds, TickerStrategyInfo strategy)
        {
            // For list ids 5 and 9 this gives "SL_0_5=on&SL_0_9=on". With no ids it is empty.
            string alertParams = string.Join("&", listIds.Select(id => "SL_0_" + id + "=on"));
            // AlertCodes, when set, replaces the bullish/bearish pair entirely. The built pair
            // ends in '&' so ExtraParams can follow directly.
            string codes = strategy.AlertCodes ?? ("Sh_" + strategy.BullishCode + "=on&Sh_" + strategy.BearishCode + "=on&");
            // form=1 = Alert Checkboxes; every exchange checked and XN on.
            return "form=1&" + codes + strategy.ExtraParams + alertParams + "&X_NYSE=on&X_ARCA=on&X_AMEX=on&XN=on&WN=BP2+Positions+Ticker&show0=D_Symbol&show1=&col_ver=1";
        }

        // When exactly one of a pair is checked, says which - "Open", or "Closed, Short". When both
        // (or neither) are checked there's nothing to say: both lists are there, that's the normal thing.
        private static string TypeFilterSuffix(bool showOpen, bool showClosed, bool showLong, bool showShort)
        {
            var parts = new List<string>();
            // For example, Closed only with Long only gives "Closed, Long". All four checked gives
            // "".
            if (showOpen != showClosed) { parts.Add(showOpen ? "Open" : "Closed"); }
            if (showLong != showShort) { parts.Add(showLong ? "Long" : "Short"); }
            return string.Join(", ", parts);
        }

        /// <summary>Sets the Open/Closed star ratio for whichever sections are showing.</summary>
        private (GridLength open, GridLength closed) SplitSectionHeights(bool showOpen, bool showClosed, bool openEmpty, bool closedEmpty)
        {
            // A hidden section gets zero height and the other takes all the space, whatever ratio
            // was saved.
            if (!showOpen) { return (new GridLength(0), new GridLength(1, GridUnitType.Star)); }
            if (!showClosed) { return (new GridLength(1, GridUnitType.Star), new GridLength(0)); }
            // A saved ratio outside 0..1 exclusive is ignored. A ratio of 0.6 gives Open 0.6* and
            // Closed 0.4*.
            if (_closedSplitRatio > 0 && _closedSplitRatio < 1)
            {
                return (new GridLength(_closedSplitRatio, GridUnitType.Star), new GridLength(1 - _closedSplitRatio, GridUnitType.Star));
            }
            // No dragged ratio yet: shrink the empty section down to its header strip rather than
            // wasting half the gauge on a grid that says "none".
            if (openEmpty && !closedEmpty) { return (new GridLength(EmptyStatusSectionHeight), new GridLength(1, GridUnitType.Star)); }
            if (closedEmpty && !openEmpty) { return (new GridLength(0.75, GridUnitType.Star), new GridLength(0.25, GridUnitType.Star)); }
            return (new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
        }

        private void RememberClosedSplitRatio(double openHeight, double closedHeight)
        {
            // For example, 300 px open and 200 px closed gives a ratio of 0.6. A zero total would
            // divide by zero, so it returns first.
            double total = openHeight + closedHeight;
            if (total <= 0) { return; }
            double ratio = openHeight / total;
            if (ratio <= 0.01 || ratio >= 0.99) { return; }  // shrunk to nothing - don't remember that as the user's split
            _closedSplitRatio = ratio;
            // Stored with the invariant culture so that a comma-decimal locale still writes "0.6".
            BrokeragePlusV2Settings.Instance.PositionsClosedSplitRatio = ratio.ToString(System.Globalization.CultureInfo.InvariantCulture);
            BrokeragePlusV2Settings.Instance.Save();
        }

        private static bool IsDescendantOf(DependencyObject element, DependencyObject ancestor)
        {
            while (element != null)
            {
                if (ReferenceEquals(element, ancestor)) { return true; }
                // Non-visual elements such as content elements have no visual parent and are
                // rejected by VisualTreeHelper, so the walk uses their logical parent instead.
                element = element is System.Windows.Media.Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return false;
        }

        /// <summary>Moves every checked strategy's checkbox to the top of its panel, in ticker
        /// order; unchecked ones fall back to A-Z beneath them.</summary>
        private static void SortCheckedToTop(StackPanel list)
        {
            // Checked boxes come first in ticker order. Unchecked boxes, and any non-checkbox
            // child, follow alphabetically and ignore case.
            var sorted = list.Children.Cast<UIElement>()
                .OrderBy(child => (child as CheckBox)?.IsChecked == true ? 0 : 1)
                .ThenBy(child => (child as CheckBox)?.IsChecked == true ? TickerOrderIndex(child) : int.MaxValue)
                .ThenBy(child => (child as CheckBox)?.IsChecked == true ? "" : AlphaSortKey((child as CheckBox)?.Content as string), StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Children are re-added in sorted order. A UIElement can have only one parent, so the
            // panel must be cleared before adding them back.
            list.Children.Clear();
            foreach (UIElement child in sorted) { list.Children.Add(child); }
        }

        // A checkbox's label without its leading non-alphanumeric characters, used to alphabetize
        // them - so ⚠️ / 📈 don't affect the sort.
        private static string AlphaSortKey(string label)
        {
            // For example, "📈 Daily" gives "Daily". A null label gives "".
            return new string((label ?? "").SkipWhile(ch => !char.IsLetterOrDigit(ch)).ToArray());
        }

        private static bool TickerVerbose { get { return BrokeragePlusV2Settings.Instance.TickerMode == "Verbose"; } }
        private static bool TickerOff { get { return BrokeragePlusV2Settings.Instance.TickerMode == "Off"; } }

        private void TickerModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string tag = (tickerModeCombo.SelectedItem as ComboBoxItem)?.Tag as string;
            // Reselecting the current mode does nothing, so it doesn't restart every ticker.
            if (string.IsNullOrEmpty(tag) || tag == BrokeragePlusV2Settings.Instance.TickerMode) { return; }
            BrokeragePlusV2Settings.Instance.TickerMode = tag;
            BrokeragePlusV2Settings.Instance.Save();
            UpdateTickerCustomPanel();
            RestartAllTickers();
        }

        private void AfterHoursPricingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string tag = (afterHoursPricingCombo.SelectedItem as ComboBoxItem)?.Tag as string;
            if (_syncingSettingsControls || string.IsNullOrEmpty(tag) || tag == BrokeragePlusV2Settings.Instance.AfterHoursPricing) { return; }
            BrokeragePlusV2Settings.Instance.AfterHoursPricing = tag;
            BrokeragePlusV2Settings.Instance.Save();
            // Both the P&L and unrealized valuation read this setting themselves, so change it,
            // recompute, and show it.
            BrokeragePlusV2Engine.InvalidateTodayProfitCache();
            _robot?.RecomputeUnrealizedFromQuotes();
            RefreshTick();
            UpdateEquityCurves();
            UpdatePnlDetailChart();
        }

        private void FlashPrices_Click(object sender, RoutedEventArgs e)
        {
            FlashCell.Enabled = flashPricesSwitch.IsChecked == true;
            BrokeragePlusV2Settings.Instance.FlashPriceChanges = FlashCell.Enabled;
            BrokeragePlusV2Settings.Instance.Save();
        }

        // A steady 250ms repaint pass (via RaisePrices) for the price cells - only while nothing on
        // screen is sorted by a price column: re-ordering under a resting mouse (rows shift, the
        // cursor doesn't move) is what makes a sortable column unclickable.
        private void StartPriceRefresh()
        {
            // Only one timer ever runs. Later calls are no-ops.
            if (_priceTimer != null) { return; }
            _priceTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(250) };
            _priceTimer.Tick += (s, _) =>
            {
                foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
                {
                    string sortProp = null;
                    if (pane.SortColumn != null) { pane.SortPropertyByColumn.TryGetValue(pane.SortColumn, out sortProp); }
                    // A pane sorted by a price column skips its repaint, so its rows don't reorder
                    // under the cursor.
                    if (sortProp == "Last" || sortProp == "Bid" || sortProp == "Ask") { continue; }  // keep the resting order
                    foreach (PositionRowViewModel p in pane.Positions) { p.RaisePrices(); }
                }
            };
            _priceTimer.Start();
        }

        /// <summary>Row density combo - restyles every grid row and column header.</summary>
        private void DensityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncingSettingsControls) { return; }
            string tag = (densityCombo.SelectedItem as ComboBoxItem)?.Tag as string;
            if (string.IsNullOrEmpty(tag)) { return; }
            ApplyDensity(tag);
            BrokeragePlusV2Settings.Instance.Density = tag;
            BrokeragePlusV2Settings.Instance.Save();
        }

        /// <summary>
        /// The row height never drops below what the symbol cell layout needs, whatever the
        /// density.
        /// </summary>
        private double PositionsRowHeight() { return Math.Max(_currentRowHeight, PositionsSymbolCell.RowFloor(SymbolLayout)); }
        private void ApplyDensity(string tag)
        {
            double rowHeight, fontSize, cellPaddingV;
            switch (tag)
            {
                case "compressed":  rowHeight = 22; fontSize = NumberNeeds; cellPaddingV = 2; break;
                case "expanded":    rowHeight = 42; fontSize = 14; cellPaddingV = 8; break;
                default:            rowHeight = 28; fontSize = CaptionRow; cellPaddingV = 3; break; // comfortable = today's defaults
            }
            _currentRowHeight = rowHeight;
            // The logo scales with the row height against the 28 px default. At "expanded" (42)
            // that is TitleRow × 1.5, rounded.
            Resources["SymbolLogoSize"] = Math.Round(TitleRow * rowHeight / 28);
            var headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(BackgroundProperty, new DynamicResourceExtension("SurfaceBrush")));
            headerStyle.Setters.Add(new Setter(ForegroundProperty, new DynamicResourceExtension("TextMutedBrush")));
            // The header font is the cell font minus 3, but never under 9.
            headerStyle.Setters.Add(new Setter(FontSizeProperty, Math.Max(9.0, fontSize - 3)));
            headerStyle.Setters.Add(new Setter(FontWeightProperty, FontWeights.Bold));
            // For "compressed" (cell padding 2) this gives a top padding of 0 and a bottom padding
            // of 1. The Max stops either going negative.
            headerStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(10, Math.Max(0, cellPaddingV - 3), 10, Math.Max(0, cellPaddingV - 1))));
            headerStyle.Setters.Add(new Setter(BorderBrushProperty, new DynamicResourceExtension("LineBrush")));
            headerStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            headerStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
            headerStyle.Setters.Add(new Setter(CursorProperty, System.Windows.Input.Cursors.Hand));
            headerStyle.Setters.Add(new EventSetter(PreviewMouseDoubleClickEvent, new MouseButtonEventHandler(GridColumnHeader_DoubleClick)));
            headerStyle.Setters.Add(new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Bottom));  // all the header labels line up on one baseline
            // A long label like "Last (Market Hours)" wraps onto two lines when its column is a
            // little too narrow, making that one header sit lower than any single-line neighbour -
            // spanning the column's full width lets it wrap into a nicer shape (TextWrapping=Wrap
            // only takes effect once the name is too wide for the column) and keep the same baseline
            // alignment as the rest.
            headerStyle.Setters.Add(new Setter(ContentTemplateProperty, WrappingHeaderTemplate(TextAlignment.Left)));
            // Number columns' headers right-align too (their cells already do) - over a left-aligned
            // header, slack space pushes a long heading's tail past the column's right edge.
            var headerRightStyle = new Style(typeof(DataGridColumnHeader), headerStyle);
            headerRightStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            headerRightStyle.Setters.Add(new Setter(ContentTemplateProperty, WrappingHeaderTemplate(TextAlignment.Right)));
            headerRightStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(4, Math.Max(0, cellPaddingV - 3), 4, Math.Max(0, cellPaddingV - 1))));
            _currentHeaderRightStyle = headerRightStyle;
            var cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            cellStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0)));
            cellStyle.Setters.Add(new Setter(ForegroundProperty, new DynamicResourceExtension("TextBrush")));
            cellStyle.Setters.Add(new Setter(FontSizeProperty, fontSize));
            cellStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(10, cellPaddingV, 10, cellPaddingV)));
            cellStyle.Setters.Add(new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center));
            var cellSelectedTrigger = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            cellSelectedTrigger.Setters.Add(new Setter(BackgroundProperty, new DynamicResourceExtension("AccentBrushSelect")));
            cellStyle.Triggers.Add(cellSelectedTrigger);
            Resources["ColHeader"] = headerStyle;
            Resources["Cell"] = cellStyle;
            ResetColumnFits();
            // A double-header's width scales with the density's font size - 70 wide when the font
            // size is NumberNeeds.
            double tallHeaderNeeds = Math.Round(70.0 * fontSize / NumberNeeds);
            foreach (DataGridColumn col in _strategiesRightColumns) { col.HeaderStyle = headerRightStyle; }
            UpdateStrategiesMinWidths();
            foreach (ExtraPositionsPane ep in _extraPositionsPanes.Values)
            {
                // Existing grids get their row height set directly, since a changed density
                // doesn't reach them otherwise.
                ep.Grid.RowHeight = PositionsRowHeight();
                if (ep.ClosedGrid != null) { ep.ClosedGrid.RowHeight = PositionsRowHeight(); }
                foreach (DataGridColumn col in ep.RightAlignedColumns) { col.HeaderStyle = headerRightStyle; }
                foreach (var (col, _, headerText) in ep.ToggleableColumns)
                {
                    if (headerText == "Today P&L" || headerText == "Unrealized") { col.MinWidth = tallHeaderNeeds; }
                }
            }
        }

        // Produces a header template whose TextBlock wraps at its (column-width-capped) width, with
        // LineHeight pinned to FontSize * 1.1 (BlockLineHeight) - so every header row, 1 line or 2,
        // keeps the same baseline-to-baseline spacing, and the bottom-aligned header keeps that
        // shared baseline lined up too. TextAlignment is a parameter so number columns can
        // right-align their headers.
        private static DataTemplate WrappingHeaderTemplate(TextAlignment alignment)
        {
            var textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetBinding(TextBlock.TextProperty, new Binding());
            textFactory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            textFactory.SetValue(TextBlock.TextAlignmentProperty, alignment);
            textFactory.SetValue(TextBlock.LineStackingStrategyProperty, LineStackingStrategy.BlockLineHeight);
            // The line height follows the header's own font size. At 12 px it is 13.2.
            textFactory.SetBinding(TextBlock.LineHeightProperty, new Binding(nameof(TextBlock.FontSize)) { RelativeSource = RelativeSource.Self, Converter = new ScaleConverter(1.1) });
            var template = new DataTemplate { VisualTree = textFactory };
            // The template is sealed so it can't change after the styles share it.
            template.Seal();
            return template;
        }

        private void ColumnSizing_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as FrameworkElement)?.Tag as string;
            if (string.IsNullOrEmpty(tag)) { return; }
            // Any tag other than "fill" means fixed pixel widths.
            _columnSizingFill = tag == "fill";
            ApplyColumnSizing();
            ResetColumnFits();
            BrokeragePlusV2Settings.Instance.ColumnSizingFill = _columnSizingFill;
            BrokeragePlusV2Settings.Instance.Save();
        }

        private void ApplyColumnSizing()
        {
            SetColumnWidth(colAcctName, 150); SetColumnWidth(colAcctValue, 115); SetColumnWidth(colAcctBuyingPower, 110); SetColumnWidth(colAcctAvailableFunds, PaneMinWidth); SetColumnWidth(colAcctUnrealized, 95); SetColumnWidth(colAcctRealized, 95); SetColumnWidth(colAcctStatus, 90);
            foreach (ExtraPositionsPane ep in _extraPositionsPanes.Values)
            {
                foreach (var (col, baseWidth) in ep.ColumnsForSizing) { SetColumnWidth(col, baseWidth); }
            }
        }

        private void SetColumnWidth(DataGridColumn column, double baseWidth)
        {
            // In fill mode the base widths become star weights. For example, 150 and 95 share the
            // space in a 150:95 ratio.
            column.Width = _columnSizingFill
                ? new DataGridLength(baseWidth, DataGridLengthUnitType.Star)
                : new DataGridLength(baseWidth, DataGridLengthUnitType.Pixel);
        }

        // Every column of the grid, hidden ones included, as a materialized array.
        private static DataGridColumn[] DeclaredColumns(DataGrid grid) { return grid.Columns.ToArray(); }

        // The seven columns of the accounts grid.
        private DataGridColumn[] AccountsColumnsForWidth()
        {
            return new DataGridColumn[] { colAcctName, colAcctValue, colAcctBuyingPower, colAcctAvailableFunds, colAcctUnrealized, colAcctRealized, colAcctStatus };
        }
        // Saves only when the columns' widths actually differ from what's already saved.
        private void SavePositionsColumnWidths(DataGrid grid)
        {
            // Widths are joined in declaration order, one entry per declared column, hidden ones
            // included.
            string widths = string.Join(",", DeclaredColumns(grid).Select(c => c.ActualWidth.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            if (widths == BrokeragePlusV2Settings.Instance.PositionsColumnWidths) { return; }
            BrokeragePlusV2Settings.Instance.PositionsColumnWidths = widths;
            BrokeragePlusV2Settings.Instance.Save();
        }
        private static string CurrentColumnOrder(DataGridColumn[] columns)
        {
            // For columns A, B, C showing at display positions 2, 0, 1 this gives "1,2,0":
            // declaration indices listed in display order.
            return string.Join(",", columns.OrderBy(c => c.DisplayIndex).Select(c => Array.IndexOf(columns, c)));
        }
        private static void ApplyColumnOrder(DataGridColumn[] columns, string saved)
        {
            if (string.IsNullOrEmpty(saved)) { return; }  // no saved value yet - keep the XAML's own order
            string[] parts = saved.Split(',');
            if (parts.Length > columns.Length) { return; }  // shouldn't happen - columns never get removed - defensive
            var indices = new List<int>();
            foreach (string part in parts)
            {
                // Each index must be below the saved count and appear only once. Any bad entry
                // abandons the whole restore, so no column is moved.
                if (!int.TryParse(part, out int index) || index < 0 || index >= parts.Length || indices.Contains(index)) { return; }  // malformed - keep the XAML's own order
                indices.Add(index);
            }
            for (int i = parts.Length; i < columns.Length; i++) { indices.Add(i); }  // any column added since this was saved keeps its XAML placement, at the end
            // Assigning display indices in sequence places each saved column at its saved
            // position.
            for (int i = 0; i < indices.Count; i++) { columns[indices[i]].DisplayIndex = i; }
        }
        private void SavePositionsColumnOrder(DataGrid grid)
        {
            BrokeragePlusV2Settings.Instance.PositionsColumnOrder = CurrentColumnOrder(DeclaredColumns(grid));
            BrokeragePlusV2Settings.Instance.Save();
        }
        private void SavePositionsClosedColumnOrder(DataGrid grid)
        {
            BrokeragePlusV2Settings.Instance.PositionsClosedColumnOrder = CurrentColumnOrder(DeclaredColumns(grid));
            BrokeragePlusV2Settings.Instance.Save();
        }
        // Saves only when the columns' widths actually differ from what's already saved -
        // PreviewMouseLeftButtonUp fires on every ordinary click too, not just a resize-drag's end.
        private void AccountsGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The comparison uses the joined string of ActualWidth values, so the order has to
            // match what was saved.
            string widths = string.Join(",", AccountsColumnsForWidth().Select(c => c.ActualWidth.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            if (widths == BrokeragePlusV2Settings.Instance.AccountsColumnWidths) { return; }
            BrokeragePlusV2Settings.Instance.AccountsColumnWidths = widths;
            BrokeragePlusV2Settings.Instance.Save();
        }
    }
}
