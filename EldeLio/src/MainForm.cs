/*
 * Builds the main window's whole start-up state in one long constructor whose order matters. First
 * it layers XML configuration nodes into _appConfig: Common.xml, then any XML files named on the
 * command line or else the product's own configuration file, then Custom4.xml from the data
 * directory. Along the way it turns command-line switches into static flags. It then checks the
 * per-user settings file and copies settings into GuiEnvironment statics. Only after that does it
 * create the connection master, the designer controls, the login, the layout restore rules, the
 * extensions and the timers, since most of those steps read _appConfig, GuiEnvironment.XmlConfig
 * or _userConfigSettings. Most file and extension steps swallow their exceptions, so a missing or
 * broken file only leaves that layer out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;

using CyleNia.XML;
using CyleNia.TIProGUI;
using CyleNia.ServerConnection;

using TIProData = CyleNia.TIProData;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI.Messaging;
using System.Configuration;

namespace EldeLio
{
    public partial class MainForm : Form, CyleNia.TIProGUI.ICultureListener, CyleNia.TIProGUI.IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        public MainForm()
        {
            SupportUploadLogger.Log("MainForm.MainForm — loading Common.xml...");
            // Common.xml is the first configuration layer added to _appConfig. A missing or
            // malformed file lands in the empty catch, and a document that yields no node at index
            // 0 is skipped by the null check, so start-up continues without this layer in either
            // case.
            try
            {
                XmlDocument commonDoc = new XmlDocument();
                commonDoc.Load(ProductIdentity.Current.ConfigFilePath("Common.xml"));
                XmlNode commonConfig = XmlHelper.Node(commonDoc, 0);
                if (commonConfig != null)
                {
                    _appConfig.Add(commonConfig);
                }
            }
            catch { }

            var commandLineArguments = Environment.GetCommandLineArgs();
            // Every argument is tested here, including argument 0, the executable path. A match is
            // a case-insensitive ".XML" anywhere in the text: "layout.xml" and "C:\cfg\MY.XML"
            // both count, and "DEVELOPMENT_MODE" does not. A true result suppresses loading the
            // product's own configuration file further down.
            var commandLineContainsXmlFile =
                commandLineArguments
                .Where(x => x.ToUpperInvariant().Contains(".XML"))
                .Any();

            if (commandLineArguments.Length > 1)
            {
                try
                {
                    SupportUploadLogger.Log("MainForm.MainForm — Checking for commmand line arguments ...");
                    // The loop starts at 1 to skip the executable path, and each argument takes
                    // the first branch whose text it contains. Any argument that is neither a
                    // named switch nor a first-run, while-away, screen or SKIP_INSTANCE_CHECK
                    // switch is treated as an XML file path. A file that fails to load throws to
                    // the single catch around the loop, which ends the loop, so arguments after it
                    // are not examined.
                    for (int i = 1; i < commandLineArguments.Length; i++)
                    {
                        if (commandLineArguments[i].ToUpperInvariant().Contains("DEVELOPMENT_MODE"))
                        {
                            GuiEnvironment.DevelopmentMode = true;
                        }
                        else if (commandLineArguments[i].ToUpperInvariant().Contains("CEFSHARP_DISABLEGPU"))
                        {
                            BrowserManager.CefSharpDisableGPU = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_DISABLEGPU");
                        }
                        else if (commandLineArguments[i].ToUpperInvariant().Contains("CEFSHARP_DISABLED"))
                        {
                            BrowserManager.CefSharpDisabled = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_DISABLED");
                        }
                        else if (commandLineArguments[i].ToUpperInvariant().Contains("CEFSHARP_VERBOSELOGGING"))
                        {
                            GuiEnvironment.CefSharpVerboseLoggingEnabled = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_VERBOSELOGGING");
                        }
                        else if (commandLineArguments[i].ToUpperInvariant().Contains("CEFSHARP_CLEAN"))
                        {
                            BrowserManager.CefSharpCleanOnStartup = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_CLEAN");
                        }
                        else if (!CyleNia.TIProGUI.FirstRunV2.FirstRunSandbox.IsSwitch(commandLineArguments[i])
                                 && !CyleNia.TIProGUI.FirstRunV2.WhileAway.IsSwitch(commandLineArguments[i])
                                 && !CyleNia.TIProGUI.FirstRunV2.FirstRunPlacement.IsScreenSwitch(commandLineArguments[i])
                                 && !commandLineArguments[i].ToUpperInvariant().Contains("SKIP_INSTANCE_CHECK"))
                        {
                            XmlDocument commandLineConfigurationDoc = new XmlDocument();
                            // The argument text is used as the file path as given, so a relative
                            // name resolves against the process's current directory. Each file
                            // that loads adds one more node to _appConfig, in argument order.
                            commandLineConfigurationDoc.Load(commandLineArguments[i]);
                            XmlNode commandLineConfiguration = XmlHelper.Node(commandLineConfigurationDoc, 0);
                            if (commandLineConfiguration != null)
                            {
                                _appConfig.Add(XmlHelper.Node(commandLineConfigurationDoc, 0));
                            }
                        }
                    }
                }
                catch { }
            }

            // A development build of the product runs in development mode without a switch.
            if (ProductIdentity.Current.DevelopmentMode)
            {
                // This runs after the switch loop and before the first-run, while-away and screen
                // checks below, which all receive GuiEnvironment.DevelopmentMode. A development
                // build therefore enables those switches even without DEVELOPMENT_MODE on the
                // command line.
                GuiEnvironment.DevelopmentMode = true;
            }

            // A first-run sandbox data directory, when one is asked for on the command line.
            if (CyleNia.TIProGUI.FirstRunV2.FirstRunSandbox.IsRequested(
                commandLineArguments, GuiEnvironment.DevelopmentMode))
            {
                // Prepare receives the normal data directory, the current time and whether a fresh
                // sandbox was asked for. It returns the sandbox directory, or null when it could
                // not be made.
                _firstRunDataDirectory = CyleNia.TIProGUI.FirstRunV2.FirstRunSandbox.Prepare(
                    GetDataDirectory(), DateTime.Now,
                    CyleNia.TIProGUI.FirstRunV2.FirstRunSandbox.IsFreshRequested(
                        commandLineArguments, GuiEnvironment.DevelopmentMode));
                // The sandbox counts as active only when Prepare returned a path. On a null return
                // the session runs normally, and the log line says so.
                CyleNia.TIProGUI.FirstRunV2.FirstRunSandbox.Active = _firstRunDataDirectory != null;
                SupportUploadLogger.Log("MainForm.MainForm — FIRST_RUN: "
                    + (_firstRunDataDirectory ?? "the sandbox could not be prepared; a normal session"));
            }

            // The while-away recap, from the switch.
            CyleNia.TIProGUI.FirstRunV2.WhileAwayRecap.Forced =
                CyleNia.TIProGUI.FirstRunV2.WhileAway.IsRequested(
                    commandLineArguments, GuiEnvironment.DevelopmentMode);

            // The screen the splash and the main window are pinned to, from the switch.
            CyleNia.TIProGUI.SplashPlacement.PinnedScreen =
                CyleNia.TIProGUI.FirstRunV2.FirstRunPlacement.PinnedScreen(
                    commandLineArguments, GuiEnvironment.DevelopmentMode);


            // Skip XML based configuration files if we found any clues in the
            // command-line that it's there as an option
            if (commandLineContainsXmlFile == false)
            {
                // This layer is loaded only when no argument looked like an XML file. It uses the
                // identity's XmlName when that is non-null and falls back to _applicationXmlFile.
                // Load failures are swallowed like the others.
                SupportUploadLogger.Log("MainForm.MainForm — commandLineContainsXmlFile not found, laoding manually ...");
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // The identity's config file, or this build's own.
                    doc.Load(ProductIdentity.Current.ConfigFilePath(
                        ProductIdentity.Current.XmlName ?? _applicationXmlFile));
                    XmlNode fileConfiguration = XmlHelper.Node(doc, 0);
                    if (fileConfiguration != null)
                    {
                        _appConfig.Add(fileConfiguration);
                    }
                }
                catch { }
            }

            // Check and make sure that our user settings file works
            try
            {
                // Opening the roaming-and-local user configuration parses the per-user settings
                // file. A malformed file raises ConfigurationErrorsException, whose Filename names
                // the file that failed, so the corruption is caught here before ConfigSettings
                // reads from it below.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                SupportUploadLogger.Log("MainForm.MainForm — user settings file is corrupted ...");
                DialogResult dr = MessageBox.Show(
                    "TIPro has detected that your user settings file has become corrupted. This may be due to a crash or improper exiting of the program. TIPro must reset your user settings in order to continue.\n\nClick Yes to reset your user settings and continue.\n\nClick No if you wish to attempt manual repair or to rescue information before proceeding.",
                    "Corrupt user settings!",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Hand
                );

                // Having a corrupted user config is a crippling state for the application , not a retry case.
                if (dr == DialogResult.Yes)
                {
                    try
                    {
                        // Deleting the named file lets start-up continue past the catch with that
                        // settings file removed.
                        File.Delete(ex.Filename);
                    }
                    catch
                    {
                        // If delete fails, tell the user what happened and close.
                        dr = MessageBox.Show($"Unable to delete user settings file {ex.Filename}.\n\n"
                            + "Delete the file manually.\n\n"
                            + "TIPro will close now.",
                            "Unable to delete user settings file!",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Hand
                        );
                        if (dr == DialogResult.OK)
                        {
                            // Kill ends the process at once, so nothing after this point in the
                            // constructor runs and no normal shutdown handling takes place.
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    }
                }
                else
                {
                    // User chose No, possibility for them to fix manually.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }

            // "CyleNia" is used when APP_NAME or its INTERNAL attribute is absent. The same value
            // keys the user settings below and the login vendor id.
            _vendorId = XmlHelper.Property(XmlHelper.Node(_appConfig, "APP_NAME"), "INTERNAL", "CyleNia");
            // _vendorId, which defaults when APP_NAME or INTERNAL is absent, keys both
            // ConfigSettings and the login vendor id. _appNameInternal comes from the identity's
            // data folder, with _vendorId as the fallback. Custom4.xml is loaded only after this,
            // so an APP_NAME inside it does not change either value.
            _appNameInternal = ProductIdentity.Current.DataFolderOr(_vendorId);
            _userConfigSettings = new ConfigSettings(_vendorId);

            // The saved user name is copied into the session only when it is non-empty. With an
            // empty or null name, TIUserSession.UserName keeps whatever value it already had.
            if (!string.IsNullOrEmpty(_userConfigSettings.Username))
            {
                TIUserSession.UserName = _userConfigSettings.Username;
            }

            // ToList copies the saved hashtags into a new list, so later additions to
            // GuiEnvironment.TwitterHashtags go to that list rather than to the settings
            // collection.
            GuiEnvironment.TwitterHashtags = _userConfigSettings.UserHashTags.ToList();
            GuiEnvironment.AppNameInternal = _appNameInternal;
            GuiEnvironment.OPTIMA = _optimaBuild;

            // UpgradeSettings runs only after _userConfigSettings exists, and before any of its
            // values are copied into GuiEnvironment further down.
            UpgradeSettings();

            _layoutManager.Directory = GetDataDirectory();

            SupportUploadLogger.Log("MainForm.MainForm — loading Custom4.xml...");
            try
            {
                XmlDocument doc = new XmlDocument();
                // Custom4.xml is read from the data directory and is the last layer added to
                // _appConfig. The same node is also kept in _customSettings. A missing file is
                // expected to land in the empty catch, leaving _customSettings unchanged.
                doc.Load(GetDataDirectory() + "\\" + "Custom4.xml");

                XmlNode fileConfiguration = XmlHelper.Node(doc, 0);
                if (fileConfiguration != null)
                {
                    _appConfig.Add(XmlHelper.Node(doc, 0));
                    _customSettings = XmlHelper.Node(doc, 0);
                }
            }
            catch { }

            // Set Windows Desktop Configuration

            SupportUploadLogger.Log("MainForm.MainForm — calling SetProcessDpiAwareness...");
            try
            {
                _Process_DPI_Awareness processAwareness = _Process_DPI_Awareness.Process_DPI_Unaware;

                // DPI_AWARENESS_LEVEL VALUE 1 selects system awareness and 2 selects per-monitor
                // awareness. Any other number, including the default 0 used when the node is
                // missing, keeps the process unaware.
                if (XmlHelper.Property(XmlHelper.Node(_appConfig, "DPI_AWARENESS_LEVEL"), "VALUE", 0) == 1)
                {
                    processAwareness = _Process_DPI_Awareness.Process_System_DPI_Aware;
                }
                else if (XmlHelper.Property(XmlHelper.Node(_appConfig, "DPI_AWARENESS_LEVEL"), "VALUE", 0) == 2)
                {
                    processAwareness = _Process_DPI_Awareness.Process_Per_Monitor_DPI_Aware;
                }

                // Once the DPI awareness has been applied at program start, the level
                // configured here is only logged.
                if (StartupDpi.AppliedAtStart)
                {
                    // Windows accepts a process DPI awareness setting only once, so when it was
                    // already applied at program start this branch only logs the level that was
                    // applied beside the one this configuration asks for.
                    SupportUploadLogger.Log(
                        $"MainForm.MainForm — DPI awareness level {StartupDpi.AtStart.Applied} was applied at "
                        + $"program start; the configuration read here asks for {(int)processAwareness}");
                }
                else
                {
                    // The returned status is not checked. Any exception from the call is caught by
                    // the empty handler below, and start-up continues either way.
                    int result = SetProcessDpiAwareness(processAwareness);
                }
            }
            catch { }

            // Both CEF messages are read from the GUI_LIB section. The built-in English text is
            // used when the node or its VALUE attribute is absent.
            GuiEnvironment.CefSharpInitializedFailedErrorMessage = XmlHelper.Property(
                XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "CEF_SHARP_INITIALIZED_FAILED_ERROR_MESSAGE"),
                "VALUE",
                "We've detected a compatibility issue with certain graphical features, core functionality will be available, certain features have been disabled. Please reach out to our support team if you have any questions."
            );

            GuiEnvironment.CefSharpFeatureNotAvailableMessage = XmlHelper.Property(
                XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "CEF_SHARP_FEATURE_NOT_AVAILABLE_MESSAGE"),
                "VALUE",
                "We've detected a compatibility issue with certain graphical features, core functionality as available, but this feature is not available. Please reach out to our support team if you have any questions."
            );

            // GUI_LIB becomes GuiEnvironment.XmlConfig. Every later lookup through XmlConfig, such
            // as SIMPLE_FORMATTING, MSEC_BETWEEN_SURFS and MAX_LIMIT_ALERTS, is therefore a child
            // of GUI_LIB rather than of the configuration root.
            GuiEnvironment.XmlConfig = XmlHelper.Node(_appConfig, "GUI_LIB");

            SupportUploadLogger.Log($"MainForm.MainForm — calling BrowserManager.InitializeChromium (DisableGPU={BrowserManager.CefSharpDisableGPU}, Disabled={BrowserManager.CefSharpDisabled})...");
            // All of the browser command-line flags, the DPI setting and the GUI_LIB messages are
            // in place before the browser engine is initialised, and the pre-warm browser further
            // down is requested only after this call.
            BrowserManager.InitializeChromium();



            GuiEnvironment.WarnOnPrivateListMessage = DEFAULT_PRIVATE_LIST_WARNING_MESSAGE;
            // Simple formatting turns on only when VALUE is exactly "YES", and the comparison is
            // case-sensitive. A missing node gives "NO", and a value of "yes" also leaves it off.
            GuiEnvironment.SimpleFormatting = (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "SIMPLE_FORMATTING"), "VALUE", "NO") == "YES");

            //Process the app config
            GuiEnvironment.AppConfig = _appConfig;

            // The hashtag sits three levels down, at SOCIAL_NETWORKING, then PHRASES, then
            // TWITTER_HASH, and is read from TEXT. An empty or whitespace-only value is not added
            // to the defaults.
            string hashTag = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "SOCIAL_NETWORKING"), "PHRASES"), "TWITTER_HASH"), "TEXT", "");
            if (!string.IsNullOrWhiteSpace(hashTag))
            {
                GuiEnvironment.DefaultHashtags.Add(hashTag);
            }

            // Get Windows Information
            WindowsVersion();

            // _lightSpeedEnabled decides whether the normal auto-login block below runs at all,
            // and it is also passed to the tick panel after login.
            _lightSpeedEnabled = Lightspeed.Enabled(_appConfig);
            _lightSpeedAccessToken = _userConfigSettings.LightspeedAccessToken;
            _lsUsername = _userConfigSettings.LightspeedUserName;
            _lsPassword = _userConfigSettings.LightspeedPassword;
            _lightSpeedAccessTokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;

            SupportUploadLogger.Log("MainForm.MainForm — calling LoadTimeZone() ...");
            LoadTimeZone();
            // Each URL keeps its current value as the default, so these fields change only when
            // EXCHANGES_URL or CREDENTIALS_URL is present in the configuration.
            EXCHANGES = XmlHelper.Property(XmlHelper.Node(_appConfig, "EXCHANGES_URL"), "VALUE", EXCHANGES);
            CREDENTIALS = XmlHelper.Property(XmlHelper.Node(_appConfig, "CREDENTIALS_URL"), "VALUE", CREDENTIALS);

            // The SOCKS proxy settings are static on TcpIpConnection and are set before the
            // ConnectionMaster is created, so the first connection can use them.
            TcpIpConnection.SocksUsername = _userConfigSettings.SocksUserName;
            TcpIpConnection.SocksPassword = _userConfigSettings.SocksPassword;

            TcpIpConnection.SocksAddress = _userConfigSettings.SocksHost;
            TcpIpConnection.SocksPort = _userConfigSettings.SocksPort;
            TcpIpConnection.SetSocksVersion(_userConfigSettings.SocksVersion);

            SupportUploadLogger.Log("MainForm.MainForm — creating ConnectionMaster...");
            // The connection master is registered with GuiEnvironment under the empty key, and the
            // login manager gets _vendorId first. UpgradeInfo shares its SendManager, and when new
            // version information arrives it calls CheckVersionNow.
            _connectionMaster = new ConnectionMaster();
            _connectionMaster.LoginManager.VendorId = _vendorId;
            GuiEnvironment.Add("", _connectionMaster);
            _connectionMaster.PingManager.PingUpdate += new PingUpdate(PingManager_PingUpdate);
            _upgradeInfo = new UpgradeInfo(this, _connectionMaster.SendManager, _appConfig);
            _upgradeInfo.NewInfoAvailable += new Action(CheckVersionNow);
            SupportUploadLogger.Log("MainForm.MainForm — calling InitializeComponent...");
            // The designer controls exist only from this call on, which is why every menu and
            // panel access, such as menuStrip1, the mute item and tickPanel, comes after it.
            InitializeComponent();

            menuStrip1.CanOverflow = true;

            // The classic Welcome Screen is not in the New menu; Welcome Screen v2 is the
            // one to open.
            welcomeScreenToolStripMenuItem.Visible = false;
            SupportUploadLogger.Log("MainForm.MainForm - the classic Welcome Screen is not in the New menu (Alex, 2026-10-26); Welcome Screen v2 is the one to open");
            if (_optimaBuild)
            {
                welcomeScreenToolStripMenuItem.Visible = false;
                toolStripSeparator2.Visible = false;
            }

            if (!IsHandleCreated)
            {
                SupportUploadLogger.Log("MainForm.MainForm — Handle not found, calling CreateHandle() ...");
                // Creating the handle now, before the form is shown, lets BeginInvoke on this form
                // work, as in the layout conversion handler below, and lets controls be added to a
                // form that has a window.
                CreateHandle();
            }

            GuiEnvironment.MuteSounds = _userConfigSettings.MuteSounds;

            if (GuiEnvironment.MuteSounds)
            {
                muteSoundMenuItem.Image = global::EldeLio.Properties.Resources.speaker_mute;
            }
            else
            {
                muteSoundMenuItem.Image = global::EldeLio.Properties.Resources.speaker;
            }

            // These are the surfing defaults: 9000 milliseconds between surfs and 3 items per
            // window, used when the GUI_LIB children are missing. UpdateSurfingStatus is published
            // as a delegate and then called once with false and 0 to set the initial status.
            GuiEnvironment.timeBetweenSurfs = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "MSEC_BETWEEN_SURFS"), "VALUE", 9000);
            GuiEnvironment.surfingItemsPerWindow = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "SURFING_ITEMS_PER_WINDOW"), "VALUE", 3);
            CyleNia.TIProGUI.Surfer.SurfManager.Instance().Enabled = _userConfigSettings.SurfingEnabled;
            GuiEnvironment.UpdateSurfingStatus = UpdateSurfingStatus;
            UpdateSurfingStatus(false, 0);

            // When Play turns Idea Surfing v2 on, surfing is saved as enabled.
            CyleNia.TIProGUI.IdeaSurfV2.IdeaSurfer.Instance.TurnedOnByPlay +=
                () => _userConfigSettings.SurfingEnabled = true;

            // Idea Surfing v2 is reachable from the Tools menu, beside the v1 checkbox.
            toolsToolStripMenuItem.DropDownItems.Add(
                new ToolStripMenuItem("Idea Surfing…", null, (_, __) =>
                    CyleNia.TIProGUI.IdeaSurfV2.IdeaSurfWindow.Open(this)));

            GuiEnvironment.WebLinkSettings = _userConfigSettings.WebLinkSettings;
            GuiEnvironment.LimitAlertAfterHours = _userConfigSettings.LimitAlertAfterHours;
            GuiEnvironment.WarnOnPrivateList = _userConfigSettings.WarnOnPrivateList;
            bool layoutV2Applied = _userConfigSettings.OpenClassicWindowsAsV2DefaultApplied;
            // StartUpSetting receives the saved choice and, by reference, the applied flag. It
            // returns the value in effect for this session, and whatever it leaves in
            // layoutV2Applied is written back below.
            GuiEnvironment.OpenClassicWindowsAsV2 = CyleNia.TIProGUI.LayoutConversion.LayoutV2Option
                .StartUpSetting(_userConfigSettings.OpenClassicWindowsAsV2, ref layoutV2Applied);
            // Persisted even when the value is what it was, so a user's own choice made
            // before this default existed is not repeated at every start-up for ever.
            _userConfigSettings.OpenClassicWindowsAsV2DefaultApplied = layoutV2Applied;
            GuiEnvironment.ShowLayoutConversionSummary = _userConfigSettings.ShowLayoutConversionSummary;
            GuiEnvironment.BeakerOpensOddsMakerClassic = _userConfigSettings.BeakerOpensOddsMakerClassic;
            GuiEnvironment.RecentSymbolLists = _userConfigSettings.RecentSymbolLists;
            GuiEnvironment.UseLastForPlCalculation = _userConfigSettings.UseLastForPlCalculation;
            GuiEnvironment.LiveQuotesInLists = _userConfigSettings.LiveQuotesInLists;

            GuiEnvironment.DefaultIcon.SetIcon(this, true);

            GuiEnvironment.ExcludedNewsSources = SetExcludedNewsSources();

            accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(
                XmlHelper.Node(
                    XmlHelper.Node(
                        XmlHelper.Node(_appConfig, "ACCOUNT_MENU"),
                        "PHRASES"
                    ),
                    "STATUS_NOT_CONNECTED"
                ),
                "TEXT", "***");
            accountStatusToolStripMenuItem.ForeColor = Color.Red;
            accountExpirationToolStripMenuItem.Visible = false;

            // The tick panel is undocked, anchored on all four sides and placed in cell column 0,
            // row 0 of tableLayoutPanel1, so it stretches with that cell.
            tickPanel.Dock = DockStyle.None;
            tickPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            tickPanel.Margin = new Padding(0);
            tableLayoutPanel1.Controls.Add(tickPanel, 0, 0);
            // The status item was set to red just above, so this always reports false at this
            // point. The good state is set later by the account status handler.
            tickPanel.SetCurrentAccountStatusIsGood(accountStatusToolStripMenuItem.ForeColor == Color.Green);

            _connectionMaster.LoginManager.AccountStatusUpdate += new AccountStatusUpdate(_LoginManager_AccountStatus);
            _connectionMaster.LoginManager.UserNotificationsUpdate += new UserNotificationsUpdate(UserNotificationsHandler);

            SupportUploadLogger.Log("MainForm.MainForm — calling FindSavedConnection() ...");
            _connectionHelper = new ConnectionHelper(_userConfigSettings, _appConfig);
            // The saved connection choice becomes the factory before any login is attempted, so
            // auto-login below connects through it.
            _connectionMaster.ConnectionBase.ConnectionFactory = _connectionHelper.FindSavedConnection();

            // The workaround is to create a browser so that the size of the MainForm is set to a size that can Paint the large embedded subviews.
            // The pre-warm browser is removed again by a temporary timer.
            SupportUploadLogger.Log("MainForm.MainForm — creating 4K workaround pre-init browser...");
            // The pre-warm browser is added only when the browser manager returns a valid browser.
            // If it is not valid, there is no handler, no timer and no control to remove later.
            _webBrowser = BrowserManager.RequestChromiumWebBrowser("about:blank");

            if (ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser))
            {
                // this causes the App to pre-warm appropriately for the full width of the 3840x2160 monitor
                Controls.Add(_webBrowser);

                _webBrowser.IsBrowserInitializedChanged += OnIsBrowserInitializedChanged;

                // Create Temporary timer to Remove Pre-warm WebBrowser control
                CreateWebBrowserTimer();
            }
            // End of the 4K size hack.

            // Persist the user's theme pick.
            CyleNia.TIProGUI.ModernTheme.ModernThemeService.Persist(
                new CyleNia.TIProGUI.ModernTheme.UserThemeStore());

            // Record today in the day streak.
            CyleNia.TIProGUI.ExitDialogV2.DayStreak.RecordToday();

            // The whole login block is skipped when _lightSpeedEnabled is true.
            // ConfigWindow.PreloadImages runs whether or not auto-login succeeds.
            if (_lightSpeedEnabled == false)
            {
                loginWithStatus = LoginWindow.getLoginWithApp();
                SupportUploadLogger.Log($"MainForm.MainForm — calling LoginWindow.AutoLogin (loginWithStatus={loginWithStatus})...");

                // VALIDATE AUTOLOGIN SUCCESS
                bool _autoLoginFailed = !LoginWindow.AutoLogin(_connectionMaster, _userConfigSettings);
                ConfigWindow.PreloadImages(_connectionMaster);

                // The login window opens here only for a failed auto-login with the TIPRO login
                // type. Every other case goes to the switch: TIPRO sets the marketing query, for a
                // user "jdoe" giving "?username=jdoe&"; NONE shows the login window; TWITTER does
                // nothing. A failed auto-login with NONE therefore still shows the login window.
                if (_autoLoginFailed && loginWithStatus == Logins.TIPRO)
                {
                    SupportUploadLogger.Log("MainForm.MainForm — calling openLoginWindow() ...");
                    openLoginWindow(_badCredentials, "", true);
                }
                else
                {
                    switch (loginWithStatus)
                    {
                        case Logins.TWITTER:
                            break;

                        case Logins.TIPRO:
                            GuiEnvironment.UserMarketingData = "?username=" + _userConfigSettings.Username + "&";
                            break;

                        case Logins.NONE:
                            ShowLoginWindow();
                            break;
                    }
                }
            }

            SupportUploadLogger.Log("MainForm.MainForm — Initialize tickPanel connection ...");
            // The tick panel gets its connection only after the login attempt above, and is told
            // afterwards whether _lightSpeedEnabled is set.
            tickPanel.InitializeConnection(_connectionMaster);
            tickPanel.MouseDoubleClick += new MouseEventHandler(tickPanel_MouseDoubleClick);

            tickPanel.setLightSpeedStatus(_lightSpeedEnabled);
            SetAiPositionSizingSettings();
            SetMMPositionSizingSettings();

            SupportUploadLogger.Log("MainForm.MainForm — creating Options dialog...");
            // Options is built from the connection master, the connection helper, the settings and
            // the upgrade info, all of which must already exist at this point.
            _optionsDialog = new Options(_connectionMaster, _connectionHelper, _userConfigSettings, _upgradeInfo);
            SupportUploadLogger.Log("MainForm.MainForm — creating SymbolListsCacheManager and SymbolListForm...");
            _symbolListsCacheManager = GuiEnvironment.GetSymbolListsCacheManager(_connectionMaster);
            Controls.Add(_symbolListsCacheManager);
            // The restore and save rules registered for "SYMBOL_LIST_WINDOW" further down use
            // GuiEnvironment.symbolListForm, so this call has to stay ahead of them.
            CreateSymbolListForm();

            // MAX_LIMIT_ALERTS is read under GUI_LIB and defaults to 500 when missing.
            GuiEnvironment.MaxLimitAlerts = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "MAX_LIMIT_ALERTS"), "VALUE", 500);
            GuiEnvironment.OnDefaultTradeSizeUpdated = OnDefaultTradeSizeUpdated;
            SupportUploadLogger.Log("MainForm.MainForm — initializing chart global settings and registering layouts...");
            ChartGlobalSettings.Initialize();

            // Each RegisterLayout call makes one window type known to the layout system. These
            // registrations precede the layout manager's own restore rules and the splash screen.
            AlertForm.RegisterLayout();
            CyleNia.TIProGUI.AlertV2.AlertWindowV2.RegisterLayout();
            CyleNia.TIProGUI.ChartV2.ChartWindowV2.RegisterLayout();
            CyleNia.TIProGUI.TopListV2.TopListWindowV2.RegisterLayout();
            CyleNia.TIProGUI.WatchlistV2.WatchlistWindowV2.RegisterLayout();
            CyleNia.TIProGUI.MarketExplorerV2.MarketExplorerWindowV2.RegisterLayout();
            CyleNia.TIProGUI.EocV2.EocWindowV2.RegisterLayout();
            CyleNia.TIProGUI.CompareCountV2.CompareCountWindowV2.RegisterLayout();
            CyleNia.TIProGUI.OddsMakerV2.OddsMakerWindowV2.RegisterLayout();
            CyleNia.TIProGUI.OddsMakerClassic.OddsMakerClassicWindow.RegisterLayout();
            CyleNia.TIProGUI.HollyV2.AiTradesWindowV2.RegisterLayout();
            CyleNia.TIProGUI.HollyV2.AiStrategyWindowV2.RegisterLayout();
            // The Holly v2 windows are handed the openers of the windows they call.
            CyleNia.TIProGUI.HollyV2.HollyWindows.OpenCompareCount = () => NewCompareCountWindowV2();
            CyleNia.TIProGUI.HollyV2.HollyWindows.OpenTrades = strategy => OpenAiTradesWindowV2(strategy);
            CyleNia.TIProGUI.HollyV2.HollyWindows.OpenSignals = () => NewAiTradesWindowV2();
            CyleNia.TIProGUI.Messaging.Holly.HollyMessageSource.Register(_connectionMaster, this);
            // Every member of the wiring is a lambda, so values such as the plan, the user and the
            // server promotions are read when the message center asks for them, not now. The plan
            // uses the account status at that moment. OpenPlans falls back to the plain marketing
            // link when LinkFor returns null.
            MessageCenter.Start(new MessageCenter.Wiring
            {
                Main = this,
                Plan = () => MessagePlans.Current(
                    _connectionMaster.LoginManager.AccountStatus == TIProData.AccountStatus.AVAILABLE,
                    GuiEnvironment.Authorizations,
                    Environment.GetCommandLineArgs(),
                    GuiEnvironment.DevelopmentMode),
                User = () => _connectionMaster.LoginManager.Username,
                // Per data folder.
                DataDirectory = () => GuiEnvironment.DataDirectory,
                // The promotions setting lives in the global settings the server sends.
                ServerPromotions = () => XmlHelper.Select(
                    XmlHelper.Node(GuiEnvironment.GlobalSettings, "IN_APP_PROMOTIONS")),
                OpenPlans = () => System.Diagnostics.Process.Start(
                    CyleNia.TIProGUI.HollyV2.HollyAccessRules.LinkFor(CyleNia.TIProGUI.HollyV2.HollyAccess.PremiumRbi, GuiEnvironment.MarketingLink, GuiEnvironment.UserMarketingData)
                    ?? GuiEnvironment.MarketingLink)
            });

            // The end-of-day feature receives the opener for new top list windows as a lambda, so
            // those windows open through OpenNewWindowV2 like the others. It is started with the
            // result of DataFolderMade.
            _endOfDay = new CyleNia.TIProGUI.EndOfDayV2.EndOfDay(_connectionMaster, this,
                config => OpenNewWindowV2(new CyleNia.TIProGUI.TopListV2.TopListWindowV2(_connectionMaster, config)));
            _endOfDay.Start(DataFolderMade());
            CyleNia.TIProGUI.SymbolListEditorV2.SymbolListEditorWindowV2.RegisterLayout();
            CyleNia.TIProGUI.FormulaEditorV2.FormulaEditorWindowV2.RegisterLayout();
            CyleNia.TIProGUI.AssistantV2.AssistantWindowV2.RegisterLayout();
            // The window a tutorial or the assistant builds opens where the others do.
            CyleNia.TIProGUI.AssistantV2.AssistantWindowV2.OpenSetup = (kind, config, floating) =>
            {
                // TopList builds a top list window. Every other kind builds an alert window.
                CyleNia.TIProGUI.AlertV2.DockableWindowV2 window = kind == TIProData.Configuration.ConfigurationType.TopList
                    ? (CyleNia.TIProGUI.AlertV2.DockableWindowV2)new CyleNia.TIProGUI.TopListV2.TopListWindowV2(_connectionMaster, config)
                    : new CyleNia.TIProGUI.AlertV2.AlertWindowV2(_connectionMaster, config);
                // A floating window is positioned by GuiEnvironment and shown on its own, while
                // any other window goes through OpenNewWindowV2. In both cases the assistant is
                // then told which window was opened.
                if (floating)
                {
                    GuiEnvironment.SetWindowOpeningPosition(window, null);
                    window.Show();
                }
                else
                    OpenNewWindowV2(window);
                CyleNia.TIProGUI.AssistantV2.AssistantWindowV2.AnnounceSetupWindow(window);
            };
            // The strategy picks feed's address comes from the server's global settings,
            // or else from the New menu's phrases.
            CyleNia.TIProGUI.ModernConfig.StrategyPicksFeed.Address = () =>
            {
                // The server's STRATEGY_PICKS URL is tried first, and an empty value falls back to
                // the NEW_MENU phrase. When both are missing the address is "". The lookup runs on
                // each call, so global settings that arrive later are picked up.
                string url = XmlHelper.Property(XmlHelper.Node(
                    XmlHelper.Node(GuiEnvironment.GlobalSettings, "STRATEGY_PICKS"), "URL"), "VALUE", "");
                return url != "" ? url
                    : XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(
                        XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "STRATEGY_PICKS"), "TEXT", "");
            };

            // The address the feed is published to.
            CyleNia.TIProGUI.ModernConfig.StrategyPicksFeed.PublishAddress = () =>
                XmlHelper.Property(XmlHelper.Node(
                    XmlHelper.Node(GuiEnvironment.GlobalSettings, "STRATEGY_PICKS"), "PUBLISH_URL"),
                    "VALUE", "");

            // The feed's writers are named by user name.
            CyleNia.TIProGUI.ModernConfig.StrategyPicks.CurrentUser = () => _connectionMaster?.LoginManager?.Username;
            CyleNia.TIProGUI.ModernConfig.StrategyPicks.Publishers = () => CyleNia.TIProGUI.ModernConfig.StrategyPicks.NamesIn(
                XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(
                    GuiEnvironment.GlobalSettings, "STRATEGY_PICKS"), "PUBLISHERS"), "VALUE", ""));
            // The opener table is keyed by the strings "toplist" and "alert", and each entry
            // builds the matching v2 window from the pick's configuration.
            CyleNia.TIProGUI.ModernConfig.StrategyPicks.Openers["toplist"] =
                pick => OpenNewWindowV2(new CyleNia.TIProGUI.TopListV2.TopListWindowV2(_connectionMaster, pick.Config));
            CyleNia.TIProGUI.ModernConfig.StrategyPicks.Openers["alert"] =
                pick => OpenNewWindowV2(new CyleNia.TIProGUI.AlertV2.AlertWindowV2(_connectionMaster, pick.Config));
            // The toast shows the first pick and the number of others. Three picks show picks[0]
            // with a count of 2. The handler reads picks[0], so it relies on Arrived delivering a
            // non-empty list.
            CyleNia.TIProGUI.ModernConfig.StrategyPicksFeed.Arrived += picks =>
                CyleNia.TIProGUI.ModernConfig.StrategyPickToast.Show(picks[0], picks.Count - 1, this);


            // Multi-strategy v2.
            CyleNia.TIProGUI.MultiStrategyV2.MultiStrategyWindowV2.RegisterLayout();
            CyleNia.TIProGUI.MultiStrategyV2.MsSendToBank.OpenNewWindow = candidates =>
            {
                // Candidates are added before the window is opened, and the window is returned to
                // the caller so it can keep using it.
                var window = new CyleNia.TIProGUI.MultiStrategyV2.MultiStrategyWindowV2(_connectionMaster);
                window.AddCandidates(candidates);
                OpenNewWindowV2(window);
                return window;
            };
            CyleNia.TIProGUI.PriceAlertsV2.PriceAlertsWindowV2.RegisterLayout();
            TopListForm.RegisterLayout();
            CyleNia.TIProGUI.MultiStrategy.RegisterLayout();

            // The v2 window items go on the modern configuration preview menu too.
            AddModernConfigPreviewMenus();

            // The layout conversion summary card, shown on the UI thread after each
            // conversion while the option is on.
            CyleNia.TIProGUI.LayoutConversion.LayoutV2Option.Converted += report =>
            {
                // The handler returns at once when the summary option is off or the form is
                // disposed. Otherwise BeginInvoke posts the card to the UI thread. An exception
                // while showing the card is logged inside the posted delegate, so it does not
                // escape on the UI thread.
                if (!GuiEnvironment.ShowLayoutConversionSummary || IsDisposed)
                    return;
                BeginInvoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    try
                    {
                        CyleNia.TIProGUI.LayoutConversion.LayoutConversionCardWindow.ShowReport(report, this);
                    }
                    catch (System.Exception ex)
                    {
                        SupportUploadLogger.Log("LayoutV2 - the summary card could not be shown: " + ex.GetType().Name + ": " + ex.Message);
                    }
                });
            };

            // The v2 toolbar, with its start-up settings read from the configuration.
            _toolbarV2 = CyleNia.TIProGUI.ToolbarV2.ToolbarV2Host.Attach(
                this, menuStrip1, toolsToolStripMenuItem,
                new CyleNia.TIProGUI.ToolbarV2.UserToolbarChoice(),
                CyleNia.TIProGUI.ToolbarV2.ToolbarStartup.From(
                    XmlHelper.Select(XmlHelper.Node(_appConfig, "TOOLBAR_V2"))),
                saveBoundsOnClose: true);
            // The toolbar obtains the snap bounds through this lambda, which calls
            // formSnapper1.PublishBounds whenever the toolbar needs them.
            _toolbarV2.SnapBoundsPublisher = () => formSnapper1.PublishBounds();

            OddsMakerResults.RegisterLayout();
            CompareCount.RegisterLayout();
            WebLink.RegisterLayout();
            WelcomeScreen.RegisterLayout();
            ChannelBarForm.RegisterLayout();
            CyleNia.TIProGUI.ChannelBarV2.ChannelBarWindowV2.RegisterLayout();
            CyleNia.TIProGUI.WelcomeV2.WelcomeWindowV2.RegisterLayout();
            Charts.RegisterLayout();
            CyleNia.TIProGUI.LimitAlerts.LimitAlertsGrid.RegisterLayout();
            CyleNia.TIProGUI.LimitAlerts.LimitAlertsForm.RegisterLayout();
            CyleNia.TIProGUI.EnhancedSingleStockWindow.EnhancedSingleStockDockWindow.RegisterLayout();
            CyleNia.TIProGUI.SingleStockV2.SingleStockWindowV2.RegisterLayout();
            CyleNia.TIProGUI.RealTimeStockRace.RealTimeStockRaceForm.RegisterLayout();
            CyleNia.TIProGUI.RealTimeStockRace.NextGen.NextGenRaceWindow.RegisterLayout();
            CyleNia.TIProGUI.AIAssistant.AIAssistantForm.RegisterLayout();

            // Restore rules are keyed by form type, while SpecialSaveLayout is an event, so each
            // += adds another saver. This form, the symbol list window and the external links all
            // contribute to one saved layout.
            _layoutManager.AddRestoreRule(FORM_TYPE, this.RestoreLayout);
            _layoutManager.SpecialSaveLayout += new SaveLayout(this.SaveLayout);

            // Symbol List Window
            // Registered using "SYMBOL_LIST_WINDOW" for the restore rule key.
            _layoutManager.AddRestoreRule("SYMBOL_LIST_WINDOW", new RestoreLayout(GuiEnvironment.symbolListForm.RestoreLayout));
            _layoutManager.SpecialSaveLayout += new SaveLayout(GuiEnvironment.symbolListForm.SaveLayout);
            _layoutManager.LayoutRestoreComplete += new LayoutRestoreCompleteHandler(_layoutManager_LayoutRestoreComplete);
            SupportUploadLogger.Log("MainForm.MainForm — done chart global settings and registering layouts...");

            // Process the ExternalLinks
            GuiEnvironment.externalLinking = new ExternalLinking(_appConfig);
            GuiEnvironment.externalLinking.ExternalLinksFromXml(_userConfigSettings.ExternalLinks);
            GuiEnvironment.QuoteFeedManager = new QuoteFeedManager();
            // The market-data client is created at the first layout restore or sign-in, against the
            // broker services named in the global settings; before those have arrived it is not
            // created, and LoadGlobalSettings creates it for a sign-in that came first.
            GuiEnvironment.MarketDataClientCreator = () => { if (GuiEnvironment.ReceivedGlobalSettings) DalneVia.Clients.MarketData.MarketDataClient.Create(
                XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKER_SERVICES"), "SERVICE_ENDPOINT"), "broker-services.example"),
                XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKER_SERVICES"), "TARGET_GROUP"), ""),
                "", 0, 0, GuiEnvironment.DevelopmentMode, GuiEnvironment.DevelopmentMode); };

            // Show Splash screen
            SupportUploadLogger.Log("MainForm.MainForm — showing splash screen...");
            // The splash screen is given the SPLASH_SCREEN section and the placement layout file.
            // It is created after the layout restore rules above are registered.
            Splash.CreateAndShow(XmlHelper.Node(_appConfig, "SPLASH_SCREEN"), PlacementLayoutFile());
            _layoutManager.AddRestoreRule(ExternalLinking.FORM_TYPE, GuiEnvironment.externalLinking.RestoreLayout);
            _layoutManager.SpecialSaveLayout += new SaveLayout(GuiEnvironment.externalLinking.SaveLayout);

            //Process the language codes
            foreach (XmlElement language in XmlHelper.Enum(XmlHelper.Node(_appConfig, "LANGUAGES")))
            {
                string user = XmlHelper.Property(language, "USER", null);
                string intern = XmlHelper.Property(language, "INTERNAL", null);

                // A language needs both USER and INTERNAL to get a menu item. Inserting at the
                // current count keeps configuration order ahead of the designer's fixed items:
                // with two languages, the first goes to index 0 and the second to index 1. Each
                // item maps to its internal code.
                if (user != null && (intern != null))
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(user);
                    menuItem.Click += LanguageToolStripMenuItem_Click;
                    languageToolStripMenuItem.DropDown.Items.Insert(_languageMenuItems.Count, menuItem);
                    _languageMenuItems[menuItem] = intern;
                }
            }

            // The language menu and its separator are hidden even though items were added, and the
            // language is then set to "en" whatever the configuration lists.
            languageToolStripMenuItem.Visible = false;
            languageToolStripSeparator.Visible = false;

            try
            {
                SetLanguage("en");
                SupportUploadLogger.Log("MainForm.MainForm — done SetLanguage...");
            }
            catch { }

            SetOddsMakerSettings();
            SupportUploadLogger.Log("MainForm.MainForm — done SetOddsMakerSettings...");

            // Add Common Symbol Lists to AppConfig
            SetCommonSymbolListCodes();
            SupportUploadLogger.Log("MainForm.MainForm — done SetCommonSymbolListCodes...");

            GuiEnvironment.OddsMakerColumnConfigType = _userConfigSettings.OddsMakerColumnConfigType;
            CultureChanged();
            SetDefaultChartSettings();

            // The demo flags are taken from the login manager's state at this moment, after the
            // login attempt above.
            Charts.InDemoMode = (_connectionMaster.LoginManager.IsDemo);
            CyleNia.TIProGUI.LimitAlerts.LimitAlertsForm.inDemoMode = (_connectionMaster.LoginManager.IsDemo);

            SupportUploadLogger.Log("MainForm.MainForm — loading extensions...");
            // Load and Initialize Extensions
            ExtensionHelper extensionHelper = new ExtensionHelper(this, GuiEnvironment.DevelopmentMode);
            IList<IMainInit> mis = extensionHelper.GetExtensions<IMainInit>();

            foreach (IMainInit mi in mis)
            {
                try
                {
                    SupportUploadLogger.Log($"MainForm.MainForm — calling MainInit for {mi.GetType().FullName}...");
                    _extensionBeingInitialized = mi.GetType().Assembly.GetName().Name;
                    mi.MainInit();
                }
                catch (Exception ex)
                {
                    string x = ex.ToString();
                }
                finally
                {
                    _extensionBeingInitialized = null;
                }
            }

            SupportUploadLogger.Log("MainForm.MainForm — all extensions initialized");

            // Now that the extensions have been initialized, add their v2 windows to the menus.
            try
            {
                // The v2 menus are added only after every extension has been initialised. Each
                // group sits in its own try block, so a failure in one group is logged without
                // skipping the other.
                AddEocWindowV2Menus();
            }
            catch (System.Exception menuEocEx)
            {
                SupportUploadLogger.Log("MainForm.MainForm - the Premium RBI and GBI v2 menu items could not be added: " + menuEocEx.Message);
            }

            try
            {
                AddHollyWindowV2Menus();
            }
            catch (System.Exception menuHollyEx)
            {
                SupportUploadLogger.Log("MainForm.MainForm — the Holly v2 menu items could not be added: " + menuHollyEx.Message);
            }

            // RowDataExtensions loading
            try
            {
                // A failure while loading row data extensions ends the loop, so any extensions not
                // yet added stay out of GuiEnvironment.RowDataExtensions.
                IList<IRowDataExtension> rowDataExtensions = extensionHelper.GetExtensions<IRowDataExtension>();
                foreach (IRowDataExtension rde in rowDataExtensions)
                {
                    GuiEnvironment.RowDataExtensions.Add(rde);
                }
            }
            catch (Exception ex)
            {
                string trysaveme = ex.ToString();
            }


            // GET_USER_CHANNELS
            SupportUploadLogger.Log("MainForm.MainForm — calling GetUserChannelsFromServer...");
            GetUserChannelsFromServer();

            // The default layout file sits in the data directory under the fixed name
            // DEFAULT_LAYOUT.LTI.
            _defaultLayout = GetDataDirectory() + "\\" + "DEFAULT_LAYOUT.LTI";
            _phrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES");
            // _mainName keeps the designer title before any disclaimer is appended. In demo mode
            // the account menu's DISCLAIMER phrase is appended, saving to the cloud is disabled
            // and loading from the cloud stays enabled.
            _mainName = Text;
            StringBuilder title = new StringBuilder();
            title.Append(_mainName);

            if (_connectionMaster.LoginManager.IsDemo)
            {
                title.Append(XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "DISCLAIMER"), "TEXT", "***"));
                saveToCloudToolStripMenuItem.Enabled = false;
                loadFromCloudToolStripMenuItem.Enabled = true;
            }
            Text = title.ToString();



            SupportUploadLogger.Log("MainForm.MainForm — calling RequestVersionInfo...");
            RequestVersionInfo();
            HiddenForm form = new HiddenForm(this);
            form.Visible = true;
            _optionsDialog.setGridLines();

            _fontManager = new FontManager(this, DEFAULT_FONT_SIZE);
            selectTheFont();

            // The saved window size is applied only after the font manager is set up and the font
            // is selected.
            Size = _userConfigSettings.Size;
            _sendManager = _connectionMaster.SendManager;

            SupportUploadLogger.Log("MainForm.MainForm — initializing timers...");
            CreateRobotAuthorizationTimer();
            CreateGlobalSettingsTimer();
            SupportUploadLogger.Log("MainForm.MainForm — done initialized timers...");
            // _lastWindowState starts from the window state as the constructor leaves it.
            _lastWindowState = WindowState;

            // The timer is stopped here whether or not _lightSpeedEnabled is set.
            timerLightspeed.Stop();

            GuiEnvironment.SnapToGrid = _userConfigSettings.SnapToGrid;
            SetSnapToGrid(GuiEnvironment.SnapToGrid);

            GuiEnvironment.SmallConfigWindow = _userConfigSettings.UseSmallConfigWindow;
            if (_userConfigSettings.UseSmallConfigWindow)
            {
                // The small or traditional factory becomes the default for every configuration
                // window opened later, based on the saved UseSmallConfigWindow choice.
                ConfigWindowWrapper.DefaultFactory = CyleNia.TIProGUI.SmallConfigWindowWrapper.Factory;
            }
            else
            {
                ConfigWindowWrapper.DefaultFactory = CyleNia.TIProGUI.TraditionalConfigWindowWrapper.Factory;
            }

            GuiEnvironment.CSVLogger = _userConfigSettings.CSVLogger;

            ConfigWindow.OnAdvancedConfigWinChanged += new ConfigWindow.ConfigEventHandler(AdvancedWinConfig);
            try
            {
                string cacheFileName = GetAnnotationCacheFileName();
                // Each cache is restored only when its file exists. Any exception from either
                // restore lands in the shared empty catch, so a failure in the first cache also
                // skips the second.
                if (File.Exists(cacheFileName))
                {
                    var cacheData = GetAnnotationCacheData();
                    GuiEnvironment.ChartAnnotationCache.Restore(cacheData);
                }
                string browserToolsCacheFileName = GetBrowserChartDrawingToolsCacheFileName();
                if (File.Exists(browserToolsCacheFileName))
                {
                    var cacheData = GetBrowserChartDrawingToolsCacheData();
                    GuiEnvironment.BrowserChartDrawingToolsCache.Restore(cacheData);
                }
            }
            catch { }

            // Show indices
            menuStrip1.OverflowButton.DropDownOpened += new EventHandler(OverflowButton_DropDownOpened);
            // The indices toolbar starts hidden. The index manager is a shared instance that gets
            // the connection master and its event handler before it subscribes to updates.
            ToolBarIndicesVisible(false);
            _iManager = IndexManager.Instance;
            _iManager.setConnectionMaster(_connectionMaster);

            _iManager.receiveIndexEvent += new IndexManager.ReceiveIndexData(IndexManager_ReceiveIndexEvent);
            _iManager.SubscribeToUpdates();
            SupportUploadLogger.Log("MainForm.MainForm — requesting holidays...");
            GetHolidays();
            MainDockForm.ConnectionMaster = _connectionMaster;

            SupportUploadLogger.Log("MainForm.MainForm — loading symbol linking channels...");
            SymbolLinkChannels.LoadChannels();

            SupportUploadLogger.Log($"MainForm.MainForm — setting up user notifications control (enabled={_showUserNotificationsControl})...");
            // With the control turned off, the user notifications menu item is hidden instead, so
            // no menu entry leads to a control that does not exist.
            if (_showUserNotificationsControl)
            {
                _userNotificationsControl = new CyleNia.TIProGUI.UserNotifications.UserNotificationsControl(this, this._connectionMaster);
                AddUserNotificationControl(_userNotificationsControl);
            }
            else
            {
                userNotificationsToolStripMenuItem.Visible = false;
            }

            SupportUploadLogger.Log("MainForm.MainForm — registering OpenRealTimeStockRace delegate...");
            // These delegates let other windows open a stock race or the options dialog through
            // GuiEnvironment. Each one forwards its arguments unchanged to the matching method on
            // this form.
            GuiEnvironment.OpenRealTimeStockRace = (ignoreClipboard, showConfigWindow, showRaceSetup, config, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName, parentForm) =>
            {
                ShowRealTimeStockRaceForm(ignoreClipboard, showConfigWindow, showRaceSetup, config, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName, parentForm);
            };

            GuiEnvironment.OpenNextGenStockRace =
                (config, basedOnWireName, basedOnName, parentForm) =>
                    ShowNextGenStockRaceForm(config, basedOnWireName, basedOnName, parentForm);
            GuiEnvironment.OpenNextGenStockRaceOn =
                (symbols, name, parentForm) => ShowNextGenStockRaceOn(symbols, name, parentForm);

            SupportUploadLogger.Log("MainForm.MainForm — registering ShowOptionsForm delegate...");
            GuiEnvironment.ShowOptionsForm = (parentForm, tabName, subTabName) =>
            {
                ShowOptionsForm(parentForm, tabName, subTabName);
            };

            SupportUploadLogger.Log("MainForm.MainForm — constructor complete");
        }
    }
}
