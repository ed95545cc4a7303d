using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Signs the user in to the data server. Setting Username or Password sends a login with the
    /// new credentials (the callers set both, one after the other, so the login waits a moment
    /// and carries both). The login stays open as a streaming request: each answer the server
    /// sends on it is an account status, raised through AccountStatusUpdate, with the notification
    /// counts through UserNotificationsUpdate when it carries them. When the connection drops, the
    /// login is sent again ahead of everything else on the next connection.
    /// </summary>
    public class LoginManager
    {
        /// <summary>How long a login waits after the credentials change, for the other half of them.</summary>
        private const int LOGIN_DELAY_MS = 100;

        /// <summary>The user name that signs in to the demo (LSUserDemo uses DEMO/DEMO).</summary>
        private const string DEMO_USER_NAME = "DEMO";

        private readonly object _lock = new object();
        private readonly ConnectionBase _connectionBase;
        private readonly Timer _loginTimer;
        private string _username = "";
        private string _password = "";
        private TalkWithServer.CancelToken _loginToken;
        private AccountStatus _accountStatus = AccountStatus.Waiting;

        /// <summary>Raised with each account status the server reports.</summary>
        public event AccountStatusUpdate AccountStatusUpdate;

        /// <summary>Raised with the notification counts the server reports.</summary>
        public event UserNotificationsUpdate UserNotificationsUpdate;

        public LoginManager(ConnectionBase connectionBase)
        {
            _connectionBase = connectionBase;
            _loginTimer = new Timer(state => SendLogin(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>The user name to sign in with; a change signs in again.</summary>
        public string Username
        {
            get
            {
                lock (_lock)
                    return _username;
            }
            set
            {
                lock (_lock)
                {
                    if (_username == (value ?? ""))
                        return;
                    _username = value ?? "";
                }
                _loginTimer.Change(LOGIN_DELAY_MS, Timeout.Infinite);
            }
        }

        /// <summary>The password to sign in with; a change signs in again.</summary>
        public string Password
        {
            get
            {
                lock (_lock)
                    return _password;
            }
            set
            {
                lock (_lock)
                {
                    if (_password == (value ?? ""))
                        return;
                    _password = value ?? "";
                }
                _loginTimer.Change(LOGIN_DELAY_MS, Timeout.Infinite);
            }
        }

        /// <summary>The product that signs in (the config's APP_NAME INTERNAL), sent with the login.</summary>
        public string VendorId { get; set; }

        /// <summary>True when signed in with the demo user name.</summary>
        public bool IsDemo
        {
            get { return string.Equals(Username, DEMO_USER_NAME, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>The last status the server reported; Waiting until it answers a login.</summary>
        public AccountStatus AccountStatus
        {
            get
            {
                lock (_lock)
                    return _accountStatus;
            }
        }

        /// <summary>
        /// Drops the connection and connects again through the connection's current factory; the
        /// login goes out again on the new connection.
        /// </summary>
        public void HardReset()
        {
            _connectionBase.Reset();
        }

        private void SendLogin()
        {
            TalkWithServer.CancelToken token = new TalkWithServer.CancelToken();
            TalkWithServer.CancelToken previous;
            string username, password;
            lock (_lock)
            {
                previous = _loginToken;
                username = _username;
                password = _password;
                _accountStatus = AccountStatus.Waiting;
                // With no user name there is nobody to sign in.
                _loginToken = username == "" ? null : token;
            }
            previous?.Cancel();
            if (username == "")
                return;
            TIUserSession.UserName = username;
            TIUserSession.Password = password;
            Send(token, username, password);
        }

        private void Send(TalkWithServer.CancelToken token, string username, string password)
        {
            _connectionBase.Send(TalkWithServer.CreateMessage(
                    "command", "login",
                    "username", username,
                    "password", password,
                    "vendor_id", VendorId ?? ""),
                (body, clientId) => LoginResponse(body, token, username, password),
                true, null, token, true);
        }

        private void LoginResponse(byte[] body, TalkWithServer.CancelToken token, string username, string password)
        {
            if (body == null)
            {
                // The connection dropped: the same login goes first on the next one.
                lock (_lock)
                {
                    if (_loginToken != token)
                        return;
                    _accountStatus = AccountStatus.Waiting;
                }
                Send(token, username, password);
                return;
            }
            XmlElement answer;
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(Encoding.UTF8.GetString(body));
                answer = document.DocumentElement;
            }
            catch (XmlException)
            {
                return;
            }
            AccountStatus status;
            if (answer == null || !Enum.TryParse(answer.GetAttribute("status"), out status))
                return;
            lock (_lock)
            {
                if (_loginToken != token)
                    return;
                _accountStatus = status;
            }
            string tokenNew = answer.GetAttribute("token");
            if (tokenNew != "")
                TIUserSession.TokenNew = tokenNew;
            AccountStatusArgs args = new AccountStatusArgs
            {
                accountStatus = status,
                nextPayment = Time(answer, "next_payment"),
                oddsmakerAvailable = (int)Number(answer, "oddsmaker_available"),
                testDriveStartDate = Time(answer, "test_drive_start"),
                userId = (int)Number(answer, "user_id"),
            };
            AccountStatusUpdate?.Invoke(this, args);
            if (answer.HasAttribute("unread_count"))
            {
                UserNotificationsUpdate?.Invoke(this, new UserNotificationsArgs
                {
                    userName = username,
                    readCount = (int)Number(answer, "read_count"),
                    unreadCount = (int)Number(answer, "unread_count"),
                    requiresAcknowledgementCount = (int)Number(answer, "requires_acknowledgement_count"),
                });
            }
        }

        private static long Number(XmlElement answer, string name)
        {
            long value;
            return long.TryParse(answer.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>A time_t attribute in server time; null when absent or not positive.</summary>
        private static DateTime? Time(XmlElement answer, string name)
        {
            long timeT = Number(answer, name);
            if (timeT <= 0)
                return null;
            return ServerFormats.FromTimeT(timeT);
        }
    }
}
