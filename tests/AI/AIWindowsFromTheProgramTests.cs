/*
 * These tests open the AI windows from the main program's menu and check what they show. One
 * signed-in program serves every test in the class through the class fixture. AiGrantedProgram
 * builds it once, copies the shipped default window files into its data folder, grants the "ai"
 * right and signs in. Each test opens a window by its menu text through Open, pumps messages with
 * Check until the feeds fill it, reads it through Headers and Cell, and closes its windows in
 * finally so the shared program is left as it was. Tests that read the quote or long-term feed
 * first repoint the process's first connection at this program's server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AIStrategyWindow;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using Tests.Main;
using Xunit;

namespace Tests.AI
{
    /// <summary>The main program, signed in as a user granted "ai", for the AI window tests.</summary>
    public sealed class AiGrantedProgram : IDisposable
    {
        /// <summary>
        /// Everything is set up before SignedIn: the default files and the "ai" grant are in place
        /// when sign-in runs.
        /// </summary>
        public AiGrantedProgram()
        {
            Program = new MainProgram();
            // The program's first start fills the user's folder with the shipped default files
            // (DefaultFilesSeeder, from SharedDefaults under the product's data folder name, which
            // the test's own folder name does not match): done here as it does.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharedDefaults", "EldeLio");
            // Only files matching DEFAULT_*.WTI are copied. A missing shipped folder makes
            // GetFiles throw.
            foreach (string file in Directory.GetFiles(shipped, "DEFAULT_*.WTI"))
            {
                // File.Copy without overwrite throws IOException if the data folder already holds
                // a file of that name.
                File.Copy(file, Path.Combine(Program.DataDirectory, Path.GetFileName(file)));
            }
            Program.Data.Grant("trader", "ai");
            Program.SignedIn();
        }

        /// <summary>
        /// One instance serves every test of the class, so a window a test leaves open stays open
        /// for the next test.
        /// </summary>
        public MainProgram Program { get; }

        public void Dispose()
        {
            // xUnit calls this once, after the last test of the class.
            Program.Dispose();
        }
    }

    /// <summary>
    /// The AI windows (004) opened from the program's New menu, with the default window files and
    /// the phrases that ship with it: their columns, menu texts, times and sides.
    /// </summary>
    [Collection("Windows")]
    public class AIWindowsFromTheProgramTests : IClassFixture<AiGrantedProgram>
    {
        private readonly MainProgram _program;

        public AIWindowsFromTheProgramTests(AiGrantedProgram fixture)
        {
            // xUnit passes in the same fixture for each test, so every test drives the same
            // program.
            _program = fixture.Program;
        }

        private T Open<T>(string text) where T : Form
        {
            // Click returns the forms that the menu item opened.
            List<Form> opened = MainProgram.Click(_program.ItemWithText(text));
            // Single fails the test if the item opens no form of type T, or more than one.
            return opened.OfType<T>().Single();
        }

        private static void Check(Func<bool> condition, string what)
        {
            // PumpUntil's result is asserted, so a condition that never holds fails with the given
            // text.
            Assert.True(MainProgram.PumpUntil(condition), what);
        }

        private static List<string> Headers(DataGridView grid)
        {
            // Only visible columns are listed, ordered by DisplayIndex rather than Index. A column
            // with Index 5 and DisplayIndex 0 comes first, and a hidden column is left out.
            return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText).ToList();
        }

        /// <summary>The text of the symbol's row in the column with this header.</summary>
        private static string Cell(DataGridView grid, string symbolKey, string symbol, string header)
        {
            // symbolKey names the RowData field that is matched against symbol. First takes the
            // first matching row and throws if none matches.
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => ((RowData)r.DataBoundItem).GetAsString(symbolKey) == symbol);
            // Single throws if no header, or more than one, has this text.
            DataGridViewColumn column = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == header);
            // FormattedValue is the text as the grid formats it. Convert.ToString turns a null
            // value into an empty string.
            return Convert.ToString(row.Cells[column.Index].FormattedValue);
        }

        [Fact]
        public void TheStrategyWindowShowsItsColumnsAndKeepsItsRowsAfterAClick()
        {
            AIStrategyForm window = Open<AIStrategyForm>("Premium A&I Strategy Window");
            try
            {
                DataGridView grid = window.DataGrids.Single();
                Check(() => grid.RowCount == 5, "no strategies");
                // All visible headers are compared in display order, so any added, hidden or moved
                // column fails here.
                Assert.Equal(new[] { "Strategy", "L/S", "Trades Today", "Profit", "Full Risk Profit", "Today's Performance", "Last Symbol", "Last Signal Time", "Time Stop" }, Headers(grid));
                DataGridViewColumn side = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "L/S");
                // Distinct plus sorting means the side column holds both Long and Short, and
                // nothing else.
                Assert.Equal(new[] { "Long", "Short" }, grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[side.Index].FormattedValue)).Distinct().OrderBy(s => s));

                // A click on the third row makes it the current one; the rows that the feed's
                // next updates filter again all stay.
                System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(0, 2, false);
                // The point is 5 pixels inside column 0 of row index 2. Passing false to
                // GetCellDisplayRectangle gives the whole cell, not just its visible part.
                MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0);
                // OnMouseDown and OnMouseUp are protected, so they are called by reflection. The
                // grid handles the pair as a real click, without a mouse message.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { click });
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { click });
                Assert.Equal(2, grid.CurrentCell.RowIndex);
                // The condition never holds, so this only pumps messages for the given time and
                // lets the feed's updates arrive.
                MainProgram.PumpUntil(() => false, 3000);
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.True(r.Visible));
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void TheStrategyWindowDrawsTodaysPerformance()
        {
            AIStrategyForm window = Open<AIStrategyForm>("Premium A&I Strategy Window");
            try
            {
                DataGridView grid = window.DataGrids.Single();
                int column = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Today's Performance").Index;
                // Waits until the first row's cell holds a Thermograph, which is the object the
                // performance column draws.
                Check(() => grid.RowCount > 0 && grid.Rows[0].Cells[column].Value is Thermograph, "no performance");
                Thermograph performance = (Thermograph)grid.Rows[0].Cells[column].Value;
                System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(column, 0, false);
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(grid.Width, grid.Height))
                {
                    // Drawing the whole grid at offset 0,0 keeps the bitmap's pixels at grid
                    // coordinates, so the cell rectangle can be used directly.
                    grid.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, grid.Width, grid.Height));
                    // The newest minute is the strip's right end.
                    Assert.Equal(performance.ColorOf(performance.Values.Last()).ToArgb(), bitmap.GetPixel(cell.Right - 4, cell.Top + cell.Height / 2).ToArgb());
                }
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void ViewTradesForAStrategyListsItsTradesOnceAlsoAfterAnotherAiWindowOpens()
        {
            AIStrategyForm window = Open<AIStrategyForm>("Premium A&I Strategy Window");
            List<Form> opened = new List<Form> { window };
            try
            {
                DataGridView grid = window.DataGrids.Single();
                Func<int, AIStrategy> strategy = row => (AIStrategy)((RowData)grid.Rows[row].DataBoundItem).GetAsObject("object");
                // Waits for all five strategies, with at least two that have trades today.
                Check(() => grid.RowCount == 5 && Enumerable.Range(0, 5).Count(row => strategy(row).TradesToday > 0) > 1, "no trades");
                // Chooses the first row whose strategy has traded today.
                int chosen = Enumerable.Range(0, 5).First(row => strategy(row).TradesToday > 0);
                string name = strategy(chosen).Strategy;
                // The right click on the row, then its menu's item.
                System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(0, chosen, false);
                // A right button press, so the grid's context menu is set up for this row.
                MouseEventArgs click = new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0);
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { click });
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { click });
                // The item is found by its exact text, which includes the strategy's name. The
                // forms it opens join the list so that finally closes them.
                opened.AddRange(MainProgram.Click(grid.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "View Trades for: " + name)));
                DataGridView trades = opened.OfType<StrategyTradesForm>().Single().DataGrids.Single();
                // Each call reads the rows again, so later calls see the trades as they stand at
                // that moment.
                Func<List<StrategyTrade>> listed = () => trades.Rows.Cast<DataGridViewRow>().Select(r => (StrategyTrade)((RowData)r.DataBoundItem).GetAsObject("object")).ToList();
                Check(() => listed().Count > 0, "no trades listed");
                // More AI windows ask the feeds for their strategies again.
                for (int i = 0; i < 2; i++)
                {
                    // Each extra strategy window is pumped for three seconds so its requests and
                    // their answers reach the trades window.
                    opened.Add(Open<AIStrategyForm>("Premium A&I Strategy Window"));
                    MainProgram.PumpUntil(() => false, 3000);
                }
                // Each listed trade must belong to the chosen strategy.
                Assert.All(listed(), trade => Assert.Equal(name, trade.StrategyName));
                // A trade listed twice makes the counts differ: IDs 1, 2, 2, 3 give 4 rows but 3
                // distinct IDs.
                Assert.Equal(listed().Count, listed().Select(trade => trade.ID).Distinct().Count());
            }
            finally
            {
                // Closes the strategy windows and the trades window, whether or not the asserts
                // passed.
                opened.ForEach(form => form.Close());
            }
        }

        /// <summary>
        /// Points the process's first connection, which carries the quote and long-term feeds
        /// (and in this process may be an earlier test's), at this program's stand-in.
        /// </summary>
        private void UseThisStandInForTheFirstConnection()
        {
            // The first connection is process-wide, so an earlier test may have pointed it at
            // another server.
            ConnectionMaster first = ConnectionMaster.First;
            first.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _program.Server.Port);
            // Reset comes after the factory is set, so the connection starts over through the new
            // factory.
            first.ConnectionBase.Reset();
        }

        [Fact]
        public void TheStrategyTradesWindowShowsItsColumnsTextsTimesAndSides()
        {
            // Called before the window opens, so its feeds go through this program's server.
            UseThisStandInForTheFirstConnection();
            StrategyTradesForm window = Open<StrategyTradesForm>("Premium AI Strateg&y Trades Window");
            try
            {
                DataGridView grid = window.DataGrids.Single();
                Assert.StartsWith("AI Strategy Trades (", window.Text);
                List<string> headers = Headers(grid);
                // Only the first six headers are fixed. Any later columns are not checked.
                Assert.Equal(new[] { "Entry Time", "Strategy", "L/S", "Symbol", "Shares", "Entry Price" }, headers.Take(6));
                List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();
                // Declared as null first so that the lambda can call itself for each item's
                // drop-down items.
                Action<ToolStripItemCollection> collect = null;
                collect = list =>
                {
                    foreach (ToolStripMenuItem item in list.OfType<ToolStripMenuItem>())
                    {
                        items.Add(item);
                        collect(item.DropDownItems);
                    }
                };
                // Collects every menu item at every depth, not just the top level.
                collect(window.MyContextMenuStrip.Items);
                Assert.DoesNotContain(items, item => item.Text.Contains("***"));
                Assert.Contains(items, item => item.Text == "Columns...");
                // The paywall's message (the product's phrase) lies behind the trades.
                Control table = grid.Parent.Parent.Parent;
                // The message is the only label beside the table that is not a LinkLabel.
                Label message = table.Parent.Controls.OfType<Label>().Single(l => !(l is LinkLabel));
                Assert.Equal("This window is part of a premium service that your account does not include.", message.Text);
                // In WinForms a lower child index is nearer the front, so the table covers the
                // message.
                Assert.True(table.Parent.Controls.GetChildIndex(table) < table.Parent.Controls.GetChildIndex(message));
                // The table fills its parent's whole client area, so none of the message shows.
                Assert.Equal(table.Parent.ClientRectangle, table.Bounds);

                // NVDA is at a new high (a long strategy), TSLA runs down (a short one).
                Check(() => grid.Rows.Cast<DataGridViewRow>().Any(r => ((RowData)r.DataBoundItem).GetSymbol("") == "TSLA"), "no AI trades");
                Assert.Equal("Long", Cell(grid, "Symbol", "NVDA", "L/S"));
                Assert.Equal("Short", Cell(grid, "Symbol", "TSLA", "L/S"));
                DateTime entry;
                // The Entry Time cell must parse as a date under the current culture.
                Assert.True(DateTime.TryParse(Cell(grid, "Symbol", "NVDA", "Entry Time"), out entry));

                // The Last Price comes from the quote feed: the market's price of the moment, at
                // which the AI feed follows the trades too, so their Profit agrees with the Full
                // Risk Profit (within the cents that a second or two between the feeds make). The
                // two symbols' prices swing out of step: one of them is always off its file price.
                foreach (string symbol in new[] { "NVDA", "TSLA" })
                {
                    // Waits until the quote feed has current values for the symbol.
                    Check(() => GuiEnvironment.QuoteFeedManager.GetCurrentValues(symbol) != null, "no quote");
                    // A missing c_Price reads as 0, which puts it far outside the range below.
                    double quote = GuiEnvironment.QuoteFeedManager.GetCurrentValues(symbol).GetAsDouble("c_Price", 0);
                    // The quote must lie within 5 cents of the data's price at the current UTC
                    // time. Value throws if there is no price at that time.
                    Assert.InRange(quote - new DataServer.MarketData(_program.Data).PriceAt(symbol, DateTime.UtcNow).Value, -0.05, 0.05);
                }
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void TheLongTermWindowShowsDatesAndSides()
        {
            // The long-term feed goes through the process's first connection (see
            // AIStrategyWindowTests).
            UseThisStandInForTheFirstConnection();
            LongTermStrategyTradesForm window = Open<LongTermStrategyTradesForm>("Premium AI &Long Term Strategy Trades Window");
            try
            {
                // The window holds exactly one link label.
                Assert.Equal("Learn more", ControlTree.All(window).OfType<LinkLabel>().Single().Text);
                DataGridView grid = ControlTree.All(window).OfType<DataGridView>().Single();
                // Waits for MSFT's row, then reads AAPL's, expecting both rows from the same feed
                // answer.
                Check(() => grid.Rows.Cast<DataGridViewRow>().Any(r => ((RowData)r.DataBoundItem).GetSymbol("") == "MSFT"), "no long-term trades");
                Assert.Equal(new[] { "Signal Time", "L/S", "Symbol", "Type", "Signal Price", "Entry Date", "Entry Price" }, Headers(grid).Take(7));
                // CustomText must not be among the visible columns.
                Assert.DoesNotContain("CustomText", Headers(grid));
                Assert.Equal("Long", Cell(grid, "Symbol", "AAPL", "L/S"));
                Assert.Equal("Short", Cell(grid, "Symbol", "MSFT", "L/S"));
                RowData aapl = grid.Rows.Cast<DataGridViewRow>().Select(r => (RowData)r.DataBoundItem).First(r => r.GetSymbol("") == "AAPL");
                // Date and EntryDate hold time_t numbers as text, parsed with the invariant
                // culture and turned into dates by FromTimeT.
                DateTime signal = ServerFormats.FromTimeT(long.Parse(aapl.GetAsString("Date"), CultureInfo.InvariantCulture)).Value;
                DateTime entered = ServerFormats.FromTimeT(long.Parse(aapl.GetAsString("EntryDate"), CultureInfo.InvariantCulture)).Value;
                // Signal Time is shown in the alert short date-time format, under the current
                // culture.
                Assert.Equal(signal.ToString(GuiEnvironment.AlertDateTimeShortFormat, CultureInfo.CurrentCulture), Cell(grid, "Symbol", "AAPL", "Signal Time"));
                // Entry Date is shown as a short date only.
                Assert.Equal(entered.ToShortDateString(), Cell(grid, "Symbol", "AAPL", "Entry Date"));
            }
            finally
            {
                window.Close();
            }
        }

        [Fact]
        public void TheLongTermWindowsChartCardsShowTheirChartsSideBySide()
        {
            UseThisStandInForTheFirstConnection();
            LongTermStrategyTradesForm window = Open<LongTermStrategyTradesForm>("Premium AI &Long Term Strategy Trades Window");
            try
            {
                // Searches the window again on each call, so cards added later are counted.
                Func<List<LongTermStrategyTradeTileControl>> cards = () => ControlTree.All(window).OfType<LongTermStrategyTradeTileControl>().ToList();
                // At least two cards are needed for the overlap check to compare anything.
                Check(() => cards().Count >= 2, "fewer than two chart cards");
                // Sorted by Left, so each card is compared with its left neighbour.
                List<LongTermStrategyTradeTileControl> shown = cards().OrderBy(c => c.Left).ToList();
                for (int i = 0; i < shown.Count; i++)
                {
                    // Each card's chart panel holds exactly one Charts control, and it must be
                    // visible.
                    Assert.True(shown[i].ChartPanel.Controls.OfType<Charts>().Single().Visible, shown[i].Symbol + "'s chart is hidden");
                    // The first card has no card before it, hence the i > 0 guard.
                    Assert.False(i > 0 && shown[i - 1].Bounds.IntersectsWith(shown[i].Bounds), shown[i].Symbol + "'s card overlaps the one before it");
                }
                // The cards' charts are the window's own: a saved layout holds no chart windows of them.
                Assert.Empty(LayoutManager.Instance().SaveAll().SelectNodes("//WINDOW[@FORM_TYPE='" + Charts.FORM_TYPE + "']"));
            }
            finally
            {
                // Closes the window even when an assert failed, so the shared program does not
                // keep it.
                window.Close();
            }
        }
    }
}
