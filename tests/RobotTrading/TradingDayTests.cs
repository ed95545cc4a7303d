using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.Surfer;
using EvvoTia;
using Tests.RobotTrading;
using Xunit;

namespace Tests.RobotTradingOpenMarket
{
    /// <summary>
    /// The Robot's views of the trading day, after paper fills while the market is open (the
    /// group's clock): the journal calendar and the performance window (the data server's journal,
    /// computed from the trading log the Robot sends it), and the daily profit/loss chart windows.
    /// Orders go through the Robot's Order Entry ticket.
    /// </summary>
    [Collection("DalneVia")]
    public class TradingDayTests : IDisposable
    {
        private readonly RobotSession _session = new RobotSession();
        private OrderEntryControl _ticket;

        public TradingDayTests()
        {
            // The session's copy of the data folder starts with no trading log (the shared one
            // keeps what other groups' Robots logged).
            if (File.Exists(TradingLog))
                File.Delete(TradingLog);
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        private List<TradeExecution> Executions
        {
            get { return RobotSession.Field<BindingListWithRemoving<TradeExecution>>(_session.Robot, "_executions").ToList(); }
        }

        private string TradingLog
        {
            get { return Path.Combine(_session.DataFolder, "ExecutionMessages", "trader.log"); }
        }

        private int LoggedFills()
        {
            return File.Exists(TradingLog) ? File.ReadAllLines(TradingLog).Count(l => l.Contains("\taction=exec\t")) : 0;
        }

        /// <summary>A market order from the ticket; returns its fill once the data server has logged it.</summary>
        private TradeExecution Trade(string symbol, int shares, bool buy)
        {
            if (_ticket == null)
                _ticket = _session.OpenOrderEntry();
            int fills = Executions.Count;
            int logged = LoggedFills();
            RobotSession.Field<SymbolLookupCombo>(_ticket, "_symbolLookup").SetSymbol(symbol, true, false);
            RobotSession.Field<TextBox>(_ticket, "txtQuantity").Text = shares.ToString();
            _ticket.OrderAccount = _session.Robot.GetSimulatedAccount;
            RobotSession.Field<Button>(_ticket, buy ? "btnBuy" : "btnSell").PerformClick();
            _session.Answer<YesNoForm>("Yes");
            RobotSession.Field<Button>(_ticket, "btnSend").PerformClick();
            RobotSession.WaitFor(() => Executions.Count > fills && LoggedFills() > logged, "no fill for " + symbol);
            return Executions.First();
        }

        [Fact]
        public void TheCalendarAndPerformanceShowTheDaysOfTheFills()
        {
            _session.OpenRobot();
            _session.ConnectPaper();
            // The first day's round trip, then the second day's trades; the trading log's lines
            // are then dated the day before today and today (today and the day after on the 1st,
            // so that both days fall in the month shown), as if they had been traded then.
            TradeExecution firstBuy = Trade("F", 300, true);
            TradeExecution firstSell = Trade("F", 300, false);
            int firstDayLines = File.ReadAllLines(TradingLog).Length;
            // A short covered, and a long still open.
            TradeExecution short1 = Trade("XOM", 60, false);
            TradeExecution cover = Trade("XOM", 60, true);
            Trade("F", 100, true);
            DateTime today = DateTime.UtcNow.Date;
            DateTime dayOne = today.Day > 1 ? today.AddDays(-1) : today;
            DateTime dayTwo = dayOne.AddDays(1);
            File.WriteAllLines(TradingLog, File.ReadAllLines(TradingLog).Select((l, i) => l.StartsWith(today.ToString("yyyy-MM-dd"))
                ? (i < firstDayLines ? dayOne : dayTwo).ToString("yyyy-MM-dd") + l.Substring(10) : l));
            double firstDay = (firstSell.Price - firstBuy.Price) * 300;
            double secondDay = (short1.Price - cover.Price) * 60;

            Calendar calendar = _session.OpenWidget<Calendar>(BrokerManagerWidget.Calendar);
            RobotSession.WaitFor(() => calendar.Controls.OfType<JournalCalendar>().Any(), "no month from the journal");
            List<JournalDay> days = RobotSession.Field<List<JournalDay>>(calendar.Controls.OfType<JournalCalendar>().Single(), "_journalDays");
            Assert.Equal(new[] { dayOne.Day, dayTwo.Day }, days.Select(d => d.Day.Day));
            JournalDay first = days[0];
            JournalDay second = days[1];
            Assert.Equal(firstDay, first.Profit, 2);
            Assert.Equal(2, first.TradeCount);
            Assert.Equal(0, first.Holdings);
            Assert.Equal(secondDay, second.Profit, 2);
            Assert.Equal(3, second.TradeCount);
            Assert.Equal(1, second.Holdings);

            // A day's double click opens its activity: the positions and the executions.
            DayOfWeekLabel label = ControlTree.All(calendar).OfType<DayOfWeekLabel>().First(l => l.Day == dayTwo);
            RobotSession.Raise(label, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            JournalCalendarDay activity = Application.OpenForms.OfType<JournalCalendarDay>().Single();
            DataGridView executions = RobotSession.Field<DataGridView>(activity, "dataGridViewExecutions");
            DataGridView positions = RobotSession.Field<DataGridView>(activity, "dataGridViewPositions");
            RobotSession.WaitFor(() => executions.Rows.Count == 3 && positions.Rows.Count == 2, "no activity for the day");
            Assert.Equal(new[] { "XOM Sell 60", "XOM Buy 60", "F Buy 100" },
                executions.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["symbol"].Value + " " + r.Cells["side"].Value + " " + r.Cells["shares"].Value));
            Assert.Equal(cover.Price.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture), executions.Rows[1].Cells["price"].Value);

            PerformanceForm performance = _session.OpenWidget<PerformanceForm>(BrokerManagerWidget.Performance);
            Dictionary<int, List<CyleNia.MiscSupport.RowData>> fields = RobotSession.Field<Dictionary<int, List<CyleNia.MiscSupport.RowData>>>(performance, "_fields");
            RobotSession.WaitFor(() => fields.Count > 0, "no performance figures");
            Func<string, double> figure = name => fields.Values.SelectMany(f => f).Single(f => f.GetAsString("name", "") == name).GetAsDouble("value", double.NaN);
            Assert.Equal(firstDay + secondDay, figure("total_gain"), 2);
            Assert.Equal(today == dayTwo ? secondDay : firstDay, figure("today_profit"), 2);
            Assert.Equal(today == dayTwo ? 3 : 2, figure("today_trades"));
            Assert.Equal(2, figure("trades"));
        }

        private static int Scripts(ChromiumProfitLossControl chart)
        {
            return RobotSession.Field<int>(RobotSession.Field<object>(chart, "_webBrowser"), "_scriptCount");
        }

        /// <summary>
        /// The daily profit/loss windows (the summary line of every position, the detail line of
        /// the position the positions grid points them at) send their points to their browser
        /// (the stand-in counts the scripts: the page's own two, then the points).
        /// </summary>
        [Fact]
        public void TheDailyProfitLossChartWindowsGetTheirPoints()
        {
            _session.OpenRobot();
            _session.ConnectPaper();
            PositionsGrid grid = _session.OpenWidget<PositionsGrid>(BrokerManagerWidget.Positions);
            ChromiumProfitLossControl summary = _session.OpenWidget<ChromiumProfitLossControl>(BrokerManagerWidget.DailyProfitLossSummaryChart);
            ChromiumProfitLossControl detail = _session.OpenWidget<ChromiumProfitLossControl>(BrokerManagerWidget.DailyProfitLossDetailChart);
            RobotSession.WaitFor(() => Scripts(summary) == 2 && Scripts(detail) == 2, "the chart pages did not load");

            // With no position yet the summary line is flat; the first position of the day comes
            // from a fill, and its profit updates the line.
            RobotSession.WaitFor(() => summary.InitialProfitLossSummaryChartShown() && Scripts(summary) > 2, "no points on the summary chart");
            int scripts = Scripts(summary);
            Trade("F", 300, true);
            RobotSession.WaitFor(() => Scripts(summary) > scripts, "the fill did not reach the summary chart");

            // A position with its day's history (as a position held since the open has), to which
            // the grid's double click points the detail chart.
            LinkHeldPosition(grid, "XOM");
            Assert.Equal("XOM", detail.Symbol);
            RobotSession.WaitFor(() => detail.InitialProfitLossDetailChartShown() && Scripts(detail) > 2, "no line on the detail chart");
        }

        /// <summary>
        /// Adds a position through the grid's menu (one with its day's history, as a position held
        /// since the open has) and double clicks its row, which points a detail chart at it.
        /// </summary>
        private void LinkHeldPosition(PositionsGrid grid, string symbol)
        {
            DataGridView rows = RobotSession.Field<DataGridView>(grid, "dataGridView1");
            Func<DataGridViewRow> row = () => rows.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (r.DataBoundItem as CyleNia.MiscSupport.RowData)?.GetAsObject("object") is Position p && p.Symbol == symbol);
            if (row() == null)
            {
                _session.WhenShown<AddPositionCreateForm>(form =>
                {
                    TextBox[] boxes = ControlTree.All(form).OfType<TextBox>().ToArray();
                    boxes[0].Text = symbol;
                    boxes[1].Text = "50";
                    ControlTree.All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                RobotSession.Field<ToolStripMenuItem>(grid, "addPositiontoolStripMenuItem1").PerformClick();
                RobotSession.WaitFor(() => row() != null, "no " + symbol + " row");
            }
            typeof(PositionsGrid).GetMethod("dataGridView1_CellDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(grid, new object[] { rows, new DataGridViewCellEventArgs(0, row().Index) });
        }

        /// <summary>
        /// As the program has them: the positions grid a tab of the Robot window, the detail chart
        /// a tab behind it and a window. Double clicks on a position point the tab at it, then the
        /// window; each gets the position's line once (the tab when it is looked at), each minute once.
        /// </summary>
        [Fact]
        public void TheDetailTabAndWindowGetTheLineOfThePositionDoubleClickedInThePositionsTab()
        {
            _session.OpenRobot();
            _session.ConnectPaper();
            _session.Robot.StartWidget(BrokerManagerWidget.DailyProfitLossDetailChart, BrokerManagerWidgetStartType.Tab);
            _session.Robot.StartWidget(BrokerManagerWidget.Positions, BrokerManagerWidgetStartType.Tab);
            ChromiumProfitLossControl window = _session.OpenWidget<ChromiumProfitLossControl>(BrokerManagerWidget.DailyProfitLossDetailChart);
            List<Control> widgets = GuiEnvironment.GetAll(_session.Robot, typeof(TITabPageWithSingleControl)).Cast<TITabPageWithSingleControl>().Select(t => t.TheControl).ToList();
            ChromiumProfitLossControl tab = widgets.OfType<ChromiumProfitLossControl>().Single();
            PositionsGrid grid = widgets.OfType<PositionsGrid>().Single();
            LinkHeldPosition(grid, "XOM");
            LinkHeldPosition(grid, "XOM");
            Assert.Equal(new[] { "XOM", "XOM" }, new[] { tab.Symbol, window.Symbol });
            RobotSession.Pump(2500);
            ((EvvoTia.WindowDocumentDock)tab.Parent.Parent).Activate();
            foreach (ChromiumProfitLossControl chart in new[] { tab, window })
            {
                ProfitLossChartData data = RobotSession.Field<ProfitLossChartData>(chart, "_profitLossChartData");
                RobotSession.WaitFor(() => data.TodaysProfitInitialized, "the line was not shown");
                List<ProfitLossDetailDataPoint> line = RobotSession.Field<List<ProfitLossDetailDataPoint>>(chart, "_profitLossDetailDataPoints");
                Assert.True(line.Count > 2 && line.Select(p => p.Time).Distinct().Count() == line.Count);
            }
        }
    }
}
