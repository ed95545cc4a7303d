/*
 * Handles the main window's Tools and File menu actions and the ways a stock race window is
 * opened, and also provides a general multipart HTTP upload. Menu handlers mostly record a use
 * case through the shared send manager and then open a window, either floating near a parent form
 * or through the layout manager's dock panels. Race windows pick their configuration from a chain
 * of sources: a phrase in the application config, then a saved default layout file, and then the
 * clipboard, a config dialog or a launcher choice. A cloud-link race load goes out as a server
 * message, and its reply is handled back on the UI thread, where it rebuilds windows from a layout
 * document.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AIAssistant;
using CyleNia.TIProGUI.AssistantV2;
using CyleNia.TIProGUI.FormulaEditorV2;
using CyleNia.TIProGUI.RealTimeStockRace;
using CyleNia.TIProGUI.RealTimeStockRace.NextGen;
using CyleNia.TIProGUI.SymbolLinkingV2;
using CyleNia.TIProGUI.TopListV2;
using CyleNia.XML;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        /// <summary>
        /// Builds a multipart/form-data POST by hand and returns the raw response bytes. All plain
        /// form values are written first, then every file, then the closing boundary. Each part
        /// opens with "--" plus the boundary. For example, the boundary declared as "----...6a1f"
        /// in the header appears as "------...6a1f" between parts and "------...6a1f--" at the end.
        /// Any exception, whether from connecting, writing or reading, is turned into a small XML
        /// Result document with Success false and the escaped message, so callers always receive
        /// bytes.
        /// </summary>
        public byte[] UploadFiles(string address, IEnumerable<UploadFile> files, NameValueCollection values)
        {
            try
            {
                // This is a process-wide ServicePointManager setting, so it affects later requests
                // from anywhere in the application, not just this upload.
                ServicePointManager.Expect100Continue = false;
                WebRequest request = WebRequest.Create(address);
                request.Method = "POST";
                // The boundary is a run of dashes followed by the current tick count in lowercase
                // hex. It changes on every call, which makes a collision with the file content
                // unlikely.
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // The header declares the boundary without the leading "--". In the body each
                // delimiter line must carry that extra "--", so the variable is extended only
                // after the ContentType is set.
                boundary = "--" + boundary;

                using (Stream requestStream = request.GetRequestStream())
                {
                    foreach (string name in values.Keys)
                    {
                        byte[] buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                        // The field name goes in the header and is followed by a blank line. The
                        // value itself is UTF-8 encoded, so non-ASCII text values survive, while
                        // the header lines stay ASCII.
                        buffer = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", name, Environment.NewLine));
                        requestStream.Write(buffer, 0, buffer.Length);
                        buffer = Encoding.UTF8.GetBytes(values[name] + Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                    }

                    // Each file part carries its field name, file name and content type, and the
                    // file's stream is copied as is. The stream's current position is where
                    // copying starts, and the stream is neither rewound nor disposed here.
                    foreach (UploadFile file in files)
                    {
                        byte[] buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                        buffer = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", file.Name, file.Filename, Environment.NewLine));
                        requestStream.Write(buffer, 0, buffer.Length);
                        buffer = Encoding.ASCII.GetBytes(string.Format("Content-Type: {0}{1}{1}", file.ContentType, Environment.NewLine));
                        requestStream.Write(buffer, 0, buffer.Length);
                        file.Stream.CopyTo(requestStream);
                        buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                    }

                    // The final delimiter has a trailing "--" and no newline after it, which marks
                    // the end of the multipart body.
                    byte[] closingBoundary = Encoding.ASCII.GetBytes(boundary + "--");
                    requestStream.Write(closingBoundary, 0, closingBoundary.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (MemoryStream result = new MemoryStream())
                {
                    responseStream.CopyTo(result);
                    return result.ToArray();
                }
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape replaces XML-special characters in the message, so the
                // failure reply stays well-formed XML that callers can parse like a server Result.
                string failure = "<Result><Success>false</Success><Message>" + SecurityElement.Escape(ex.Message) + "</Message></Result>";
                return Encoding.ASCII.GetBytes(failure);
            }
        }

        /// <summary>
        /// Creates a new main dock panel and refreshes the title of the panel that now has focus.
        /// When the user still wants docking instructions and a URL for them is configured, it also
        /// docks a welcome page into that focused panel.
        /// </summary>
        private void newDockWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _layoutManager.CreateDockPanelForm(_mainDockPanelName, _mainDockPanelTitle);
            if (_layoutManager.DockPanelFormFocused != null)
                _layoutManager.DockPanelFormFocused.ChangeWindowTitle();

            if (GuiEnvironment.showDockedWindowInstructions && !string.IsNullOrEmpty(GlobalDataSettings.DockPanelInstructionsURL) && _layoutManager.DockPanelFormFocused != null)
            {
                WelcomeScreen instructions = new WelcomeScreen(true, GlobalDataSettings.DockPanelInstructionsURL, null);
                instructions.Text = GlobalDataSettings.DockPanelInstructionsTitle;
                LayoutManager.AddFormToDockPanelForm(instructions, instructions.Text, _layoutManager.DockPanelFormFocused.Name, _layoutManager.DockPanelFormFocused.Text, "0");
            }
        }

        /// <summary>
        /// Creates a dock panel named "NewChannel" and places a docked channel bar in it. The name
        /// and title passed to AddFormToDockPanelForm must match the ones used to create the panel.
        /// </summary>
        private void newDockedChannelBarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _layoutManager.CreateDockPanelForm("NewChannel", "New Channel");
            ChannelBarForm channelBar = CreateDockedChannelBar();
            LayoutManager.AddFormToDockPanelForm(channelBar, channelBar.Text, "NewChannel", "New Channel", "0");
        }

        /// <summary>
        /// Builds a docked channel bar from the CHANNEL_BAR_DOCKED phrase node, using the built-in
        /// fallbacks for URL, size and title when that node lacks them.
        /// </summary>
        private ChannelBarForm CreateDockedChannelBar()
        {
            GuiEnvironment.RecordUseCase("Main.Tools.ChannelBar", _sendManager);
            var channelBarNode = XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR_DOCKED");

            string url = XmlHelper.Property(channelBarNode, "TEXT", "https://www.vendor.example");
            // URLs that go through the redirect page get the login user name, a tick-based cache
            // value and docked=1 appended. The tick value makes every request URL unique, so a
            // cached page is not reused.
            if (url.Contains("Redirect.php"))
            {
                url = url + "?user_name=" + _connectionMaster.LoginManager.Username + "&cache=" + DateTime.Now.Ticks.ToString();
                url += "&docked=1";
            }

            int width = XmlHelper.Property(channelBarNode, "WIDTH", 180);
            int height = XmlHelper.Property(channelBarNode, "HEIGHT", 600);
            // On Windows 10 the configured size grows by fixed amounts, so the default 180x600
            // becomes 180+WIDTH_INCREASE by 600+HEIGHT_INCREASE.
            if (GuiEnvironment.RunningWin10)
            {
                width += GuiEnvironment.WIDTH_INCREASE;
                height += GuiEnvironment.HEIGHT_INCREASE;
            }

            ChannelBarForm channelBar = new ChannelBarForm(true, url, null);
            channelBar.Text = XmlHelper.Property(channelBarNode, "TITLE", "Channel Bar");
            channelBar.Size = new System.Drawing.Size(width, height);
            channelBar.DockPanelMode = _dockPanelMode;
            channelBar.Docked = true;
            return channelBar;
        }

        /// <summary>
        /// Only one formula editor is kept open: an existing one is brought forward, and a new one
        /// is created only when none is found.
        /// </summary>
        private void formulaEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.FormulaEditorV2", _sendManager);
            FormulaEditorWindowV2 openEditor = FormulaEditorWindowV2.FindOpen();
            if (openEditor != null)
            {
                openEditor.ShowForUse();
                return;
            }
            OpenNewWindowV2(new FormulaEditorWindowV2(_connectionMaster));
        }

        private void symbolLinkingChannelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // If the newer linking-groups window throws while opening, the error is logged for
                // support uploads and the classic modal dialog is shown instead, so the menu item
                // still does something.
                SymbolLinkingGroupsWindow.ShowFor(this, this);
            }
            catch (Exception ex)
            {
                SupportUploadLogger.Log("Tools > Symbol Linking Groups: the WPF window failed, opening the classic dialog: " + ex);
                using (SymbolLinkingChannelsForm classicDialog = new SymbolLinkingChannelsForm(this))
                {
                    classicDialog.ShowDialog();
                }
            }
        }

        private void userNotificationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal, and the using block disposes it once it is closed.
            using (UserNotificationsForm notificationsForm = new UserNotificationsForm(this, _connectionMaster))
            {
                notificationsForm.ShowDialog();
            }
        }

        /// <summary>
        /// Appends a new rightmost column to the status table, sized to the control's current
        /// width, and puts the control in row 0 of it. The column count goes up on every call, so
        /// calling this twice with one control adds two columns.
        /// </summary>
        private void AddUserNotificationControl(Control control)
        {
            tableLayoutPanel1.ColumnCount++;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, control.Width));
            control.Dock = DockStyle.None;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel1.Controls.Add(control, tableLayoutPanel1.ColumnCount - 1, 0);
        }

        /// <summary>
        /// Login events can arrive on a non-UI thread. The call re-posts itself to the UI thread
        /// with BeginInvoke and checks IsDisposed there, since the form may close before the posted
        /// call runs.
        /// </summary>
        private void UserNotificationsHandler(LoginManager source, UserNotificationsArgs args)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => UserNotificationsHandler(source, args)));
                return;
            }
            if (!IsDisposed)
                ShowUserNotifications(source, args);
        }

        private void ShowUserNotifications(LoginManager source, UserNotificationsArgs args)
        {
            // Notifications are ignored until the status control exists. Otherwise the control
            // gets the user name and the read, unread and must-acknowledge counts.
            if (_userNotificationsControl != null)
            {
                _userNotificationsControl.UserName = args.userName;
                _userNotificationsControl.DisplayNotificationCount(args.readCount, args.unreadCount, args.requiresAcknowledgementCount);
            }
        }

        /// <summary>
        /// Opens a standalone next-generation race on an explicit symbol list. Without a parent
        /// form, the window is placed relative to the main form.
        /// </summary>
        private void ShowNextGenStockRaceOn(IEnumerable<string> symbols, string name, Form parentForm)
        {
            NextGenRaceWindow raceWindow = new NextGenRaceWindow(_connectionMaster, null);
            raceWindow.RaceThese(symbols, name);
            GuiEnvironment.SetWindowOpeningPosition(raceWindow, parentForm ?? this);
            raceWindow.Show();
        }

        private void ShowNextGenStockRaceForm(string config, string basedOnWireName, string basedOnName, Form parentForm)
        {
            OpenRaceOnList(config, basedOnWireName, basedOnName, parentForm);
        }

        /// <summary>
        /// Opens a top list in race mode. When there is no parent form, or the user prefers docked
        /// windows, the window goes through OpenNewWindowV2. Otherwise it floats positioned near
        /// the parent.
        /// </summary>
        private void OpenRaceOnList(string config, string basedOnWireName, string basedOnName, Form parentForm)
        {
            TopListWindowV2 topList = new TopListWindowV2(_connectionMaster, config);
            topList.ShowAsRace(basedOnWireName, basedOnName);
            if (parentForm == null || GuiEnvironment.openInDockWindow)
            {
                OpenNewWindowV2(topList);
                return;
            }
            GuiEnvironment.SetWindowOpeningPosition(topList, parentForm);
            topList.Show();
        }

        /// <summary>
        /// Picks the configuration for a new next-generation race. It starts from the
        /// culture-specific menu phrase, then the user's default file wins over the shared default
        /// file. A CONFIG missing from that file keeps the phrase value.
        /// </summary>
        private void newNextGenStockRaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewNextGenStockRace", _sendManager);
            string config = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_REAL_TIME_STOCK_RACE_WINDOW_DEFAULT"), "TEXT", "***");
            string userDefaultPath = _layoutManager.Directory + "\\DEFAULT_REAL_TIME_STOCK_RACE.WTI";
            string sharedDefaultsRoot = ProductIdentity.Current.SharedDefaultsRoot;
            string sharedDefaultPath = sharedDefaultsRoot + "\\" + _appNameInternal + "\\DEFAULT_REAL_TIME_STOCK_RACE.WTI";

            XmlNode defaultLayout = null;
            if (File.Exists(userDefaultPath))
                defaultLayout = _layoutManager.GetXmlFromFile(userDefaultPath);
            else if (File.Exists(sharedDefaultPath))
                defaultLayout = _layoutManager.GetXmlFromFile(sharedDefaultPath);

            if (defaultLayout != null)
                config = XmlHelper.Property(XmlHelper.Node(defaultLayout, "WINDOW"), "CONFIG", config);

            // When saved races exist, the launcher dialog decides: cancelling abandons the menu
            // action, and a blank choice keeps the default configuration found above.
            if (RaceLauncherV2.HasRaces)
            {
                RaceLauncherV2 launcher = new RaceLauncherV2();
                if (launcher.ShowDialog(this) != DialogResult.OK)
                    return;
                if (!string.IsNullOrWhiteSpace(launcher.ChosenConfig))
                    config = launcher.ChosenConfig;
            }
            // A null parent always takes the OpenNewWindowV2 path in OpenRaceOnList.
            OpenRaceOnList(config, null, null, null);
        }

        private void newRealTimeStockRaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowRealTimeStockRaceLauncher();
        }

        /// <summary>
        /// The menu does nothing unless a positive user id is known, meaning the user is logged in.
        /// </summary>
        private void newGPTHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (GuiEnvironment.UserId <= 0)
                return;
            OpenAiAssistant("Main.GPTHelp");
        }

        /// <summary>
        /// Chooses between the legacy assistant form and the current assistant window. A missing or
        /// unreadable settings node is swallowed, leaving the setting empty, which selects the
        /// current window.
        /// </summary>
        private void OpenAiAssistant(string useCase)
        {
            string windowSetting = "";
            try
            {
                windowSetting = XmlHelper.Text(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "AI_ASSISTANT"), "WINDOW"), "");
            }
            catch (Exception)
            {
            }

            // The comparison trims the value and ignores case, so " Legacy " also picks the old
            // form. That path returns before the use case is recorded.
            if (string.Equals(windowSetting.Trim(), "legacy", StringComparison.OrdinalIgnoreCase))
            {
                new AIAssistantForm(AIHelpType.General).Show();
                return;
            }
            GuiEnvironment.RecordUseCase(useCase, _sendManager);
            OpenNewWindowV2(new AssistantWindowV2(_connectionMaster, null, null));
        }

        /// <summary>
        /// Shows the race launcher. If the user confirms with a cloud link, the link is reduced to
        /// its code and sent as a cloud_import command. Confirming with an empty link only shows a
        /// message.
        /// </summary>
        private void ShowRealTimeStockRaceLauncher()
        {
            RaceLauncherForm launcher = new RaceLauncherForm(_connectionMaster);
            if (launcher.ShowDialog() == DialogResult.OK)
            {
                if (launcher.CloudLink != "")
                {
                    string code = LoadFromCloud.ScrubCloudLink(launcher.CloudLink);
                    Dictionary<string, byte[]> command = TalkWithServer.CreateMessage("command", "cloud_import", "code", code);
                    RaceSendLoadImportCommand(command);
                    return;
                }
                new OkForm("Race Launcher", "No cloud link specified.").ShowDialog();
            }
        }

        /// <summary>
        /// The command dictionary itself is passed as the client id, so the response handler can
        /// resend exactly the same message.
        /// </summary>
        private void RaceSendLoadImportCommand(object command)
        {
            _sendManager.SendMessage((Dictionary<string, byte[]>)command, RaceLoadImportCommandResponse, false, command, null);
        }

        /// <summary>
        /// A null body resends the original command, and this repeats until a body arrives or
        /// _raceCloudLinkLoadAborted is set. Real replies are handed to the UI thread, because they
        /// create windows.
        /// </summary>
        private void RaceLoadImportCommandResponse(byte[] body, object clientId)
        {
            if (_raceCloudLinkLoadAborted)
                return;
            if (body == null)
            {
                RaceSendLoadImportCommand(clientId);
                return;
            }
            MiscHelper.BeginInvokeIfRequired(this, () => RaceLoadImportCommandResponse(body));
        }

        /// <summary>
        /// The reply's first child holds a LAYOUT node. Its text is a whole layout XML document,
        /// and its CLEAR_PREVIOUS and FILL_SCREEN flags control how that layout is restored.
        /// </summary>
        private void RaceLoadImportCommandResponse(byte[] body)
        {
            XmlNode layoutNode = XmlHelper.Node(XmlHelper.Node(XmlHelper.Get(body), 0), "LAYOUT");
            bool clearPrevious = XmlHelper.Property(layoutNode, "CLEAR_PREVIOUS", false);
            bool fillScreen = XmlHelper.Property(layoutNode, "FILL_SCREEN", false);
            XmlDocument layout = XmlHelper.Get(Encoding.UTF8.GetBytes(XmlHelper.Text(layoutNode, "")));
            // A parse failure is reported as "Not found" when the LAYOUT text is empty and as
            // "Corrupted" when text is present but does not parse.
            if (layout == null)
            {
                StringBuilder message = new StringBuilder("Unable to load this item.");
                if (XmlHelper.Text(layoutNode, "") == "")
                    message.Append(" (Not found.)");
                else
                    message.Append(" (Corrupted.)");
                new OkForm("Race Load from Cloud Failure", message.ToString()).ShowDialog();
                return;
            }

            // When the layout brings its own dock panels, the focused dock panel is cleared first,
            // so restored windows go into the layout's panels instead of the one that currently
            // has focus.
            bool containsDockPanel = LayoutManager.Instance().ContainsDockPanelForm(layout.DocumentElement);
            if (containsDockPanel)
                LayoutManager.Instance().DockPanelFormFocused = null;
            LayoutManager.Instance().Restore(layout.DocumentElement, clearPrevious, fillScreen, containsDockPanel, "", "", -100, false);
        }

        /// <summary>
        /// Opens a classic real-time race. The first branch that applies wins: a race config on the
        /// clipboard, then the config dialog, then the saved default layout, then a plain race
        /// window. The optional sort and based-on column settings are passed on in every branch.
        /// </summary>
        private void ShowRealTimeStockRaceForm(bool ignoreClipboard, bool showConfigWindow, bool showRaceSetup, string config = null, TopListSortType? initialSortType = null, string initialSortOnColumnWireName = null, string initialBasedOnColumnWireName = null, Form parentForm = null)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewRealTimeStockRace", _sendManager);
            string userDefaultPath = _layoutManager.Directory + "\\DEFAULT_REAL_TIME_STOCK_RACE.WTI";
            string sharedDefaultsRoot = ProductIdentity.Current.SharedDefaultsRoot;
            string sharedDefaultPath = sharedDefaultsRoot + "\\" + _appNameInternal + "\\DEFAULT_REAL_TIME_STOCK_RACE.WTI";
            XmlNode defaultLayout = null;
            string raceConfig = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_REAL_TIME_STOCK_RACE_WINDOW_DEFAULT"), "TEXT", "***");

            if (File.Exists(userDefaultPath))
                defaultLayout = _layoutManager.GetXmlFromFile(userDefaultPath);
            else if (File.Exists(sharedDefaultPath))
                defaultLayout = _layoutManager.GetXmlFromFile(sharedDefaultPath);

            // Unlike the next-generation path, a default file with no CONFIG sets the config to
            // empty rather than keeping the phrase value. An explicit config argument overrides
            // both.
            if (defaultLayout != null)
                raceConfig = XmlHelper.Property(XmlHelper.Node(defaultLayout, "WINDOW"), "CONFIG", "");
            if (config != null)
                raceConfig = config;

            string clipboardConfig = "";
            string configPrefix = "";
            if (!ignoreClipboard)
            {
                clipboardConfig = Clipboard.GetText().Trim();
                // Everything up to and including the first colon is dropped. For example, "Top
                // list: A=1" becomes " A=1", and text with no colon is kept whole, because IndexOf
                // returns -1 and the start index becomes 0.
                clipboardConfig = clipboardConfig.Substring(clipboardConfig.IndexOf(':') + 1);
                configPrefix = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "TOPLIST_WINDOW"), "CONFIG_PREFIX"), "BASE", "***");
                configPrefix = configPrefix.Substring(configPrefix.IndexOf(':') + 1);
            }

            // The clipboard is used only when its text starts with the configured top-list prefix
            // and CollaborateForm can format it into a non-empty config string.
            if (!ignoreClipboard && clipboardConfig.StartsWith(configPrefix) && CollaborateForm.FormatConfigString(clipboardConfig) != "")
            {
                RealTimeStockRaceForm clipboardRace = new RealTimeStockRaceForm(_connectionMaster, CollaborateForm.FormatConfigString(clipboardConfig), null, null, null, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName);
                GuiEnvironment.SetWindowOpeningPosition(clipboardRace, parentForm);
                clipboardRace.Show();
                return;
            }

            if (showConfigWindow)
            {
                // The dialog starts from the resolved config and may be accepted unchanged.
                // Cancelling abandons the whole action, and accepting replaces the config with the
                // strategy the user built.
                ConfigWindowWrapper configWindow = ConfigWindowWrapper.DefaultFactory(ConfigurationType.TopList, _connectionMaster);
                configWindow.InitialConfig = raceConfig;
                configWindow.AllowOkayImmediately = true;
                configWindow.IsDefaultStrategy = true;
                configWindow.ShowIt();
                if (configWindow.Canceled)
                    return;

                raceConfig = configWindow.Strategy.MakeConfigString();
                // With a default layout, the chosen config and sort hints are written into that
                // layout's WINDOW node, and the whole layout is restored. That keeps the file's
                // other window settings, and the floating position is set only when not docking.
                if (defaultLayout != null)
                {
                    XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "CONFIG", raceConfig);
                    if (initialSortType.HasValue)
                        XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "INITIAL_SORTTYPE", initialSortType.ToString());
                    if (initialSortOnColumnWireName != null)
                        XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "INITIAL_SORTON_COLUMN_WIRENAME", initialSortOnColumnWireName);
                    if (initialBasedOnColumnWireName != null)
                        XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "INITIAL_BASEDON_COLUMN_WIRENAME", initialBasedOnColumnWireName);
                    if (!GuiEnvironment.openInDockWindow)
                        GuiEnvironment.SetWindowOpeningPositionXML(defaultLayout, parentForm);
                    // This flag is set just before Restore; it is shared through GuiEnvironment
                    // rather than passed as an argument.
                    GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                    _layoutManager.Restore(defaultLayout, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                    return;
                }

                RealTimeStockRaceForm configuredRace = new RealTimeStockRaceForm(_connectionMaster, raceConfig, null, null, null, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName);
                GuiEnvironment.SetWindowOpeningPosition(configuredRace, parentForm);
                configuredRace.Show();
                return;
            }

            // Same layout-restore path as after the config dialog, except that SHOW_RACE_SETUP can
            // also be written. That makes showRaceSetup take effect only here, and not when the
            // config dialog was used.
            if (defaultLayout != null)
            {
                XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "CONFIG", raceConfig);
                if (initialSortType.HasValue)
                    XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "INITIAL_SORTTYPE", initialSortType.ToString());
                if (initialSortOnColumnWireName != null)
                    XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "INITIAL_SORTON_COLUMN_WIRENAME", initialSortOnColumnWireName);
                if (initialBasedOnColumnWireName != null)
                    XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "INITIAL_BASEDON_COLUMN_WIRENAME", initialBasedOnColumnWireName);
                if (showRaceSetup)
                    XmlHelper.SetProperty(XmlHelper.Node(defaultLayout, "WINDOW"), "SHOW_RACE_SETUP", true);
                if (!GuiEnvironment.openInDockWindow)
                    GuiEnvironment.SetWindowOpeningPositionXML(defaultLayout, parentForm);
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(defaultLayout, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
                return;
            }

            // Reached only when no clipboard config applies, the dialog was not requested and no
            // default layout file exists.
            RealTimeStockRaceForm race = new RealTimeStockRaceForm(_connectionMaster, raceConfig, null, null, null, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName);
            GuiEnvironment.SetWindowOpeningPosition(race, parentForm);
            race.Show();
        }

        private void speechManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _speechManager.ShowSpeechManagerForm();
        }

        private void alertsAiMenuItem_Click(object sender, EventArgs e)
        {
            if (GuiEnvironment.UserId <= 0)
                return;
            OpenAiAssistant("Main.AIAssistant");
        }

        /// <summary>
        /// Disposes the designer components container before the base form releases its own
        /// resources, and only when called with disposing set to true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
