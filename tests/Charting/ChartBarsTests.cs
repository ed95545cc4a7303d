/*
 * Runs the chart and race data paths end to end against a local data server. The server starts on
 * a free port, over a private copy of the data folder holding one bars file for AAPL at five
 * minutes. The constructor signs in and waits for a good account status. Each bars test then asks
 * through a fresh ServerChartDataSource and blocks on the callback's answer, while the race test
 * starts the race form and polls for its sorted racers. Dispose drops the connection, stops the
 * server and deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.TIProGUI.RealTimeStockRace;
using DataServer;
using Xunit;

namespace Tests.Charting
{
    /// <summary>
    /// The charts' bars and the race's racers come from the data server: ServerChartDataSource and
    /// RealTimeStockRaceForm on a ConnectionMaster signed in as the program does, against the
    /// stand-in with a bars file in its data folder.
    /// </summary>
    public class ChartBarsTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        /// <summary>
        /// Each test instance gets a unique folder, so the bars file written here never reaches the
        /// shared copy or a test running alongside.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DataServerData-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public ChartBarsTests()
        {
            ServerFolder.CopyTo(_folder);
            Directory.CreateDirectory(Path.Combine(_folder, "Bars"));
            // written newest first on purpose: the answer comes oldest first
            File.WriteAllLines(Path.Combine(_folder, "Bars", "AAPL_5.csv"), new[]
            {
                "1700001200,11,12,10.5,11.5,300",
                "1700000900,10.5,11.2,10.4,11,200",
                "1700000600,10,10.8,9.9,10.5,100",
                "1700000300,10.1,10.2,9.8,10,50"
            });
            _server = new Server(new ServerData(_folder), 0);
            _server.Start();
            var statuses = new BlockingCollection<AccountStatus>();
            // Attached before the credentials are set, so the first status that the sign-in
            // produces is caught.
            _master.LoginManager.AccountStatusUpdate += (sender, args) => statuses.Add(args.accountStatus);
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            AccountStatus status;
            Assert.True(statuses.TryTake(out status, WAIT_MS));
            Assert.Equal(AccountStatus.GoodAccount, status);
        }

        public void Dispose()
        {
            _master.ConnectionBase.Reset();
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        private BarsResult Ask(BarsRequest request)
        {
            var answers = new BlockingCollection<BarsResult>();
            // The source is disposed once the first answer is taken. The callback adds into a
            // blocking collection, so the test thread can wait up to WAIT_MS for it.
            using (var source = new ServerChartDataSource(_master, null))
            {
                source.RequestBars(request, answers.Add);
                BarsResult result;
                Assert.True(answers.TryTake(out result, WAIT_MS), "no bars came");
                return result;
            }
        }

        [Fact]
        public void TheNewestBarsBeforeTheTimeComeOldestFirst()
        {
            // The rows before 1700001200 are the three older ones; the newest two, 1700000900 and
            // 1700000600, come back oldest first. The lower-case symbol still finds the AAPL file.
            BarsResult result = Ask(new BarsRequest { Symbol = "aapl", Minutes = 5, RowCount = 2, BeforeTimeT = 1700001200 });

            Assert.False(result.Failed);
            Assert.Equal(new long[] { 1700000600, 1700000900 }, result.Bars.Select(b => b.TimeT).ToArray());
            // The second bar is the 1700000900 row, so its third field, 11.2, is the high and its
            // last field, 200, is the volume.
            Assert.Equal(11.2, result.Bars[1].High);
            Assert.Equal(200, result.Bars[1].Volume);
        }

        [Fact]
        public void ASymbolWithNoBarsAnswersNone()
        {
            // No file exists for QQQ, and the server answers with an empty result that is not
            // marked failed.
            BarsResult result = Ask(new BarsRequest { Symbol = "QQQ", Minutes = 5 });

            Assert.False(result.Failed);
            Assert.Empty(result.Bars);
        }

        [Fact]
        public void ARunningRaceHandsTheMoneyMachineItsRacersInOrder()
        {
            using (var race = new RealTimeStockRaceForm(_master, "form=1&sort=MaxFCP&count=5", null, null, null, null, "FCP", null))
            {
                race.StartStopRaceClick();
                Assert.True(race.RaceRunning);
                var started = DateTime.Now;
                // Polls every 50 ms until racers appear or WAIT_MS passes; the assertion after the
                // loop reports a timeout.
                while (race.GetSortedRaceData().Count == 0 && (DateTime.Now - started).TotalMilliseconds < WAIT_MS)
                    System.Threading.Thread.Sleep(50);

                var racers = race.GetSortedRaceData();
                Assert.NotEmpty(racers);
                var progress = racers.Select(r => (double)r.Data[RealTimeStockRaceForm.ProgressKey]).ToList();
                // With a Max sort, the racers must already be in descending order of their
                // progress value.
                Assert.Equal(progress.OrderByDescending(p => p).ToList(), progress);
                // The same call stops the race it started.
                race.StartStopRaceClick();
                Assert.False(race.RaceRunning);
            }
        }
    }
}
