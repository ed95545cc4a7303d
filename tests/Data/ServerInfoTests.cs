using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.ServerConnection;
using DataServer;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// What the program learns from the server and keeps: the market holidays that the market
    /// hours go by, the OddsMaker test length, and the symbol lists a user deletes. Sent through
    /// the framework's own classes over a ConnectionMaster signed in to the data-server stand-in,
    /// which works on a copy of its data folder.
    /// </summary>
    [Collection("Windows")]
    public class ServerInfoTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        /// <summary>
        /// A new GUID for each instance gives every test its own copy of the data folder to write
        /// into, such as its created and deleted lists.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DataServerData-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();

        public ServerInfoTests()
        {
            ServerFolder.CopyTo(_folder);
            // Port 0 lets the server choose a free port, and _server.Port is read afterwards to
            // point the client at it.
            _server = new Server(new ServerData(_folder), 0);
            _server.Start();
            BlockingCollection<AccountStatus> statuses = new BlockingCollection<AccountStatus>();
            // The handler is attached before the factory and credentials are set, so the answer to
            // the login that those settings lead to cannot arrive unheard.
            _master.LoginManager.AccountStatusUpdate += (sender, args) => statuses.Add(args.accountStatus);
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            AccountStatus status;
            Assert.True(statuses.TryTake(out status, WAIT_MS), "no login answer");
            Assert.Equal(AccountStatus.GoodAccount, status);
            GuiEnvironment.Add("", _master);
        }

        public void Dispose()
        {
            _master.ConnectionBase.Reset();
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Polls every 20 ms until done() holds or 15 s pass. done() is checked once more for the
        /// assert, so a condition that turns true right at the deadline still passes.
        /// </summary>
        private static void WaitFor(Func<bool> done, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < WAIT_MS)
                Thread.Sleep(20);
            Assert.True(done(), what);
        }

        [Fact]
        public void TheServersHolidaysCloseTheMarketOnThoseWeekdays()
        {
            // A date next year keeps the holiday in the future. Thanksgiving is the first Thursday
            // on or after November 1 plus 21 days. For example, if November 1 is a Saturday, the
            // loop stops on Thursday the 6th and the result is the 27th.
            int year = DateTime.Today.Year + 1;
            DateTime thanksgiving = new DateTime(year, 11, 1);
            while (thanksgiving.DayOfWeek != DayOfWeek.Thursday)
                thanksgiving = thanksgiving.AddDays(1);
            thanksgiving = thanksgiving.AddDays(21);

            HolidayManager.Instance().RequestHolidays();
            // At 10:00 the market would normally be open, so a closed market at that time can only
            // come from the holiday list that RequestHolidays fetched.
            WaitFor(() => GuiEnvironment.IsMarketClosed(thanksgiving.AddHours(10)), "Thanksgiving did not close the market");

            // The Wednesday before, at the same hour, stays open, so the holiday closes only its
            // own day.
            Assert.False(GuiEnvironment.IsMarketClosed(thanksgiving.AddDays(-1).AddHours(10)));
        }

        [Fact]
        public void AnOddsMakerTestCoversTheDaysTheServerKeeps()
        {
            GeneralInfo info = GuiEnvironment.GetGeneralInfo(_master.SendManager);
            // LastGoodResponseAge stays at TimeSpan.MaxValue until an answer has been received.
            WaitFor(() => info.LastGoodResponseAge != TimeSpan.MaxValue, "no general info arrived");

            Assert.Equal(1, info.GetOddsMakerDays());
        }

        [Fact]
        public void ADeletedSymbolListStaysDeleted()
        {
            SymbolListsCacheManager lists = new SymbolListsCacheManager(_master);
            lists.RefreshFromServer();
            WaitFor(() => lists.Ready, "the lists did not arrive");
            int keep = lists.CreateList("Keep");
            int drop = lists.CreateList("Drop");
            lists.DeleteList(drop);

            // A second manager, refreshed from the server, shows what the server kept rather than
            // what the first manager cached.
            SymbolListsCacheManager again = new SymbolListsCacheManager(_master);
            again.RefreshFromServer();
            // Waiting for the kept list as well as Ready ensures the refresh includes the lists
            // created above before the absence of Drop is judged.
            WaitFor(() => again.Ready && again.GetSymbolLists().Any(l => l.Id == keep), "the kept list did not come back");

            string[] names = again.GetSymbolLists().Select(l => l.Name).ToArray();
            Assert.Contains("Keep", names);
            Assert.DoesNotContain("Drop", names);
        }
    }
}
