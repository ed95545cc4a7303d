/*
 * Exercises the sign-in and request life cycle of ConnectionMaster against a local data server on
 * a port picked at start. The constructor installs the vendor id and the TCP/IP factory, and it
 * queues every account status event. Each test sets the credentials, which starts the sign-in, and
 * takes the next status with a timeout. The last two tests go further: one swaps the server under
 * a hard reset, and the other drops the connection while streaming requests are open.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using DataServer;
using Xunit;

namespace Tests.Connection
{
    /// <summary>
    /// The login through ConnectionMaster, as the main form sets it up (vendor id, then the
    /// TCP/IP factory that ConnectionHelper builds from a CONNECTION node, then the credentials),
    /// against the data-server stand-in on a free loopback port.
    /// </summary>
    public class LoginRoundTripTests : IDisposable
    {
        private const int WAIT_MS = 15000;

        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        /// <summary>
        /// Every status event is queued, so the test thread can wait for it with a timeout instead
        /// of racing the handler.
        /// </summary>
        private readonly BlockingCollection<AccountStatusArgs> _statuses = new BlockingCollection<AccountStatusArgs>();

        public LoginRoundTripTests()
        {
            _server = StartServer();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            _master.LoginManager.AccountStatusUpdate += (source, args) => _statuses.Add(args);
        }

        public void Dispose()
        {
            _master.ConnectionBase.Reset();
            _server.Stop();
        }

        private static Server StartServer()
        {
            // Port 0 lets the server take any free port, and the factory then reads the real one
            // from Port.
            Server server = new Server(new ServerData(ServerFolder.Copy), 0);
            server.Start();
            return server;
        }

        private AccountStatusArgs NextStatus()
        {
            AccountStatusArgs args;
            Assert.True(_statuses.TryTake(out args, WAIT_MS), "no account status arrived");
            return args;
        }

        [Fact]
        public void KnownUserSignsInWithAnAccountThatIsNotPaid()
        {
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";

            AccountStatusArgs args = NextStatus();
            Assert.Equal(AccountStatus.GoodAccount, args.accountStatus);
            Assert.Equal(1001, args.userId);
            // In this server's data, the known user's account has no next payment and no OddsMaker
            // access.
            Assert.Null(args.nextPayment);
            Assert.Equal(0, args.oddsmakerAvailable);
            Assert.Equal(AccountStatus.GoodAccount, _master.LoginManager.AccountStatus);
            Assert.False(_master.LoginManager.IsDemo);
        }

        [Fact]
        public void WrongPasswordGetsTheBadPasswordStatus()
        {
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "not the password";

            Assert.Equal(AccountStatus.PasswordNotMatch, NextStatus().accountStatus);
            Assert.Equal(AccountStatus.PasswordNotMatch, _master.LoginManager.AccountStatus);
        }

        [Fact]
        public void HardResetSignsInAgainThroughTheSwappedFactory()
        {
            _master.LoginManager.Username = "trader";
            _master.LoginManager.Password = "trader";
            Assert.Equal(AccountStatus.GoodAccount, NextStatus().accountStatus);

            // As for CONNECTION_REPLACEMENT: the new factory is installed, then HardReset. The old
            // server is gone, so the next status can only come from the new one.
            Server replacement = StartServer();
            try
            {
                _server.Stop();
                _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", replacement.Port);
                _master.LoginManager.HardReset();

                Assert.Equal(AccountStatus.GoodAccount, NextStatus().accountStatus);
            }
            finally
            {
                // The replacement belongs to this test, so it is reset and stopped here whatever
                // the assertion did.
                _master.ConnectionBase.Reset();
                replacement.Stop();
            }
        }

        [Fact]
        public void DroppedConnectionFailsAWaitingRequestWithANullBodyButNotACancelledOne()
        {
            // Each callback records its client id with either reply or null, so the source and
            // kind of every answer can be checked.
            BlockingCollection<string> answers = new BlockingCollection<string>();
            TalkWithServer.CancelToken cancelled = new TalkWithServer.CancelToken();
            // Streaming requests stay open after their first answer, so both are still waiting
            // when the connection drops.
            _master.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "ping"),
                (body, clientId) => answers.Add(clientId + ":" + (body == null ? "null" : "reply")), true, "kept", null);
            _master.SendManager.SendMessage(TalkWithServer.CreateMessage("command", "ping"),
                (body, clientId) => answers.Add(clientId + ":" + (body == null ? "null" : "reply")), true, "cancelled", cancelled);
            string first, second;
            // Both first answers must arrive before the drop, which shows that each request is
            // open.
            Assert.True(answers.TryTake(out first, WAIT_MS));
            Assert.True(answers.TryTake(out second, WAIT_MS));

            // The cancel comes first, so when the server stops, only the kept request fails with a
            // null body.
            _master.SendManager.CancelMessage(cancelled);
            _server.Stop();

            string last;
            Assert.True(answers.TryTake(out last, WAIT_MS));
            Assert.Equal("kept:null", last);
            // Waiting another 500 ms shows that the cancelled request gets no null answer.
            Assert.False(answers.TryTake(out last, 500));
        }
    }
}
