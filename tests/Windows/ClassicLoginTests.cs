/*
 * Gives each test object a fresh temporary folder as GuiEnvironment.DataDirectory and starts a
 * local Server. KeptLogin writes saved credentials and the chosen login there, then reads them
 * back. LoginWindow.AutoLogin is checked both with and without a saved password. The user name and
 * password are never set on the LoginManager directly, so any values it ends up with come from
 * AutoLogin. Dispose restores the previous data directory, resets the connection, stops the server
 * and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// Signing in at start with the credentials the classic login window kept, against the
    /// data-server stand-in.
    /// </summary>
    [Collection("Windows")]
    public class ClassicLoginTests : IDisposable
    {
        private readonly Server _server;
        private readonly ConnectionMaster _master = new ConnectionMaster();
        /// <summary>
        /// A new GUID per test object keeps the tests from seeing each other's saved files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ClassicLoginTests." + Guid.NewGuid().ToString("N"));
        private readonly string _dataDirectory = GuiEnvironment.DataDirectory;

        public ClassicLoginTests()
        {
            _server = new Server(new ServerData(ServerFolder.Copy), 0);
            _server.Start();
            _master.LoginManager.VendorId = "CyleNia";
            _master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            Directory.CreateDirectory(_folder);
            // The test that saves nothing expects Logins.NONE, which relies on this folder being
            // the one the login choice is read from.
            GuiEnvironment.DataDirectory = _folder;
        }

        public void Dispose()
        {
            GuiEnvironment.DataDirectory = _dataDirectory;
            _master.ConnectionBase.Reset();
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The password is stored encrypted only when savePassword is set, and is otherwise empty.
        /// The settings are returned as a new object loaded from the folder, so the test sees what
        /// was written rather than the object it filled in.
        /// </summary>
        private ConfigSettings KeptLogin(string password, bool savePassword)
        {
            ConfigSettings settings = new ConfigSettings("CyleNia", _folder);
            settings.Username = "trader";
            settings.SavePassword = savePassword;
            settings.Password = savePassword ? LoginWindow.Encrypt(password) : "";
            settings.Save();
            new LoginSettings { Login = Logins.TIPRO }.Save();
            return new ConfigSettings("CyleNia", _folder);
        }

        [Fact]
        public void TheKeptPasswordSignsIn()
        {
            ConfigSettings settings = KeptLogin("trader", true);
            // The stored password must not be the plain text.
            Assert.NotEqual("trader", settings.Password);
            Assert.Equal(Logins.TIPRO, LoginWindow.getLoginWithApp());

            Assert.True(LoginWindow.AutoLogin(_master, settings));

            Stopwatch watch = Stopwatch.StartNew();
            // No window is open here, so the loop only sleeps while the login proceeds, for at
            // most 15 s.
            while (_master.LoginManager.AccountStatus != AccountStatus.GoodAccount && watch.ElapsedMilliseconds < 15000)
            {
                System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(AccountStatus.GoodAccount, _master.LoginManager.AccountStatus);
            // The LoginManager ends up with the decrypted password.
            Assert.Equal("trader", _master.LoginManager.Password);
        }

        [Fact]
        public void WithoutAKeptPasswordTheLoginWindowIsNeeded()
        {
            ConfigSettings settings = KeptLogin("trader", false);

            // Without a saved password AutoLogin declines and leaves the user name unset.
            Assert.False(LoginWindow.AutoLogin(_master, settings));
            Assert.Equal("", _master.LoginManager.Username);
        }

        [Fact]
        public void AUserWhoNeverChoseALoginHasNone()
        {
            Assert.Equal(Logins.NONE, LoginWindow.getLoginWithApp());
        }
    }
}
