/*
 * Handles the main form's login flows and the menu commands that open new windows. With the
 * LightSpeed option on, login gets an OAuth request token, shows the LightSpeed login dialog, and
 * checks stored access tokens by posting them to the CREDENTIALS endpoint. A good reply fills the
 * in-memory and saved credentials, starts a timer that checks them again, and feeds LoginToTiPro
 * and the exchange-agreement check, which closes the app when no agreement is on file. Most of the
 * V2 window commands first look for a default layout file, per-user before shared. The top list
 * and alert commands also take a collaboration link from the clipboard or a config dialog, then
 * either restore the layout through the layout manager or open a new window, docked or floating.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace EldeLio
{
    public partial class MainForm : System.Windows.Forms.Form, CyleNia.TIProGUI.ICultureListener, CyleNia.TIProGUI.IFont, CyleNia.Extensions.IMainProgram, CyleNia.TIProGUI.ISnapToGrid, CyleNia.TIProGUI.IDemoMode
    {
        /// <summary>
        /// Click handler for the login menu item. With LightSpeed on, it gets a request token (up
        /// to seven tries), shows the LightSpeed login dialog, and checks the exchange agreement
        /// when none is saved. Otherwise it opens the plain login window and refreshes the
        /// demo-mode state through checkLogin.
        /// </summary>
        private void loginToolStripMenuItem1_Click(object sender, System.EventArgs e)
        {
            // Records the use-case key through _sendManager before any other work. Each menu
            // handler in this file starts the same way.
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.Login", _sendManager);

            if (_lightSpeedEnabled)
            {
                // Request a request token for the login page.
                _oAuth.getRequestToken();
                // Counts extra tries after the first call. The loop calls getRequestToken with
                // tokenRetries at 0 through 5 and breaks at 5 before sleeping. That is up to six
                // more calls and five one-second sleeps, seven calls in all. The sleeps run on the
                // thread that raised the click.
                int tokenRetries = 0;
                while (_oAuth.Token == "")
                {
                    _oAuth.getRequestToken();

                    // The break comes after the call and before the sleep, so the last try is not
                    // followed by a wait.
                    if (tokenRetries > 4) break;

                    System.Threading.Thread.Sleep(1000);
                    tokenRetries++;
                }

                if (_oAuth.Token == "") // pop an error window for the user, 'cause this prevents login to the app
                {
                    // Reached only when every try left Token empty. The method returns before any
                    // login dialog is shown.
                    System.Windows.Forms.MessageBox.Show(
                        "We're sorry, but we are currently unable to complete your request. Please try again later.",
                        "Error-Cannot Retrieve Request Token",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1
                    );
                    return;
                }

                // Keeps the request token that was used for this login attempt.
                _lsOAuthRequestToken = _oAuth.Token;

                // The dialog gets the same _oAuth object and this form. The using block disposes
                // it once ShowDialog returns.
                using (var loggedinLightSpeed = new LightSpeedLogin(_appConfig, _oAuth, this))
                {
                    loggedinLightSpeed.ShowDialog();
                    // When the dialog reports an early exit, the agreement check below is skipped.
                    if (loggedinLightSpeed.didEarlyExit()) return;
                }

                // For first launch, load the EXCHANGE TERMS
                if ((_userConfigSettings.ExchangeAgreements == "0") || (_userConfigSettings.ExchangeAgreements == ""))
                {
                    // A saved value of "0" or empty means no agreement is on file yet. This call
                    // may close the application.
                    checkExchangeAgreement(_lsUsername);
                }
            }
            else
            {
                // Non-LightSpeed path. The login window receives the current bad-credential flag
                // and error message, and checkLogin then updates the title and menus.
                openLoginWindow(_badCredentials, _errorMessage, false);
                checkLogin();
            }
        }

        /// <summary>
        /// Double-clicking the tick panel copies the saved access token and secret into _oAuth and
        /// checks them with fromTimer false. LoginToTiPro runs only when the server accepts them.
        /// </summary>
        public void tickPanel_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_lightSpeedEnabled)
            {
                // requestCredentials reads Token and TokenSecret from the object it is given, so
                // both must be set before the call.
                _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;
                if (requestCredentials(_oAuth, false))
                {
                    LoginToTiPro();
                }
            }
        }

        /// <summary>
        /// Fires after a successful requestCredentials has started timerLightspeed. It checks the
        /// saved tokens again with fromTimer true and logs in again on success.
        /// </summary>
        private void timerLightspeed_Tick(object sender, System.EventArgs e)
        {
            if (_lightSpeedEnabled)
            {
                // Reloads the tokens from settings, because the last successful check may have
                // saved new values there.
                _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;
                // Re-validates the stored tokens.
                if (requestCredentials(_oAuth, true))
                {
                    LoginToTiPro();
                }
            }
        }

        /// <summary>
        /// Used for startup or an explicit status check. Stored credentials are checked quietly
        /// when present; otherwise the LightSpeed login form is shown. Does nothing when LightSpeed
        /// is off.
        /// </summary>
        public void checkLightSpeedLoginStatus()
        {
            if (_lightSpeedEnabled)
            {
                // username already there, but check for access tokens, too; and if they're there, just send the
                // information off to the same send-method, instead of firing the loginForm (below).
                if (
                    (_lsUsername != "" && _lsUsername != null) &&
                    (_lightSpeedAccessToken != "" && _lightSpeedAccessToken != null) &&
                    (_lightSpeedAccessTokenSecret != "" && _lightSpeedAccessTokenSecret != null)
                   )
                {
                    // The test above reads the in-memory fields, while the request uses the values
                    // in settings. requestCredentials writes both sets together on success.
                    _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                    _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;
                    if (requestCredentials(_oAuth, false))
                    {
                        // The agreement check runs before LoginToTiPro here. LoginToTiPro checks
                        // again only if the saved value is still "0" or empty. When this call
                        // found no agreement and began closing the app, the saved value stays
                        // unchanged, so the second call also finds none, but the popup is shown
                        // only once per session.
                        checkExchangeAgreement(_lsUsername);
                        LoginToTiPro();
                    }
                }
                else
                {
                    // Any of the three values being null or empty leads to the interactive login.
                    ShowLightspeedLogin();
                }
            }
        }

        /// <summary>
        /// Posts the token, secret and fromTimer flag as a form body to CREDENTIALS and returns
        /// true only for a reply it can parse. On success it updates four in-memory fields and four
        /// settings, saves settings and starts timerLightspeed. Every exception, from the network
        /// or from parsing, ends in the catch and leaves the result false.
        /// </summary>
        public bool requestCredentials(CyleNia.TIProGUI.oAuthLightSpeed oauth, bool fromTimer)
        {
            bool response = false;
            // bool.ToString gives "True" or "False", and that text is sent as from_timer.
            string fromTimerT = fromTimer.ToString();

            try
            {
                string responseData = "";
                // The values are joined in as they are, with no URL encoding.
                String post = "access_token=" + oauth.Token + "&access_token_secret=" + oauth.TokenSecret + "&from_timer=" + fromTimerT;
                // Encodes the body as ASCII. ContentLength below is the byte count of this array.
                byte[] postData = System.Text.Encoding.ASCII.GetBytes(post);

                // ServicePointManager settings are process-wide and affect every later request,
                // including the one in checkExchangeAgreement.
                System.Net.ServicePointManager.Expect100Continue = false;

                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(CREDENTIALS);
                // Set after Create but before the request stream opens the connection, so this
                // request uses TLS 1.2.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                // Sends the request as HTTP/1.0.
                request.ProtocolVersion = System.Net.HttpVersion.Version10;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postData.Length;
                // Opening the request stream connects and sends the headers; writing and closing
                // it sends the body. GetResponse must come after the Close.
                System.IO.Stream stream = request.GetRequestStream();

                stream.Write(postData, 0, postData.Length);
                stream.Close();

                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)request.GetResponse();
                System.IO.Stream data = httpResponse.GetResponseStream();

                System.IO.StreamReader sr = new System.IO.StreamReader(data);
                responseData = sr.ReadToEnd();
                // A reply that contains "Invalid", or an empty reply, counts as a failure. Nothing
                // is changed and the timer is not started.
                if (responseData.Contains("Invalid") || responseData == "")
                {
                    response = false;
                }
                else
                {
                    // Expects at least four space-separated fields, each of the form label!value,
                    // in the order user name, secret, token, password. For example "a!bob b!s1
                    // c!t1 d!pw" gives user "bob", secret "s1", token "t1" and password "pw".
                    string[] splitData = responseData.Split(new char[] { ' ' });
                    string[] username = splitData[0].Split(new char[] { '!' });
                    string[] secret = splitData[1].Split(new char[] { '!' });
                    string[] token = splitData[2].Split(new char[] { '!' });
                    string[] password = splitData[3].Split(new char[] { '!' });

                    // A field without "!" makes the [1] index throw, which the catch turns into
                    // false. Fields assigned before the failing index keep their new values.
                    _lsUsername = username[1];
                    _lsPassword = password[1];
                    _lightSpeedAccessToken = token[1];
                    _lightSpeedAccessTokenSecret = secret[1];

                    // The settings mirror the fields so that later checks, the tick panel handler
                    // and the timer can reload them after a restart.
                    _userConfigSettings.LightspeedUserName = _lsUsername;
                    _userConfigSettings.LightspeedPassword = _lsPassword;
                    _userConfigSettings.LightspeedAccessToken = _lightSpeedAccessToken;
                    // All four stored values come from the reply.
                    _userConfigSettings.LightspeedAccessTokenSecret = _lightSpeedAccessTokenSecret;

                    // This writes out the user/pass/accessToken/tokenSecret
                    _userConfigSettings.Save();

                    response = true;
                    // Starting a Windows Forms timer that is already running leaves it running, so
                    // repeat successes from the timer path need no guard.
                    timerLightspeed.Start();
                }
            }
            catch (System.Exception ex)
            {
                // The exception text goes into a local only, so a failure reaches the caller just
                // as a false return.
                string testString = ex.ToString();
            }
            return response;
        }

        /// <summary>
        /// Returns the user name saved by the last successful credentials check.
        /// </summary>
        public string getLightSpeedUserName()
        {
            return _userConfigSettings.LightspeedUserName;
        }

        /// <summary>
        /// Saves the agreement value from the server straight away, so later checks of
        /// ExchangeAgreements see it.
        /// </summary>
        public void setExchangeAgreement(string info)
        {
            _userConfigSettings.ExchangeAgreements = info;
            _userConfigSettings.Save();
        }

        /// <summary>
        /// Asks the EXCHANGES endpoint about the saved LightSpeed user name. A reply of "0" or
        /// empty, which also covers any request failure, shows the agreement popup once per
        /// session, opens the agreement page and exits the application. Any other reply is saved,
        /// and "1" or "2" also shows the exchange agreement menu item.
        /// </summary>
        public void checkExchangeAgreement(string lightspeedUser)

        {
            string user = getLightSpeedUserName();
            // The user name is appended to the query string as it is, with no URL encoding.
            string query = this.EXCHANGES + "?username=" + user;
            string exchange;

            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(query);
                request.ProtocolVersion = System.Net.HttpVersion.Version10;
                System.Net.ServicePointManager.Expect100Continue = false;
                request.Method = "GET";

                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)request.GetResponse();
                System.IO.Stream data = httpResponse.GetResponseStream();

                System.IO.StreamReader sr = new System.IO.StreamReader(data);
                exchange = sr.ReadToEnd();
            }
            catch
            {
                // Any failure to reach the endpoint is treated like "0", so the branch below
                // closes the app.
                exchange = "";
            }

            if ((exchange == "0") || (exchange == ""))
            {
                var exchangeAgreements = CyleNia.XML.XmlHelper.Node(_appConfig, "EXCHANGE_AGREEMENTS");
                // The page address is the ACTION property of EXCHANGE_AGREEMENTS in the app
                // config, with the user name appended.
                var exchangeAgreementsURL = CyleNia.XML.XmlHelper.Property(exchangeAgreements, "ACTION", "") + user;

                // _exchangePageFiredOnce keeps the popup and the browser launch to one time, even
                // when this method runs twice during one login.
                if (_exchangePageFiredOnce == false)
                {
                    // agreement prompt followed by the exchanges page
                    var agreement = new LightspeedAgreementPopup();

                    var point = new System.Drawing.Point(this.Location.X, this.Location.Y); // relative to the main form
                    agreement.Location = point;
                    agreement.ShowDialog();

                    //Dispose of the popup force
                    agreement.Dispose();
                    // Set before Process.Start. If the launch throws, a later call still will not
                    // show the popup again.
                    _exchangePageFiredOnce = true;

                    // Process.Start with an address opens it in the system's default handler. The
                    // shell resolves it.
                    System.Diagnostics.Process.Start(exchangeAgreementsURL);
                }

                // close up the app, since he/she has no agreements attached with LightSpeed
                CyleNia.TIProGUI.SupportUploadLogger.Log(
                    "MainForm - Application.Exit: the exchange agreement answer is 0 or empty"
                    );

                // Application.Exit asks the message loops to close and then returns, so the caller
                // keeps running after this method. The return stops the value from being saved.
                System.Windows.Forms.Application.Exit();
                return;
            }

            // Any reply other than "0" or empty is saved, including values other than "1" or "2".
            setExchangeAgreement(exchange);

            // change menu visibility based on login agreement
            if (exchange == "1" || exchange == "2")
            {
                // The menu item is only ever made visible here; nothing in this method hides it.
                this.exchangeAgreementToolStripMenuItem.Visible = true;
            }
        }

        /// <summary>
        /// Hands the saved LightSpeed user name and password to the connection's login manager,
        /// refreshes the title and menus, and checks the exchange agreement if none is saved.
        /// </summary>
        public void LoginToTiPro()
        {
            _connectionMaster.LoginManager.Username = _userConfigSettings.LightspeedUserName;
            _connectionMaster.LoginManager.Password = _userConfigSettings.LightspeedPassword;

            // checkLogin reads LoginManager.IsDemo after the new credentials are set, so the title
            // and menus match the new login.
            checkLogin();
            if ((_userConfigSettings.ExchangeAgreements == "0") || (_userConfigSettings.ExchangeAgreements == ""))
            {
                checkExchangeAgreement(_userConfigSettings.LightspeedUserName);
            }
        }

        /// <summary>
        /// Same steps as LoginToTiPro but with the fixed DEMO credentials. The agreement check
        /// still uses the saved LightSpeed user name.
        /// </summary>
        private void LSUserDemo()
        {
            _connectionMaster.LoginManager.Username = "DEMO";
            _connectionMaster.LoginManager.Password = "DEMO";

            checkLogin();
            if ((_userConfigSettings.ExchangeAgreements == "0") || (_userConfigSettings.ExchangeAgreements == ""))
            {
                checkExchangeAgreement(_userConfigSettings.LightspeedUserName);
            }
        }

        /// <summary>
        /// Sets the window title and the cloud menu items from LoginManager.IsDemo, then calls
        /// OnDemoModeChanged on every open form that implements IDemoMode. This form implements
        /// IDemoMode too, so it is also notified.
        /// </summary>
        private void checkLogin()
        {
            CyleNia.TIProGUI.SupportUploadLogger.Log(
                $"MainForm.checkLogin — checking login mode (isDemo={_connectionMaster.LoginManager.IsDemo})...");

            var builder = new System.Text.StringBuilder();
            // The title always starts with _mainName. Demo mode adds the culture's DISCLAIMER
            // text, or "***" when that text is missing.
            builder.Append(_mainName);

            if (_connectionMaster.LoginManager.IsDemo) // then demo mode, here we go.
            {
                builder.Append(
                    CyleNia.XML.XmlHelper.PropertyForCulture(
                        CyleNia.XML.XmlHelper.Node(_phrases, "DISCLAIMER"), "TEXT", "***"));

                this.Text = builder.ToString();

                // In demo mode layouts can be loaded from the cloud but not saved; outside demo
                // mode both are allowed.
                saveToCloudToolStripMenuItem.Enabled = false;
                loadFromCloudToolStripMenuItem.Enabled = true;
            }
            else
            {
                this.Text = _mainName;

                saveToCloudToolStripMenuItem.Enabled = true;
                loadFromCloudToolStripMenuItem.Enabled = true;
            }

            // notify every open window of the demo mode change.
            System.Collections.Generic.List<System.Windows.Forms.Form> formsList =
                System.Windows.Forms.Application.OpenForms
                .Cast<System.Windows.Forms.Form>()
                .Where(x => !x.IsDisposed)
                .ToList();

            // Loops over a copied list, so a handler that opens or closes a form does not change
            // the collection being walked. Forms already disposed were left out of the copy.
            foreach (System.Windows.Forms.Form form in formsList)
            {
                if (form is CyleNia.TIProGUI.IDemoMode demoForm)
                {
                    demoForm.OnDemoModeChanged();
                }
            }
        }

        /// <summary>
        /// Records the use case and asks the tick panel for a hard reset of its connection.
        /// </summary>
        private void resetConnectionToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.Reset", _sendManager);

            tickPanel.MakeHardReset();
        }

        /// <summary>
        /// Opens a classic top list. It looks for a per-user DEFAULT_TOPLIST.WTI, then a shared
        /// one; a link on the clipboard opens straight away, and otherwise a config dialog is
        /// shown. The chosen config is written into the found layout and restored, or used for a
        /// new TopListForm.
        /// </summary>
        private void newTopListWindowMenuItem_Click(object sender, System.EventArgs e)
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewTopList", _sendManager);

            var fileName = _layoutManager.Directory + "\\DEFAULT_TOPLIST.WTI";
            var commonFolder = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot;
            var commonFileName = commonFolder + "\\" + _appNameInternal + "\\DEFAULT_TOPLIST.WTI";
            // Holds the parsed default layout when one is found. It is both the source of the
            // default config and the template restored after the dialog.
            System.Xml.XmlNode kludge = null;
            var defaultConfig =
                CyleNia.XML.XmlHelper.PropertyForCulture(
                    CyleNia.XML.XmlHelper.Node(
                        CyleNia.XML.XmlHelper.Node(
                            CyleNia.XML.XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"),
                        "NEW_TOPLIST_WINDOW_DEFAULT"), "TEXT", "***");

            // The per-user file wins; the shared file is read only when the per-user one is
            // missing.
            if (System.IO.File.Exists(fileName))
            {
                kludge = _layoutManager.GetXmlFromFile(fileName);
            }
            else if (System.IO.File.Exists(commonFileName))
            {
                kludge = _layoutManager.GetXmlFromFile(commonFileName);
            }

            if (kludge != null)
            {
                // The file's CONFIG replaces the phrase default. A missing CONFIG gives "", not
                // the phrase text.
                defaultConfig = CyleNia.XML.XmlHelper.Property(
                    CyleNia.XML.XmlHelper.Node(kludge, "WINDOW"), "CONFIG", "");
            }

            var clipboardContents = System.Windows.Forms.Clipboard.GetText().Trim();
            // Keeps the text after the first ':'. With no ':' IndexOf gives -1, and -1 + 1 = 0
            // keeps the whole string, so "abc:xyz" becomes "xyz" and "xyz" stays "xyz".
            clipboardContents = clipboardContents.Substring(clipboardContents.IndexOf(':') + 1);

            var configPrefix =
                CyleNia.XML.XmlHelper.PropertyForCulture(
                    CyleNia.XML.XmlHelper.Node(
                        CyleNia.XML.XmlHelper.Node(
                            CyleNia.XML.XmlHelper.Node(_appConfig, "GUI_LIB"), "TOPLIST_WINDOW"),
                        "CONFIG_PREFIX"), "BASE", "***");

            // The prefix is cut the same way as the clipboard text, so the StartsWith test
            // compares like with like.
            configPrefix = configPrefix.Substring(configPrefix.IndexOf(':') + 1);

            // A link needs both the prefix and a non-empty result from FormatConfigString. That
            // result is computed again inside the branch to build the window.
            if (clipboardContents.StartsWith(configPrefix) &&
                (CyleNia.TIProGUI.CollaborateForm.FormatConfigString(clipboardContents) != ""))
            {
                // Collaboration link
                Form collabWindow = new CyleNia.TIProGUI.TopListForm(
                    _connectionMaster, CyleNia.TIProGUI.CollaborateForm.FormatConfigString(clipboardContents));

                // A collaboration link always opens a new floating TopListForm; it never uses the
                // default layout file.
                CyleNia.TIProGUI.GuiEnvironment.SetWindowOpeningPosition(collabWindow);
                collabWindow.Show();
            }
            else
            {
                // Brand new window
                var wrap = CyleNia.TIProGUI.ConfigWindowWrapper.DefaultFactory(
                    CyleNia.TIProData.Configuration.ConfigurationType.TopList, _connectionMaster);

                // AllowOkayImmediately and IsDefaultStrategy are set before ShowIt, which the code
                // below treats as returning once the dialog has closed, since it reads Canceled
                // and Strategy next.
                wrap.InitialConfig = defaultConfig;
                wrap.AllowOkayImmediately = true;
                wrap.IsDefaultStrategy = true;
                wrap.ShowIt();

                // Cancelling opens nothing.
                if (!wrap.Canceled)
                {
                    var str = wrap.Strategy.MakeConfigString();

                    if (kludge != null)
                    {
                        // Writes the chosen config into the WINDOW node of the parsed layout, so
                        // Restore builds the window with the saved layout settings and the new
                        // config.
                        CyleNia.XML.XmlHelper.SetProperty(
                            CyleNia.XML.XmlHelper.Node(kludge, "WINDOW"), "CONFIG", str);
                        // Set just before Restore, as it is before every Restore call in this
                        // file.
                        CyleNia.TIProGUI.GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                        _layoutManager.Restore(
                            kludge,
                            false,
                            false,
                            CyleNia.TIProGUI.GuiEnvironment.openInDockWindow,
                            _mainDockPanelName,
                            _mainDockPanelTitle,
                            -200,
                            false);
                    }
                    else
                    {
                        // With no default layout file, a plain TopListForm is opened at the
                        // standard opening position.
                        Form wind = new CyleNia.TIProGUI.TopListForm(_connectionMaster, str);

                        CyleNia.TIProGUI.GuiEnvironment.SetWindowOpeningPosition(wind);
                        wind.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a V2 alert window. Like NewTopListWindowV2, it takes a default layout file if one
        /// exists, then a clipboard link, then a config dialog, and passes the result to
        /// OpenAlertWindowV2.
        /// </summary>
        private void NewAlertWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewAlertV2", _sendManager);

            var defaultConfig =
                CyleNia.XML.XmlHelper.PropertyForCulture(
                    CyleNia.XML.XmlHelper.Node(
                        CyleNia.XML.XmlHelper.Node(
                            CyleNia.XML.XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"),
                        "NEW_ALERT_WINDOW_DEFAULT"), "TEXT", "***");

            var commonFolder = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            System.Xml.XmlNode definition = null;

            // Tries the per-user path before the shared one and stops at the first file that
            // exists.
            foreach (var candidateFile in new[]
            {
                _layoutManager.Directory + "\\" + _alertV2FileName,
                commonFolder + _alertV2FileName,
            })
            {
                if (System.IO.File.Exists(candidateFile))
                {
                    definition = _layoutManager.GetXmlFromFile(candidateFile);
                    break;
                }
            }

            bool hasDefinition = (definition != null);
            if (definition != null)
            {
                // With a layout file, its CONFIG wins and the phrase text is used only when CONFIG
                // is missing. Without one, the phrase text is replaced by
                // AlertConfigColumns.NotConfigured.
                defaultConfig = CyleNia.XML.XmlHelper.Property(
                    CyleNia.XML.XmlHelper.Node(definition, "WINDOW"), "CONFIG", defaultConfig);
            }
            else
            {
                defaultConfig = CyleNia.TIProGUI.SymbolPlus.AlertConfigColumns.NotConfigured;
            }

            // A clipboard link skips the dialog, but the default layout, if found, is still the
            // one restored.
            var clipboardAlertConfig = CollaborationLinkOnClipboard("ALERT_WINDOW");
            if (clipboardAlertConfig != null)
            {
                OpenAlertWindowV2(definition, clipboardAlertConfig);
                return;
            }

            CyleNia.TIProGUI.ModernConfig.ModernConfigWindowWrapper uni =
                new CyleNia.TIProGUI.ModernConfig.ModernConfigWindowWrapper(
                    CyleNia.TIProData.Configuration.ConfigurationType.Alerts, _connectionMaster)
                {
                    InitialConfig = defaultConfig,
                    AllowOkayImmediately = true,
                    IsDefaultStrategy = true,
                    OpenOnStart = !hasDefinition,
                };
            uni.ShowIt();
            if (uni.Canceled)
            {
                return;
            }

            OpenAlertWindowV2(definition, uni.Strategy.MakeConfigString());
        }

        /// <summary>
        /// With a layout definition, the config is written into its WINDOW node and the layout is
        /// restored. Without one, a new AlertWindowV2 with the factory look is opened through
        /// OpenNewWindowV2. The definition node is changed in place.
        /// </summary>
        private void OpenAlertWindowV2(System.Xml.XmlNode definition, string config)
        {
            if (definition != null)
            {
                CyleNia.XML.XmlHelper.SetProperty(
                    CyleNia.XML.XmlHelper.Node(definition, "WINDOW"), "CONFIG", config);
                CyleNia.TIProGUI.GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                _layoutManager.Restore(
                    definition,
                    false,
                    false,
                    CyleNia.TIProGUI.GuiEnvironment.openInDockWindow,
                    _mainDockPanelName,
                    _mainDockPanelTitle,
                    -200,
                    false);
                return;
            }

            System.Windows.Forms.Form wind =
                new CyleNia.TIProGUI.AlertV2.AlertWindowV2(
                    _connectionMaster,
                    CyleNia.TIProGUI.SymbolPlus.AlertConfigColumns.ForANewWindow(config));
            ((CyleNia.TIProGUI.AlertV2.AlertWindowV2)wind).UseFactoryLook();
            OpenNewWindowV2((CyleNia.TIProGUI.AlertV2.DockableWindowV2)wind);
        }

        /// <summary>
        /// Common opener for V2 windows. The global openInDockWindow flag chooses between docking
        /// into the main dock panel and a floating window at the standard opening position.
        /// </summary>
        private void OpenNewWindowV2(CyleNia.TIProGUI.AlertV2.DockableWindowV2 window)
        {
            if (CyleNia.TIProGUI.GuiEnvironment.openInDockWindow)
            {
                window.DockOnOpening(_mainDockPanelName, _mainDockPanelTitle);
            }
            else
            {
                CyleNia.TIProGUI.GuiEnvironment.SetWindowOpeningPosition(window);
                window.Show();
            }
        }

        private void newChartV2ToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewChartV2", _sendManager);

            // The chart window gets null for its second constructor argument.
            OpenNewWindowV2(new CyleNia.TIProGUI.ChartV2.ChartWindowV2(_connectionMaster, null));
        }

        /// <summary>
        /// Top list V2 version of the alert flow, with its own layout file name and clipboard
        /// prefix key. Without a layout file it falls back to a fixed column config string rather
        /// than the phrase text.
        /// </summary>
        private void NewTopListWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewTopListV2", _sendManager);

            var defaultConfig =
                CyleNia.XML.XmlHelper.PropertyForCulture(
                    CyleNia.XML.XmlHelper.Node(
                        CyleNia.XML.XmlHelper.Node(
                            CyleNia.XML.XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"),
                        "NEW_TOPLIST_WINDOW_DEFAULT"), "TEXT", "***");

            var commonFolder = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            System.Xml.XmlNode definition = null;

            foreach (var candidateFile in new[]
            {
                _layoutManager.Directory + "\\DEFAULT_TOPLIST_V2.WTI",
                commonFolder + "DEFAULT_TOPLIST_V2.WTI",
            })
            {
                if (System.IO.File.Exists(candidateFile))
                {
                    definition = _layoutManager.GetXmlFromFile(candidateFile);
                    break;
                }
            }

            bool hasDefinition = (definition != null);
            if (definition != null)
            {
                defaultConfig = CyleNia.XML.XmlHelper.Property(
                    CyleNia.XML.XmlHelper.Node(definition, "WINDOW"), "CONFIG", defaultConfig);
            }
            else
            {
                // Used as the dialog's starting config when no DEFAULT_TOPLIST_V2.WTI exists.
                defaultConfig = "form=1&show0=D_Symbol&show1=Price&show2=FCD&show3=TV&show4=RV&show5=RD&col_ver=1";
            }

            var clipboardTopListConfig = CollaborationLinkOnClipboard("TOPLIST_WINDOW");
            if (clipboardTopListConfig != null)
            {
                OpenTopListWindowV2(definition, clipboardTopListConfig);
                return;
            }

            CyleNia.TIProGUI.ModernConfig.ModernConfigWindowWrapper uni =
                new CyleNia.TIProGUI.ModernConfig.ModernConfigWindowWrapper(
                    CyleNia.TIProData.Configuration.ConfigurationType.TopList, _connectionMaster)
                {
                    InitialConfig = defaultConfig,
                    AllowOkayImmediately = true,
                    IsDefaultStrategy = true,
                    OpenOnStart = !hasDefinition,
                };
            uni.ShowIt();
            if (uni.Canceled)
            {
                return;
            }

            OpenTopListWindowV2(definition, uni.Strategy.MakeConfigString());
        }

        /// <summary>
        /// Watchlist V2 has no config dialog and no clipboard check. A default layout file is
        /// restored as it is; otherwise a fresh WatchlistWindowV2 opens.
        /// </summary>
        private void NewWatchlistWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewWatchlistV2", _sendManager);

            var commonFolder = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            System.Xml.XmlNode definition = null;

            foreach (var candidateFile in new[]
            {
                _layoutManager.Directory + "\\DEFAULT_WATCHLIST_V2.WTI",
                commonFolder + "DEFAULT_WATCHLIST_V2.WTI",
            })
            {
                if (System.IO.File.Exists(candidateFile))
                {
                    definition = _layoutManager.GetXmlFromFile(candidateFile);
                    break;
                }
            }

            if (definition != null)
            {
                CyleNia.TIProGUI.GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                _layoutManager.Restore(
                    definition,
                    false,
                    false,
                    CyleNia.TIProGUI.GuiEnvironment.openInDockWindow,
                    _mainDockPanelName,
                    _mainDockPanelTitle,
                    -200,
                    false);
                return;
            }

            OpenNewWindowV2(new CyleNia.TIProGUI.WatchlistV2.WatchlistWindowV2(_connectionMaster));
        }

        /// <summary>
        /// Same pattern as NewWatchlistWindowV2 with DEFAULT_MARKET_EXPLORER_V2.WTI. The layout is
        /// restored as it is, or a fresh window opens.
        /// </summary>
        private void NewMarketExplorerWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewMarketExplorerV2", _sendManager);

            var commonFolder = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            System.Xml.XmlNode definition = null;

            foreach (var candidateFile in new[]
            {
                _layoutManager.Directory + "\\DEFAULT_MARKET_EXPLORER_V2.WTI",
                commonFolder + "DEFAULT_MARKET_EXPLORER_V2.WTI",
            })
            {
                if (System.IO.File.Exists(candidateFile))
                {
                    definition = _layoutManager.GetXmlFromFile(candidateFile);
                    break;
                }
            }

            if (definition != null)
            {
                CyleNia.TIProGUI.GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                _layoutManager.Restore(
                    definition,
                    false,
                    false,
                    CyleNia.TIProGUI.GuiEnvironment.openInDockWindow,
                    _mainDockPanelName,
                    _mainDockPanelTitle,
                    -200,
                    false);
                return;
            }

            OpenNewWindowV2(
                new CyleNia.TIProGUI.MarketExplorerV2.MarketExplorerWindowV2(_connectionMaster));
        }

        /// <summary>
        /// Top list V2 counterpart of OpenAlertWindowV2. The config either goes into the layout's
        /// WINDOW node before Restore, or is passed straight to a new TopListWindowV2.
        /// </summary>
        private void OpenTopListWindowV2(System.Xml.XmlNode definition, string config)
        {
            if (definition != null)
            {
                CyleNia.XML.XmlHelper.SetProperty(
                    CyleNia.XML.XmlHelper.Node(definition, "WINDOW"), "CONFIG", config);
                CyleNia.TIProGUI.GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                _layoutManager.Restore(
                    definition,
                    false,
                    false,
                    CyleNia.TIProGUI.GuiEnvironment.openInDockWindow,
                    _mainDockPanelName,
                    _mainDockPanelTitle,
                    -200,
                    false);
                return;
            }

            OpenNewWindowV2(
                new CyleNia.TIProGUI.TopListV2.TopListWindowV2(_connectionMaster, config));
        }

        // Shared clipboard-config detector for the new-window menu items.
        private string CollaborationLinkOnClipboard(string windowKind)
        {
            string clipboardContents;
            try
            {
                // Clipboard.GetText can throw, for example when another process holds the
                // clipboard. That is treated as "no link".
                clipboardContents = System.Windows.Forms.Clipboard.GetText();
            }
            catch (System.Exception)
            {
                return null;
            }

            // The prefix lives under GUI_LIB/<windowKind>/CONFIG_PREFIX in the app config; "***"
            // is used when it is missing. Callers pass "ALERT_WINDOW" or "TOPLIST_WINDOW".
            var configPrefix =
                CyleNia.XML.XmlHelper.PropertyForCulture(
                    CyleNia.XML.XmlHelper.Node(
                        CyleNia.XML.XmlHelper.Node(
                            CyleNia.XML.XmlHelper.Node(_appConfig, "GUI_LIB"), windowKind),
                        "CONFIG_PREFIX"), "BASE", "***");

            // Callers take a non-null result as the config to open and null as "no link on the
            // clipboard".
            return CyleNia.TIProGUI.AlertV2.CollaborationLink.ConfigFor(
                clipboardContents, configPrefix);
        }

        /// <summary>
        /// Restores DEFAULT_COMPARECOUNT_V2.WTI when it exists. Otherwise it starts from default
        /// settings, adds the WINDOW node of a legacy file (per-user first), and opens a new
        /// CompareCountWindowV2 with them.
        /// </summary>
        private void NewCompareCountWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewCompareCountV2", _sendManager);

            var commonFolder = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot + "\\" + _appNameInternal + "\\";
            System.Xml.XmlNode definition = null;

            foreach (var candidateFile in new[]
            {
                _layoutManager.Directory + "\\DEFAULT_COMPARECOUNT_V2.WTI",
                commonFolder + "DEFAULT_COMPARECOUNT_V2.WTI",
            })
            {
                if (System.IO.File.Exists(candidateFile))
                {
                    definition = _layoutManager.GetXmlFromFile(candidateFile);
                    break;
                }
            }

            if (definition != null)
            {
                CyleNia.TIProGUI.GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                _layoutManager.Restore(
                    definition,
                    false,
                    false,
                    CyleNia.TIProGUI.GuiEnvironment.openInDockWindow,
                    _mainDockPanelName,
                    _mainDockPanelTitle,
                    -200,
                    false);
                return;
            }

            // Fall back to the settings of a legacy DEFAULT_CompareCount.WTI file.
            var settings = CyleNia.TIProGUI.CompareCountV2.CompareCountSettings.Defaults();
            var perUser = _layoutManager.Directory + "\\" + _compareCountFileName;
            var commonLegacy = commonFolder + _compareCountFileName;
            // Per-user legacy file, else shared legacy file, else null, in which case the defaults
            // are used unchanged.
            var legacyFile = System.IO.File.Exists(perUser) ? perUser
                : System.IO.File.Exists(commonLegacy) ? commonLegacy : null;
            if (legacyFile != null)
            {
                settings.Load(
                    CyleNia.XML.XmlHelper.Node(_layoutManager.GetXmlFromFile(legacyFile), "WINDOW"));
            }

            OpenNewWindowV2(
                new CyleNia.TIProGUI.CompareCountV2.CompareCountWindowV2(_connectionMaster, settings));
        }

        private void NewOddsMakerWindowV2()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase("Main.File.NewOddsMakerV2", _sendManager);

            // Clamps the day count to at least 1, so a server value of 0 or less becomes 1 and 30
            // stays 30.
            int days = System.Math.Max(
                1, CyleNia.TIProGUI.GuiEnvironment.GetGeneralInfo(_sendManager).GetOddsMakerDays());
            var settings =
                CyleNia.TIProGUI.OddsMakerV2.OddsMakerWindowV2.StartingSettings(null, days);

            // Opens with empty strings for the next two constructor arguments and null for the
            // last.
            OpenNewWindowV2(
                new CyleNia.TIProGUI.OddsMakerV2.OddsMakerWindowV2(
                    _connectionMaster, settings, "", "", null));
        }

        /// <summary>
        /// Classic OddsMaker version of NewOddsMakerWindowV2, with its own use-case key and the
        /// same clamp to at least one day.
        /// </summary>
        private void NewOddsMakerClassicWindow()
        {
            CyleNia.TIProGUI.GuiEnvironment.RecordUseCase(
                "Main.StrategyLab.NewOddsMakerClassic", _sendManager);

            int days = System.Math.Max(
                1, CyleNia.TIProGUI.GuiEnvironment.GetGeneralInfo(_sendManager).GetOddsMakerDays());
            var settings =
                CyleNia.TIProGUI.OddsMakerClassic.OddsMakerClassicWindow.StartingSettings(null, days);

            OpenNewWindowV2(
                new CyleNia.TIProGUI.OddsMakerClassic.OddsMakerClassicWindow(
                    _connectionMaster, settings, "", "", null));
        }

        private void NewChosenOddsMakerWindow()
        {
            // The global BeakerOpensOddsMakerClassic flag decides which OddsMaker window this
            // entry opens.
            if (CyleNia.TIProGUI.GuiEnvironment.BeakerOpensOddsMakerClassic)
            {
                NewOddsMakerClassicWindow();
            }
            else
            {
                NewOddsMakerWindowV2();
            }
        }

        /// <summary>
        /// Builds the two v2 AI strategy menu items, wires their clicks, places each one after its
        /// classic item in the New menu, and registers both names with the dock add menu.
        /// </summary>
        private void AddHollyWindowV2Menus()
        {
            var strategyWindowV2 = new System.Windows.Forms.ToolStripMenuItem(
                "Premium AI Strategy Window v2")
            {
                Image = new CyleNia.TIProGUI.WindowIconCache("AI_FORM").MenuImage,
            };
            strategyWindowV2.Click += (s, e) => NewAiStrategyWindowV2();
            var strategyTradesWindowV2 = new System.Windows.Forms.ToolStripMenuItem(
                "Premium AI Strategy Trades Window v2")
            {
                Image = new CyleNia.TIProGUI.WindowIconCache("STRATEGY_TRADES_FORM").MenuImage,
            };
            strategyTradesWindowV2.Click += (s, e) => NewAiTradesWindowV2();
            // Keeps the trades item in _hollyTradesMenuItem so other members can reach it later.
            _hollyTradesMenuItem = strategyTradesWindowV2;

            InsertAfterClassicItem("Premium AI Strategy Window", strategyWindowV2);
            InsertAfterClassicItem("Premium AI Strategy Trades Window", strategyTradesWindowV2);

            // The dock add menu creates the same windows through CreateInDock, using the same
            // creator methods as the menu clicks.
            CyleNia.TIProGUI.DockV2.DockAddMenu.Register(
                "Premium AI Strategy Window v2",
                dock => CreateInDock(dock, NewAiStrategyWindowV2));
            CyleNia.TIProGUI.DockV2.DockAddMenu.Register(
                "Premium AI Strategy Trades Window v2",
                dock => CreateInDock(dock, NewAiTradesWindowV2));
        }

        /// <summary>
        /// Inserts the item right after the first New menu entry whose text matches classicText, or
        /// appends it at the end when none matches.
        /// </summary>
        private void InsertAfterClassicItem(string classicText, System.Windows.Forms.ToolStripMenuItem item)
        {
            var items = newToolStripMenuItem.DropDownItems;
            for (int i = 0; i < items.Count; i++)
            {
                // Removes '&' mnemonic markers and compares exactly but case-insensitively, so
                // "Premium AI &Strategy Window" matches while "Premium AI Strategy Window v2" does
                // not. A null Text counts as empty.
                if (string.Equals((items[i].Text ?? "").Replace("&", ""), classicText,
                    System.StringComparison.OrdinalIgnoreCase))
                {
                    items.Insert(i + 1, item);
                    return;
                }
            }
            // With no classic entry found, the item still appears, at the end of the menu.
            items.Add(item);
        }
    }
}
