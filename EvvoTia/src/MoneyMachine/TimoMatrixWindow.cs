/*
 * A WPF window that shows what a trading session is doing, split into three side-by-side lanes
 * (In, Out, NotIn), each listing one card per row the session reports. Only one window exists at a
 * time: ShowFor either activates the open one or builds, prepares and shows a new one. After
 * loading, a two-second dispatcher timer rebuilds every lane from the session's TimoMatrixRows.
 * The session is held as a function and invoked on each refresh, so a run started after the window
 * opens is picked up on the next tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyleNia.TIProGUI.ModernTheme;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The question TIGmo answers all day: `what am I looking at` - which names
    /// are in play, which I let go of, and which are on the bench waiting to
    /// come back. Nothing here trades; this only ever reports what the run is
    /// doing.
    /// </summary>
    internal sealed class TimoMatrixWindow : Window
    {
        /// <summary>
        /// The single open window; ShowFor sets it and the window's Closed handler clears it, so a
        /// second ShowFor call brings the existing window forward instead of opening another.
        /// </summary>
        private static TimoMatrixWindow _open;

        /// <summary>Lazily so the first open reflects what the run is already doing.</summary>
        private readonly Func<MoneyMachineSessionClass> _session;

        public static void ShowFor(Window owner, Func<MoneyMachineSessionClass> session)
        {
            if (_open != null)
            {
                _open.Activate();
                return;
            }
            _open = new TimoMatrixWindow(session);
            ModernWindowHost.Prepare(_open, null);
            _open.Owner = owner;
            _open.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Clearing the field on close is what lets the next ShowFor build a fresh window;
            // without it, later calls would try to activate a window that has already closed.
            _open.Closed += (s, e) => _open = null;
            _open.Show();
        }

        /// <summary>
        /// Both maps are filled by Column while the constructor builds the lanes, and Refresh walks
        /// _lanes, so only lanes built there are ever drawn; _counts holds the header count text
        /// for the same keys.
        /// </summary>
        private readonly Dictionary<TimoMatrix.Lane, StackPanel> _lanes = new Dictionary<TimoMatrix.Lane, StackPanel>();
        private readonly Dictionary<TimoMatrix.Lane, TextBlock> _counts = new Dictionary<TimoMatrix.Lane, TextBlock>();
        /// <summary>
        /// A DispatcherTimer ticks on the window's UI thread, so Refresh can change elements
        /// directly; it is started on Loaded and stopped on Closed.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(2)
        };

        private TimoMatrixWindow(Func<MoneyMachineSessionClass> session)
        {
            _session = session;
            Title = "TIGmo - Auto Trading Matrix";
            TimoMark.Frameless(this);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SetResourceReference(BorderBrushProperty, "LineBrush");
            BorderThickness = new Thickness(1);
            Icon = TimoMark.Icon();
            Width = 1060;
            Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetResourceReference(BackgroundProperty, "ChromeBrush");

            var page = new DockPanel { Margin = new Thickness(18, 14, 18, 16) };

            var header = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
            var title = new TextBlock { Text = "Auto Trading Matrix", FontSize = 20, FontWeight = FontWeights.Bold };
            title.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            header.Children.Add(title);
            // The spread limit is read once here, so a change to TimoTuning shows in this subtitle
            // only after the window is reopened.
            var sub = new TextBlock
            {
                Text = "Everything I'm looking at: what I'm in, what I let go and am watching to get back into, " +
                       "and what I'm not in - and why. Trading is free, so I pivot - but never across a spread wider than " +
                       TimoTuning.Current.MaxSpreadPercent.ToString("0.0") + "%.",
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 3, 0, 0)
            };
            sub.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            header.Children.Add(sub);
            DockPanel.SetDock(header, Dock.Top);
            page.Children.Add(header);

            var cols = new Grid();
            // This array fixes the column order, left to right, and the lane keys used throughout.
            var lanes = new[] { TimoMatrix.Lane.In, TimoMatrix.Lane.Out, TimoMatrix.Lane.NotIn };
            for (var i = 0; i < lanes.Length; i++)
            {
                cols.ColumnDefinitions.Add(new ColumnDefinition());
                var col = Column(lanes[i]);
                // Only inner edges get margin, so neighbours sit 12 apart: column 0 gets
                // (0,0,6,0), column 1 (6,0,6,0), column 2 (6,0,0,0).
                col.Margin = new Thickness(i == 0 ? 0 : 6, 0, i == 2 ? 0 : 6, 0);
                Grid.SetColumn(col, i);
                cols.Children.Add(col);
            }
            // Each lane scrolls on its own.
            page.Children.Add(cols);

            var panel = new DockPanel();
            var bar = TimoMark.TitleBar(this, Title);
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            // Added last, the page fills the space the DockPanel leaves below the title bar docked
            // on top.
            panel.Children.Add(page);
            Content = panel;

            // Escape closes the window, which runs the Closed handlers that stop the timer and
            // clear the open instance.
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape) Close(); };
            _timer.Tick += (s, e) => Refresh();
            // The first Refresh runs on Loaded so the lanes are filled at once rather than two
            // seconds later at the first tick.
            Loaded += (s, e) => { Refresh(); _timer.Start(); };
            Closed += (s, e) => _timer.Stop();
        }

        /// <summary>
        /// Builds one lane's rounded panel: a header with the lane's title and a right-docked
        /// count, and below it a scrollable stack that Refresh fills with cards.
        /// </summary>
        private FrameworkElement Column(TimoMatrix.Lane lane)
        {
            var wrap = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10, 8, 10, 8)
            };
            wrap.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");

            // A DockPanel rather than a StackPanel: the header docks to the top and the
            // ScrollViewer, added last, takes the remaining height, and that bounded height is
            // what makes it scroll.
            var stack = new DockPanel();

            var head = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            var count = new TextBlock { FontSize = 12, FontWeight = FontWeights.Bold };
            count.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            DockPanel.SetDock(count, Dock.Right);
            head.Children.Add(count);
            // The prefixes 1, 2 and 3 follow In, Out and NotIn; any other lane value would also
            // get 3.
            var label = new TextBlock
            {
                Text = (lane == TimoMatrix.Lane.In ? "1  " : lane == TimoMatrix.Lane.Out ? "2  " : "3  ") + TimoMatrix.Title(lane),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            label.SetResourceReference(TextBlock.ForegroundProperty,
                lane == TimoMatrix.Lane.In ? "AccentBrush" : "TextMutedBrush");
            head.Children.Add(label);
            DockPanel.SetDock(head, Dock.Top);
            stack.Children.Add(head);

            var cards = new StackPanel();
            stack.Children.Add(new ScrollViewer
            {
                Content = cards,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            });

            wrap.Child = stack;
            // Keeping the card stack and count text lets Refresh update the lane without walking
            // the visual tree.
            _lanes[lane] = cards;
            _counts[lane] = count;
            return wrap;
        }

        private void Refresh()
        {
            var rows = new List<TimoMatrix.Row>();
            // A null session, a null result or a throwing call all leave the list empty, so every
            // lane then shows its empty message instead of the previous cards.
            try { rows = _session?.Invoke()?.TimoMatrixRows() ?? rows; }
            catch (Exception e) { e.ToString(); }

            foreach (var lane in _lanes)
            {
                // Rows are grouped per lane by a filter over the whole list; a row whose lane is
                // not one of the three built lanes appears nowhere.
                var inLane = rows.Where(r => r.Lane == lane.Key).ToList();
                _counts[lane.Key].Text = inLane.Count.ToString();
                // Cards are discarded and rebuilt on every tick rather than updated in place.
                lane.Value.Children.Clear();
                if (inLane.Count == 0)
                {
                    var empty = new TextBlock
                    {
                        Text = lane.Key == TimoMatrix.Lane.In ? "Nothing on the field yet."
                             : lane.Key == TimoMatrix.Lane.Out ? "Nobody on the sideline - I haven't let anything go."
                             : "Every name on the list is in - or the list is empty.",
                        FontSize = 12,
                        TextWrapping = TextWrapping.Wrap
                    };
                    empty.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                    lane.Value.Children.Add(empty);
                }
                foreach (var row in inLane) lane.Value.Children.Add(Card(row));
            }
        }

        private static FrameworkElement Card(TimoMatrix.Row row)
        {
            var card = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(9, 6, 9, 7),
                Margin = new Thickness(0, 0, 0, 6),
                BorderThickness = new Thickness(3, 0, 0, 0)
            };
            card.SetResourceReference(Border.BackgroundProperty, "BgBrush");
            // The left stripe colours by score: 1.5 gives the gain brush, -1 the loss brush, and
            // 0.4 or -0.9 the neutral line brush.
            card.SetResourceReference(Border.BorderBrushProperty,
                row.Score >= 1 ? "GainBrush" : row.Score <= -1 ? "LossBrush" : "LineBrush");

            var body = new StackPanel();

            var sym = new TextBlock { Text = row.Symbol, FontSize = 13.5, FontWeight = FontWeights.Bold };
            sym.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            // Without a strategy the symbol stands alone; with one, the symbol and an upper-cased
            // strategy tag share a horizontal line, the tag aligned to the bottom.
            if (string.IsNullOrEmpty(row.Strategy))
            {
                body.Children.Add(sym);
            }
            else
            {
                var line = new StackPanel { Orientation = Orientation.Horizontal };
                line.Children.Add(sym);
                // The strategy the name came from.
                var strat = new TextBlock
                {
                    Text = row.Strategy.ToUpperInvariant(),
                    FontSize = 10,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(8, 0, 0, 1),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    ToolTip = "From TIGmo's " + row.Strategy + " strategy"
                };
                strat.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                line.Children.Add(strat);
                body.Children.Add(line);
            }

            var status = new TextBlock
            {
                Text = row.Status,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            };
            status.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            body.Children.Add(status);

            // The next step line is always added, even when Next is empty, in which case only the
            // arrow shows.
            var next = new TextBlock
            {
                Text = "→ " + row.Next,
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 3, 0, 0)
            };
            next.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            body.Children.Add(next);

            card.Child = body;
            return card;
        }
    }
}
