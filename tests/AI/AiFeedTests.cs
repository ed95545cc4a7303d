using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.XML;
using DataServer;
using LumenWorks.Framework.IO.Csv;
using Xunit;

namespace Tests.AI
{
    /// <summary>
    /// The AI feed as the AI strategy windows use it (AiDataManager, AiUtils), through the
    /// program's connection to the data-server stand-in, whose strategies trade the symbols of its
    /// MarketData.xml (AiFeed.xml).
    /// </summary>
    public class AiFeedTests : IDisposable
    {
        /// <summary>
        /// This is the longest time, in milliseconds, that Next waits for one item before the test
        /// fails.
        /// </summary>
        private const int WAIT_MS = 15000;

        private readonly ServerData _data;
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public AiFeedTests()
        {
            _data = new ServerData(ServerFolder.Copy);
            _server = new Server(_data, 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            // The status handler is attached before the credentials are set, so that the status
            // reported by the sign-in goes into the collection.
            BlockingCollection<AccountStatusArgs> statuses = new BlockingCollection<AccountStatusArgs>();
            _master.LoginManager.AccountStatusUpdate += (source, args) => statuses.Add(args);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            // The windows ask for AI data once the user is signed in.
            Assert.Equal(AccountStatus.GoodAccount, Next(statuses).accountStatus);
            // The connection is registered only after the account is good, so the AI managers find
            // a connection that is signed in.
            GuiEnvironment.Add("", _master);
        }

        public void Dispose()
        {
            // Registering null under the same empty key takes this test's connection out of
            // GuiEnvironment before the connection is reset and the server stops.
            GuiEnvironment.Add("", null);
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        private static T Next<T>(BlockingCollection<T> collection)
        {
            T item;
            // TryTake blocks until an item arrives or WAIT_MS passes. On a timeout the assert
            // fails the test with "nothing arrived".
            Assert.True(collection.TryTake(out item, WAIT_MS), "nothing arrived");
            return item;
        }

        [Fact]
        public void SegmentsStrategiesAndTradeUpdatesMakeTheStrategiesTrades()
        {
            _data.Grant("trader", "ai");
            IAiData main = AiDataManager.Instance().GetAiData("main");
            BlockingCollection<List<AiSegment>> segments = new BlockingCollection<List<AiSegment>>();
            BlockingCollection<string> strategyLists = new BlockingCollection<string>();
            BlockingCollection<string> updates = new BlockingCollection<string>();
            Action<List<AiSegment>> onSegments = list => segments.Add(list);
            Action<IAiData, string, string, string> onStrategies = (sender, xml, segment, windowId) => strategyLists.Add(xml);
            Action<IAiData, string, int, string, string> onUpdate = (sender, csv, epoch, segment, windowId) => updates.Add(csv);
            main.AiSegmentsReceived += onSegments;
            main.AiStrategiesReceived += onStrategies;
            main.AiUpdateReceived += onUpdate;
            try
            {
                main.RequestSegments();
                List<AiSegment> received = Next(segments);
                // The order matters: the first segment is "main", and the later strategy lookups
                // go through that list.
                Assert.Equal(new[] { "main", "aws1" }, received.Select(s => s.Code));
                // Another window's answer goes to that window alone: one that holds its segments
                // would drop its strategies for them.
                BlockingCollection<List<AiSegment>> other = new BlockingCollection<List<AiSegment>>();
                main.AiSegmentsReceived += list => other.Add(list);
                main.RequestSegments();
                Next(other);
                // The second answer reached only the handler added last. The first collection
                // stays empty, so the first handler did not get that list a second time.
                Assert.Empty(segments);

                main.RequestStrategies("main");
                List<AIStrategy> strategies = AiUtils.GetStrategiesFromResponse(Next(strategyLists), "main", received);
                Assert.Equal("New High Breakout", strategies[0].Strategy);
                Assert.False(strategies[1].IsLong);

                // As AIStrategyGrid: the record's ID2 names the strategy, a new ID makes a trade.
                main.SubscribeToUpdates("main");
                CsvReader csvReader = new CsvReader(new StringReader(Next(updates)), true);
                // The true passed above makes the first CSV line the header, so fields can be read
                // by name. Records that are short give empty strings instead of an exception.
                csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                while (csvReader.ReadNextRecord())
                {
                    // GetStrategyId gives an index into the strategy list, ordered as in the
                    // response. Value throws if the ID2 field yields no number.
                    AIStrategy strategy = strategies[AiUtils.GetStrategyId(csvReader["ID2"]).Value];
                    StrategyTrade trade = AiUtils.CreateStrategyTrade(csvReader, strategy);
                    strategy.RefreshStrategyTrade(trade, AiUtils.GetRowData(csvReader), csvReader);
                }
                // NVDA is at the top of its range (New High) and up 1.4% in 15 minutes (Running Up).
                StrategyTrade high = strategies[0].StrategyTrades.Single(t => t.Symbol == "NVDA");
                Assert.True(high.IsLong && high.IsNew);
                // It enters at its price of the moment, which swings 0.7% (half its 15-minute
                // change) around the file's 121.40, with its stop 2% away.
                Assert.InRange(high.EntryPrice, 120.55, 122.25);
                // For a long trade the stop is the entry less 2%, rounded to cents. For example,
                // an entry of 121.40 gives 118.972, which rounds to 118.97.
                Assert.Equal(Math.Round(high.EntryPrice * 0.98, 2), high.StopPrice, 2);
                Assert.Null(high.ExitTime);
                Assert.Contains(strategies[2].StrategyTrades, t => t.Symbol == "NVDA");

                // The history request of StrategyTradesForm: every trade of today, any profit.
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                BlockingCollection<byte[]> history = new BlockingCollection<byte[]>();
                // The range runs from today to tomorrow, and the profit floor is int.MinValue with
                // no ceiling, so every trade of the day qualifies. The callback collects the raw
                // answer body.
                _master.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "ai_feed_command", "subcommand", "ai_trade_history",
                    "from", today, "to", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"), "segment", "main", "min_profit", int.MinValue, "max_profit", null),
                    (body, clientId) => history.Add(body));
                XmlNode root = XmlHelper.Node(XmlHelper.Get(Next(history)), 0);
                Assert.Equal("ai_history", XmlHelper.Property(root, "type", ""));
                // The history count must equal the number of trades built from the updates, summed
                // over all strategies.
                Assert.Equal(strategies.Sum(s => s.StrategyTrades.Count), XmlHelper.Property(root, "count", 0));
            }
            finally
            {
                main.AiSegmentsReceived -= onSegments;
                main.AiStrategiesReceived -= onStrategies;
                main.AiUpdateReceived -= onUpdate;
                // The unsubscribe is in finally, so that no later test gets this test's update
                // stream.
                main.UnsubscribeToUpdates();
            }
        }

        [Fact]
        public void WithoutTheAiServiceNoSegmentsCome()
        {
            IAiData main = AiDataManager.Instance().GetAiData("main");
            BlockingCollection<List<AiSegment>> segments = new BlockingCollection<List<AiSegment>>();
            Action<List<AiSegment>> onSegments = list => segments.Add(list);
            main.AiSegmentsReceived += onSegments;
            try
            {
                main.RequestSegments();
                List<AiSegment> received;
                // Without Grant the server sends nothing. The shorter 3000 ms wait is enough to
                // show that no segment list came.
                Assert.False(segments.TryTake(out received, 3000), "segments came to a user without the AI service");
            }
            finally
            {
                main.AiSegmentsReceived -= onSegments;
            }
        }
    }
}
