/*
 * Reacts to account-status and authorization replies from the server and keeps the main window's
 * status menu, limits and connection in step with them. SetAccountStatusReal is the entry point:
 * it clears the shared GuiEnvironment.Authorizations map, reruns the registered authorization
 * callbacks, sends a fresh authorization request, then sets menu text and colors for each
 * AccountStatus. GetAuthorizationResponse later refills that map, runs the callbacks of services
 * whose value changed, and reapplies the saved status args to open forms. LoadGlobalSettings may
 * swap in a replacement connection, after which RefreshConnection rebinds the tick panel, caches
 * and symbol list form to the connection master. The rest restores the start-up layout and
 * supplies the First Run hooks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Velopack;
using CefSharp;
using CefSharp.WinForms;
using System.Security.Principal;

using IWshRuntimeLibrary;

using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.Extensions;
using CyleNia.XML;
using CyleNia.MiscSupport;
using CyleNia.Logging;


namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
		// Called when a new account status is received from the server.
		void SetAccountStatusReal(AccountStatusArgs args)
		{
            //store LS user
            GuiEnvironment.UserId = args.userId;
            // The map is emptied before the callbacks run, so they run against no authorizations.
            // Later, GetAuthorizationResponse compares each reply value with this empty state, so
            // every service the reply marks authorized counts as changed and has its callback run
            // again.
            GuiEnvironment.Authorizations.Clear();
            RunAuthorizationCodes();
            RequestAuthorizationStatus();
            RequestGlobalSettings();
            loginWithStatus = LoginWindow.getLoginWithApp();
            // Kept so GetAuthorizationResponse can reapply the OddsMaker count to open forms once
            // the authorizations arrive.
            _savedAccountStatusArgs = args;
            applyAccountStatusChange(args.oddsmakerAvailable);
            // SetMaxLimitAlertsCharts reads LayoutManager.OddsMakerAvailable and OddsMakerTrials,
            // so it must run after applyAccountStatusChange has set them.
            SetMaxLimitAlertsCharts();
            Charts.VerifyOpenCharts();
            // Both phrase lists are looked up once and shared by the cases below; a phrase that is
            // missing falls back to the "***" default passed to PropertyForCulture.
            List<XmlNode> phrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES");
            List<XmlNode> phrasesLogin = XmlHelper.Node(XmlHelper.Node(_appConfig, "LOGIN_WINDOW"), "PHRASES");
            switch (args.accountStatus)
            {
                    case AccountStatus.AlreadyConnected:
                        accountStatusToolStripMenuItem.ForeColor = Color.Red;
                        // The phrase is used as a format string, with the login manager's username
                        // as its only argument.
                        accountStatusToolStripMenuItem.Text = string.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "STATUS_ALREADY_CONNECTED_AS"), "TEXT", "***"), _connectionMaster.LoginManager.Username);
                        accountExpirationToolStripMenuItem.Text = "";
                        ToolBarIndicesSubscribe(false);
                        break;
                    case AccountStatus.PasswordNotMatch:
                        accountStatusToolStripMenuItem.ForeColor = Color.Red;
                        // With LightSpeed on, a bad password and a bad username show the same
                        // LIGHTSPEED bad-login phrase, and no login window opens.
                        if (_lightSpeedEnabled)
                            accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "LIGHTSPEED"), "LOGIN_WINDOW"), "PHRASES"), "BAD_LOGIN"), "TEXT", "***");
                        else
                        {
                            accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "STATUS_BAD_PASSWORD"), "TEXT", "***");
                            // _useLoginXButton acts as a one-shot flag: when it is set, this
                            // failure only clears it and no login window opens; the next failure
                            // does open the window.
                            if (_useLoginXButton == true)
                            {
                               _useLoginXButton = false;
                            }

                            //if has already been logged in, then launch the form instead
                            else
                            {
                                _badCredentials = true;
                                _errorMessage = accountStatusToolStripMenuItem.Text;
                                // The third argument tells openLoginWindow whether the account has
                                // never been good. _badCredentials is read again after the call
                                // returns, so the limit-alert listener and the layout fetch start
                                // only if it was cleared during openLoginWindow.
                                openLoginWindow(_badCredentials, _errorMessage, !_accountWasGoodOnce);

                                if (!_badCredentials)
                                {
                                    StartListeningForLimitAlerts();
                                    // The server layout is fetched here only if an earlier fetch
                                    // failed.
                                    if (_getLayoutFromServerFailed)
                                        GetLayoutFromServer();
                                }
                            }
                        }
                        accountExpirationToolStripMenuItem.Text = "";
                         break;
                    case AccountStatus.UsernameNotMatch:
                         accountStatusToolStripMenuItem.ForeColor = Color.Red;
                        if (_lightSpeedEnabled)
                            accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "LIGHTSPEED"), "LOGIN_WINDOW"), "PHRASES"), "BAD_LOGIN"), "TEXT", "***");
                        else
                        {
                            // Follows the same flow as the bad-password case, using the
                            // bad-username phrase instead.
                            accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "STATUS_BAD_USERNAME"), "TEXT", "***");
                            if (_useLoginXButton == true)
                            {
                               _useLoginXButton = false;
                            }

                            //if has already been logged in, then launch the form instead
                            else
                            {
                                _badCredentials = true;
                                _errorMessage = accountStatusToolStripMenuItem.Text;
                                openLoginWindow(_badCredentials, _errorMessage, !_accountWasGoodOnce);

                                if (!_badCredentials)
                                {
                                    StartListeningForLimitAlerts();
                                    if (_getLayoutFromServerFailed)
                                        GetLayoutFromServer();
                                }

                            }
                        }
                        accountExpirationToolStripMenuItem.Text = "";

                         break;
                    case AccountStatus.GoodAccount:

                        // Records that a good login has happened; the bad-credential cases pass
                        // its negation to openLoginWindow.
                        _accountWasGoodOnce = true;
                        accountStatusToolStripMenuItem.ForeColor = Color.Green;
                        accountExpirationToolStripMenuItem.ForeColor = Color.Green;

                        if (_lightSpeedEnabled)
                            accountStatusToolStripMenuItem.Text = "Connected";                       
                        else
                        {
                            // The label depends on how the user signed in. Only a TIPRO sign-in
                            // turns the toolbar index subscription on and sets the marketing query
                            // string; every other sign-in turns the subscription off.
                            Logins loginApp = LoginWindow.getLoginWithApp();
                           switch (loginApp)
                           {
                               case Logins.FACEBOOK:
                                   accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrasesLogin, "LOGIN_FACEBOOK"), "TEXT", "***");
                                   ToolBarIndicesSubscribe(false);//turn off because no username to track user with
                                   break;
                               case Logins.GOOGLE:
                                   ToolBarIndicesSubscribe(false);//turn off because no username to track user with
                                   accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrasesLogin, "LOGIN_GOOGLE"), "TEXT", "***");
                                   break;
                               case Logins.TWITTER:
                                   ToolBarIndicesSubscribe(false);//turn off because no username to track user with
                                   accountStatusToolStripMenuItem.Text =XmlHelper.PropertyForCulture(XmlHelper.Node(phrasesLogin, "LOGIN_TWITTER"), "TEXT", "***");
                                   break;
                               case Logins.TIPRO:
                                   accountStatusToolStripMenuItem.Text = string.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "CONNECTED_AS"), "TEXT", "***"), _connectionMaster.LoginManager.Username);
                                   // For the username abc this yields "?username=abc&".
                                   GuiEnvironment.UserMarketingData = "?username=" + _userConfigSettings.Username + "&";
                                   ToolBarIndicesSubscribe(true);
                                   break;
                               case Logins.NONE:
                                   ToolBarIndicesSubscribe(false);//turn off because no username to track user with
                                   accountStatusToolStripMenuItem.Text = "";
                                   break;
                           }

                            // Reached only outside LightSpeed; a good account clears any earlier
                            // bad-credential state and error text.
                            _badCredentials = false;
                            _errorMessage = "";
                        }
                         if (args.nextPayment != (DateTime?)null)
                         {
                             // Days left are measured against ServerFormats.Now. For example, 2.3
                             // days left is not under 1, so Ceiling gives 3 and the expires-in
                             // phrase shows 3. A span of 0.4 days, or a date already past that
                             // gives a negative span, shows the last-day phrase instead.
                             TimeSpan diff=((DateTime)args.nextPayment)-ServerFormats.Now;
                             if (diff.TotalDays < 1)
                                 accountExpirationToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "STATUS_EXPIRATION_LAST_DAY"), "TEXT", "***");
                             else
                             {
                                 int days = (int)Math.Ceiling(diff.TotalDays);
                                 accountExpirationToolStripMenuItem.Text = string.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "YOUR_ACCOUNT_EXPIRES_IN_DAYS"), "TEXT", "***"),days);
                             }
                         }
                         else
                             accountExpirationToolStripMenuItem.Text = "";
                         // On a good account the limit-alert listener and OS logging always start,
                         // and the layout fetch is retried if an earlier one failed.
                         StartListeningForLimitAlerts();
                        LogOSInfo();
                        if (_getLayoutFromServerFailed)
                           GetLayoutFromServer();
                         break;
                    case AccountStatus.ExpiredAccount:
                        // An expired account gets no toolbar index subscription and no expiration
                        // text.
                        ToolBarIndicesSubscribe(false);//don't want to subscribe to toolbar stuff if account's expired
                        accountStatusToolStripMenuItem.ForeColor = Color.Red;
                        accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "STATUS_ACCOUNT_EXPIRED"), "TEXT", "***");
                        accountExpirationToolStripMenuItem.Text = "";

                        // When _optimaBuild is set, no dialog is shown. Otherwise OK opens the
                        // address from the ACCOUNT_MANAGEMENT config node, falling back to the
                        // built-in address.
                        if (!_optimaBuild)
                        {
                            if (MessageBox.Show("Your account has expired.  Click OK to open a browser window to manage your account.", accountStatusToolStripMenuItem.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                            {
                                string url = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "ACCOUNT_MANAGEMENT"), "TEXT", "https://www.cylenia.com/AccountManagement/");
                                Process.Start(url);
                            }
                        }

                        // With LightSpeed, the stored access token and secret are loaded into
                        // _oAuth and requestCredentials is tried; only when it succeeds does
                        // LoginToTiPro run, and otherwise nothing more happens here.
                        if (_lightSpeedEnabled)
                        {
                            _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                            _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;

                            bool success = requestCredentials(_oAuth, false);

                            //if successful, then login; otherwise, error out
                            if (success)
                            {
                                LoginToTiPro();
                            }
                        }

                        break;
                    case AccountStatus.FutureTestDrive:
                        ToolBarIndicesSubscribe(false);//don't want to subscribe to toolbar stuff if account's expired
                        accountStatusToolStripMenuItem.ForeColor = Color.Red;
                        accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "STATUS_FUTURE_TEST_DRIVE"), "TEXT", "***");
                        accountExpirationToolStripMenuItem.Text = "";

                        if (!_optimaBuild)
                        {
                            var s = "";
                            // testDriveStartDate is optional; without it, the message shows an
                            // empty date.
                            if (args.testDriveStartDate != null)
                                s = args.testDriveStartDate.Value.ToShortDateString();
                            if (MessageBox.Show("Your Test Drive Account has been created. Please note, the Test Drive will only start on " + s + ".  Click OK to open a browser window to manage your account.", accountStatusToolStripMenuItem.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                            {
                                string url = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "ACCOUNT_MANAGEMENT"), "TEXT", "https://www.cylenia.com/AccountManagement/");
                                Process.Start(url);
                            }
                        }
                        break;
                    case AccountStatus.Waiting:
                         accountStatusToolStripMenuItem.ForeColor = Color.Red;
                         // While waiting, the status shows the please-wait phrase in red and there
                         // is no expiration text.
                         accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "PLEASE_WAIT"), "TEXT", "***"); 
                         accountExpirationToolStripMenuItem.Text = "";
                         break;
            }
            // The expiration item is shown only when a case above left its text non-empty, and
            // LightSpeed always hides it.
            accountExpirationToolStripMenuItem.Visible = (!accountExpirationToolStripMenuItem.Text.Equals(""));
            // Only the GoodAccount case sets green, so the color serves as the tick panel's
            // good-status flag. A status not matched by any case keeps the color it had before.
            tickPanel.SetCurrentAccountStatusIsGood(accountStatusToolStripMenuItem.ForeColor == Color.Green);
            if (_lightSpeedEnabled)
                accountExpirationToolStripMenuItem.Visible = false;
		}

        /// <summary>
        /// Runs each registered authorization callback once and skips null entries; the keys of
        /// GuiEnvironment.AuthorizationsCode decide which callbacks run.
        /// </summary>
        private void RunAuthorizationCodes()
        {
            foreach (string key in GuiEnvironment.AuthorizationsCode.Keys)
            {
                if (GuiEnvironment.AuthorizationsCode[key] != null)
                {
                    GuiEnvironment.AuthorizationsCode[key]();
                }
            }
        }

        /// <summary>
        /// Publishes the OddsMaker trial count to LayoutManager. A count of 0 means unavailable and
        /// any other value, negative included, means available. It then notifies each open,
        /// undisposed form that implements IAccountStatusChanged and asks the message center to
        /// recheck.
        /// </summary>
        void applyAccountStatusChange(int oddsMakerAvailable)
        {
             LayoutManager.OddsMakerTrials = oddsMakerAvailable;
             if (oddsMakerAvailable == 0)
                LayoutManager.OddsMakerAvailable = false;
            else
                LayoutManager.OddsMakerAvailable = true;
            // The open forms are copied to a list first, so a handler that opens or closes forms
            // does not change the collection being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                IAccountStatusChanged accountStatusForm = form as IAccountStatusChanged;
                if (accountStatusForm != null && !form.IsDisposed)
                {
                    accountStatusForm.onAccountStatusChanged();
                }
            }

            CyleNia.TIProGUI.Messaging.MessageCenter.Recheck();
        }

        /// <summary>
        /// When the account status is good, sets the limits on alerts and charts:
        /// with the OddsMaker subscription 500 alerts and 20 charts,
        /// otherwise, outside demo mode, 500 alerts and 10 charts.
        /// </summary>
        private void SetMaxLimitAlertsCharts()
        {
            // For any other status, and for a demo account without the subscription, both limits
            // keep whatever values they already had.
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.GoodAccount)
            {
                // The subscription is recognized by a trial count equal to
                // GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS, not by availability alone.
                if (LayoutManager.OddsMakerAvailable && LayoutManager.OddsMakerTrials == GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS)
                {
                    GuiEnvironment.MaxLimitAlerts = 500;
                    GuiEnvironment.MaxLimitCharts = 20;
                }
                else if (!_connectionMaster.LoginManager.IsDemo)
                {
                    GuiEnvironment.MaxLimitAlerts = 500;
                    GuiEnvironment.MaxLimitCharts = 10;
                }
            }
        }

        /// <summary>
        /// Works only when the node has a first child. The server settings are then added and
        /// loaded, and any GLOBAL_SETTINGS cached in _customSettings are loaded after them, so the
        /// cached values are applied second.
        /// </summary>
        void LoadGlobalSettings(XmlNode globalSettings)
        {
            try
            {
                XmlNode globalSettings0 = XmlHelper.Node(globalSettings, 0);
                if (globalSettings0 != null)
                {
                    GuiEnvironment.GlobalSettings.Add(globalSettings);
                    GlobalDataSettings.LoadGlobalSettings(globalSettings);

                    if (_customSettings != null)
                    {
                        XmlNode cachedGlobalSettings = XmlHelper.Node(_customSettings, "GLOBAL_SETTINGS");
                        if (cachedGlobalSettings != null)
                        {
                            GlobalDataSettings.LoadGlobalSettings(cachedGlobalSettings);
                            GuiEnvironment.GlobalSettings.Add(cachedGlobalSettings);
                        }
                    }

                    // The timeout update and connection replacement come after both setting sets
                    // are in GuiEnvironment.GlobalSettings, because GlobalSettingsReconnect reads
                    // that list.
                    GuiEnvironment.externalLinking.UpdateIBAPITimeout();
                    GlobalSettingsReconnect();
                    // The market-data client of a sign-in that came before these settings, made on
                    // the UI thread as the sign-in makes it.
                    MiscHelper.InvokeIfRequired(this, () =>
                    {
                        // The client is created only when the account is OKAY and none exists yet,
                        // so a repeated settings load does not create a second one.
                        if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.OKAY && !DalneVia.Clients.MarketData.MarketDataClient.Created)
                            GuiEnvironment.CreateMarketDataClient();
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, and settings already added stay in place.
                TILogger.Error(ex.Message, ex);
            }
        }

        void GlobalSettingsReconnect()
        {
            // If several CONNECTION_REPLACEMENT nodes exist under CONNECTION, only the last one is
            // used.
            List<XmlNode> connectionReplacementNodes = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "CONNECTION"), "CONNECTION_REPLACEMENT");

            if (connectionReplacementNodes.Count == 0)
            {
                return;
            }

            var connectionReplacementNode = connectionReplacementNodes.LastOrDefault();

            // A node without TEXT is treated as naming the "Primary" connection.
            string TEXT = XmlHelper.Property(connectionReplacementNode, "TEXT", "Primary");

            // Only update if it's the connection we're using
            if (TEXT.Equals(_userConfigSettings.ConnectionName))
            {
                IConnectionFactory connectionFactory;
                // WEBSOCKET_TUNNEL takes precedence over HTTP_TUNNEL. With neither, a TCP
                // connection uses HOST_NAME and PORT, each falling back to its GuiEnvironment
                // default.
                if (XmlHelper.Property(connectionReplacementNode, "WEBSOCKET_TUNNEL", false))
                    connectionFactory = new WebSocketConnectionFactory(XmlHelper.Property(connectionReplacementNode, "URL", (string)null));
                else if (XmlHelper.Property(connectionReplacementNode, "HTTP_TUNNEL", false))
                    connectionFactory = new HttpConnectionFactory(XmlHelper.Property(connectionReplacementNode, "URL", (string)null));
                else
                    connectionFactory = new TcpIpConnectionFactory(XmlHelper.Property(connectionReplacementNode, "HOST_NAME", GuiEnvironment.DEFAULT_CONECCTION_HOST), XmlHelper.Property(connectionReplacementNode, "PORT", GuiEnvironment.DEFAULT_CONECCTION_PORT));

                // The new factory goes to both the connection base and the helper's named entry,
                // RefreshConnection then rebinds the dependents, and the login manager is
                // hard-reset only after all of that.
                _connectionMaster.ConnectionBase.ConnectionFactory = connectionFactory;
                _connectionHelper.UpdateConnection(TEXT, connectionFactory);

                RefreshConnection();

                _connectionMaster.LoginManager.HardReset();
            }
        }

        /// <summary>
        /// Replaces or creates the SymbolListForm held in GuiEnvironment.symbolListForm. With none,
        /// a new form is positioned relative to the main window; a hidden form that is not in the
        /// normal state is replaced by a copy built from its restore bounds; any other form is
        /// replaced by a fresh one at the old location. The close/minimize handler is removed from
        /// the old form and attached to the new one.
        /// </summary>
        void CreateSymbolListForm()
        {
            var existingClobber = GuiEnvironment.symbolListForm;
            if (existingClobber == null)
            {
                GuiEnvironment.symbolListForm = new SymbolListForm(_connectionMaster, _symbolListsCacheManager);
                GuiEnvironment.SetWindowOpeningPosition(GuiEnvironment.symbolListForm, this);
            }
            else if (existingClobber != null && existingClobber.WindowState != FormWindowState.Normal && !existingClobber.Visible)
            {
                existingClobber.OnSymbolListFormCloseMinimized -= new SymbolListFormCloseMinimizedHandler(SymbolListFormClosedMinimized);
                GuiEnvironment.symbolListForm = existingClobber.CreateCopyFromRestoreBounds();
            }
            else
            {
                existingClobber.OnSymbolListFormCloseMinimized -= new SymbolListFormCloseMinimizedHandler(SymbolListFormClosedMinimized);
                GuiEnvironment.symbolListForm = new SymbolListForm(_connectionMaster, _symbolListsCacheManager);
                GuiEnvironment.symbolListForm.Location = new Point(existingClobber.Location.X, existingClobber.Location.Y);
            }

            GuiEnvironment.symbolListForm.OnSymbolListFormCloseMinimized += new SymbolListFormCloseMinimizedHandler(SymbolListFormClosedMinimized);
        }

        void RefreshConnection()
        {
            // Rebinds every holder of the connection master shown here; GlobalSettingsReconnect
            // calls it after changing the connection factory.
            tickPanel.InitializeConnection(_connectionMaster);
            // Removing the handler before adding it keeps a single double-click handler no matter
            // how often this runs.
            tickPanel.MouseDoubleClick -= new System.Windows.Forms.MouseEventHandler(tickPanel_MouseDoubleClick);
            tickPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(tickPanel_MouseDoubleClick);
            tickPanel.setLightSpeedStatus(_lightSpeedEnabled);
            _optionsDialog.UpdateConnection(_connectionMaster, _connectionHelper);

            // The old cache manager control is removed and the shared one cleared before a new one
            // is obtained for the current connection master. CreateSymbolListForm comes after
            // because the new form takes this cache manager.
            this.Controls.Remove(_symbolListsCacheManager);
            GuiEnvironment.ClearSymbolListsCacheManager();

            _symbolListsCacheManager = GuiEnvironment.GetSymbolListsCacheManager(_connectionMaster);

            this.Controls.Add(_symbolListsCacheManager);

            CreateSymbolListForm();

            // Demo mode for charts follows the login manager of the refreshed connection.
            Charts.InDemoMode = _connectionMaster.LoginManager.IsDemo;
            _sendManager = _connectionMaster.SendManager;

            _iManager.setConnectionMaster(_connectionMaster);
            MainDockForm.ConnectionMaster = _connectionMaster;

            if (_showUserNotificationsControl)
            {
                _userNotificationsControl.UpdateConnectionMaster(_connectionMaster);
            }
        }

        /// <summary>
        /// Any pending authorization request is cancelled first, so only the latest reply reaches
        /// GetAuthorizationResponse. Without a send manager nothing is sent, and
        /// _stillNeedsRobotAuthorization records that the request is still owed.
        /// </summary>
        void RequestAuthorizationStatus()
        {
            CancelPreviousAuthorizationCallback();

            if (_sendManager != null)
            {
                // Asks about all services with show_errors 0; GetAuthorizationResponse reads the
                // reply's count, service and authorized attributes.
                object[] body = {"command", "perms_command",
                                       "subcommand", "perms_is_authorized",
                                       "request", "service all",
                                       "show_errors", 0};

                _authorizationCancelToken = new TalkWithServer.CancelToken();
                _authorizationRequestMessage = TalkWithServer.CreateMessage(body);
                _sendManager.SendMessage(_authorizationRequestMessage, GetAuthorizationResponse, false, null, _authorizationCancelToken);
                _stillNeedsRobotAuthorization = false;
            }
            else
            {
                _stillNeedsRobotAuthorization = true;
            }
        }

        void CancelPreviousAuthorizationCallback()
        {
            if (_authorizationCancelToken != null && _sendManager != null)
            {
                _sendManager.CancelMessage(_authorizationCancelToken);
                // The token is cleared so a later call does not cancel the same request twice.
                _authorizationCancelToken = null;
            }
        }

        /// <summary>
        /// A null body re-sends the request at once, which also cancels the old token. Otherwise
        /// parsing runs on the UI thread. Example: count 2 with service0 "a", authorized0 1 and
        /// service1 "b", authorized1 0 sets a to true and b to false; after the map was cleared,
        /// only a differs from its old value, so only a's callback runs.
        /// </summary>
        void GetAuthorizationResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                RequestAuthorizationStatus();
                return;
            }
            
            this.InvokeIfRequired(() =>
            {
                XmlNode node = XmlHelper.Node(XmlHelper.Get(body), 0);
                int count = XmlHelper.Property(node, "count", 0);

                string whiteLabel = XmlHelper.Property(node, "white_label", "");
                // Each recognized white-label value sets one GuiEnvironment flag and appends a
                // sponsor note to the window title; any other value changes neither.
                if (whiteLabel.Equals("SPC"))
                {
                    GuiEnvironment.SPC = true;
                    this.Text = this.Text + " Sponsored by ObviLor";
                }
                else if (whiteLabel.Equals("Mibevio"))
                {
                    GuiEnvironment.MIBEVIO = true;
                    this.Text = this.Text + " Sponsored by E*TRADE";
                }
                else if (whiteLabel.Equals("QuadaRo"))
                {
                    GuiEnvironment.QUADARO = true;
                    this.Text = this.Text + " Sponsored by QuadaRo";
                }

                for (int i = 0; i < count; i++)
                {
                    string serviceName = XmlHelper.Property(node, "service" + i, "");
                    // Only an authorized value of exactly 1 counts as authorized. A missing
                    // attribute reads as 0, and a missing service name reads as an empty string.
                    bool serviceValue = XmlHelper.Property(node, "authorized" + i, 0) == 1;
                    // A service that is absent from the map counts as previously unauthorized.
                    bool oldServiceValue = GuiEnvironment.Authorizations.ContainsKey(serviceName) && GuiEnvironment.Authorizations[serviceName];

                    GuiEnvironment.Authorizations[serviceName] = serviceValue;

                    // Once the form is disposed, the map is still updated but no callbacks run.
                    if (!IsDisposed)
                    {
                        // run the code registered for a service whose authorization changed
                        if (serviceValue != oldServiceValue)
                        {
                            if (GuiEnvironment.AuthorizationsCode.ContainsKey(serviceName) && GuiEnvironment.AuthorizationsCode[serviceName] != null)
                            {
                                GuiEnvironment.AuthorizationsCode[serviceName]();
                            }
                        }
                    }
                }

                // The last status args are reapplied so forms re-read LayoutManager once the new
                // authorizations are in place.
                AccountStatusArgs args = (AccountStatusArgs)_savedAccountStatusArgs;
                applyAccountStatusChange(args.oddsmakerAvailable);
            });
        }

        /// <summary>
        /// Restores the default layout file when there is one; otherwise offers First Run or
        /// fetches the layout from the server. Then starts the strategy picks feed.
        /// </summary>
        private void LoadDefaultLayout()
        {
            // GuiEnvironment.DefaultLayoutFile is set at once. The restore and the picks feed are
            // each posted with BeginInvoke, so they run later on the UI thread in that order.
            string DefaultLayoutFile = ReturnFilePath(_defaultFileName);
            GuiEnvironment.DefaultLayoutFile = DefaultLayoutFile;
            if (FirstRunInUse())
            {
                CyleNia.TIProGUI.FirstRunV2.WhileAwayRecap.Begin(GetDataDirectory());
            }
            BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    // Checked in this order: a coach layout served in place of the shipped one,
                    // then an existing default file, then First Run, and last the server layout.
                    // Only the existing-file branch restores through _layoutManager, flags the
                    // first-run and coach offers, and passes true to
                    // CreateDefaultLayoutBackupFile.
                    bool defaultLayoutServed = CoachInPlaceOfTheShippedLayout(DefaultLayoutFile);
                    if (defaultLayoutServed)
                    {
                        CreateDefaultLayoutBackupFile(false);
                    }
                    else if (File.Exists(DefaultLayoutFile))
                    {
                        GuiEnvironment.DefaultLayoutOn = true;
                        _offerFirstRunAfterLayout = true;
                        _offerCoachOnceAfterLayout = true;
                        _sizeIncludedLayoutAfterLayout = IsShippedLayout(DefaultLayoutFile);
                        StartupReveal.Begin(DefaultLayoutFile);
                        // The snapshot returned by Restore is kept, with its OuterXml and the
                        // layout manager's ID count, next to the annotation cache data.
                        _snapShot = _layoutManager.Restore(DefaultLayoutFile, true, _dockPanelMode, _mainDockPanelName, _mainDockPanelTitle, -100, true, true, false);
                        _idCount = _layoutManager.IDCount;
                        _annotationSnapshot = GetAnnotationCacheData();
                        KeepClassicStartUpLayout(DefaultLayoutFile);
                        CreateDefaultLayoutBackupFile(true);
                        _layoutSnapshot = _snapShot.OuterXml;
                    }
                    else if (OfferFirstRun())
                    {
                        CreateDefaultLayoutBackupFile(false);
                    }
                    else
                    {
                        GetLayoutFromServer();
                        CreateDefaultLayoutBackupFile(false);
                    }
                    // The backup timer starts after whichever branch ran, unless an exception
                    // skipped it.
                    CreateBackupTimer();
                }
                catch (Exception ex)
                {
                    // On failure, DefaultLayoutOn and both after-layout offers are turned off and
                    // the error is logged.
                    GuiEnvironment.DefaultLayoutOn = false;
                    _offerFirstRunAfterLayout = false;
                    TILogger.Error(ex.Message, ex);
                    _offerCoachOnceAfterLayout = false;
                }
                finally
                {
                    // Reveal is called whichever branch ran, and also when one failed.
                    StartupReveal.Reveal("start-up layout restore ended");
                }
            }));
            BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    // Started in its own posted call, so a failure here is logged under its own
                    // prefix and does not affect the layout restore.
                    CyleNia.TIProGUI.ModernConfig.StrategyPicksFeed.Start(this);
                }
                catch (Exception ex)
                {
                    TILogger.Error("CyleNia picks: " + ex.Message, ex);
                }
            }));
        }

        /// <summary>Builds the First Run host with this window's callbacks.</summary>
        CyleNia.TIProGUI.FirstRunV2.FirstRunHost FirstRunHost() => new CyleNia.TIProGUI.FirstRunV2.FirstRunHost
        {
            Owner = this,
            Connection = _connectionMaster,
            DataDirectory = GetDataDirectory(),
            OpenHollySignals = NewAiTradesWindowV2,
            ShowTheWayToHolly = ShowTheWayToHollyOnTheBar,
            OpenAssistant = NewAssistantWindowV2,
            OpenIdeaSurfing = () => CyleNia.TIProGUI.IdeaSurfV2.IdeaSurfWindow.Open(this),
            OpenChannelBar = OpenFirstRunChannelBar,
            StepsEnded = FirstRunStepsEnded,
            StartCoach = FirstRunCoachOn() ? StartCoachTourNow : (Action)null
        };

        /// <summary>
        /// With docking on, one dock form is kept in _firstRunChannelDock: a new "NewChannel" dock
        /// form is created when there is none or it was disposed, and otherwise the existing one is
        /// restored if minimized and activated.
        /// </summary>
        private void OpenFirstRunChannelBar()
        {
            // Without docking the channel bar opens in its own window.
            if (!_dockPanelMode)
            {
                CyleNia.TIProGUI.ChannelBarV2.ChannelBarWindowV2.Open();
                return;
            }
            // One dock form for the First Run channel bar; reuse it while it is open.
            if (_firstRunChannelDock == null || _firstRunChannelDock.IsDisposed)
            {
                _firstRunChannelDock = _layoutManager.CreateDockPanelForm("NewChannel", "New Channel");
            }
            else
            {
                if (_firstRunChannelDock.WindowState == FormWindowState.Minimized)
                {
                    _firstRunChannelDock.WindowState = FormWindowState.Normal;
                }
                _firstRunChannelDock.Activate();
            }
            // The native channel bar is added to both a new and a reused dock form.
            AddNativeChannelBarTo(_firstRunChannelDock);
        }

        /// <summary>
        /// The screen bounds of the shown channel bar, so the coach can box it. Null when no bar
        /// is visible or the First Run dock is held quiet.
        /// </summary>
        private System.Drawing.Rectangle? FirstRunChannelBarBounds()
        {
            // Looks first for an undisposed channel bar inside the First Run dock, then for any
            // open one through FindOpen.
            CyleNia.TIProGUI.ChannelBarV2.ChannelBarWindowV2 cb = null;
            if (_firstRunChannelDock != null && !_firstRunChannelDock.IsDisposed)
            {
                cb = _firstRunChannelDock.ChildForms.OfType<CyleNia.TIProGUI.ChannelBarV2.ChannelBarWindowV2>()
                    .FirstOrDefault(f => !f.IsDisposed);
            }
            if (cb == null)
            {
                cb = CyleNia.TIProGUI.ChannelBarV2.ChannelBarWindowV2.FindOpen();
            }
            if (cb == null || cb.IsDisposed || !cb.IsHandleCreated || !cb.Visible)
            {
                return null;
            }
            // The quiet check applies whenever the First Run dock exists, even if the bar was
            // found elsewhere.
            if (_firstRunChannelDock != null && CyleNia.TIProGUI.FirstRunV2.CoachQuietOpen.IsHeld(_firstRunChannelDock))
            {
                return null;
            }
            // The bar's client area is returned in screen coordinates.
            return cb.RectangleToScreen(cb.ClientRectangle);
        }

        /// <summary>
        /// Guides the user through the toolbar to Holly AI Signals. False when the toolbar is off
        /// or has no Holly entry.
        /// </summary>
        private bool ShowTheWayToHollyOnTheBar()
        {
            try
            {
                // Needs the toolbar to be on and _hollyTradesMenuItem to be present and Available.
                if (_toolbarV2 == null || !_toolbarV2.IsOn
                    || _hollyTradesMenuItem == null || !_hollyTradesMenuItem.Available)
                {
                    return false;
                }
                var scene = new CyleNia.TIProGUI.FirstRunV2.ToolbarGuideScene(
                    _toolbarV2, this, "newToolStripMenuItem", _hollyTradesMenuItem);
                // Reports success when HollyGuide.Begin returns a non-null guide; any exception is
                // logged and reported as false.
                return CyleNia.TIProGUI.FirstRunV2.HollyGuide.Begin(scene) != null;
            }
            catch (Exception e)
            {
                TILogger.Error(
                    "First run: the way to Holly AI Signals could not be shown: " + e.Message,
                    e);
                return false;
            }
        }
    }
}
