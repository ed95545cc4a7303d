/*
 * Decides at launch whether the first-run welcome or the one-time coach tour takes over, reading
 * the FIRST_RUN switches WELCOME, COACH and ENABLED from both the install config (_appConfig) and
 * GuiEnvironment.GlobalSettings. It also asks the server for a default layout and for the user's
 * channel list and images, runs the login dialog with a classic fallback, and handles the main
 * form's close. Both the welcome and coach paths cancel the splash before their window appears.
 * The coach stays once-ever through a marker file in the data directory, written before the tour
 * starts. Server requests return at once, and each passes a response callback that later updates
 * GuiEnvironment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Logging;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ExitDialogV2;
using CyleNia.TIProGUI.FirstRunV2;
using CyleNia.TIProGUI.LoginV2;
using CyleNia.TIProGUI.ModernConfig;
using CyleNia.XML;

namespace EldeLio {
    public partial class MainForm : Form, ICultureListener, IFont, CyleNia.Extensions.IMainProgram, ISnapToGrid, IDemoMode {
        // === the welcome dialog, at program launch ===============================================

        /// <summary>
        /// The launch-time welcome — false when nothing presented itself, so the caller falls
        /// through to what it would have done otherwise.
        /// </summary>
        private bool OfferFirstRun() {
            // welcomeDue is true only when some config says WELCOME=YES and neither says NO. When
            // it is false, an active sandbox can still let the flow run; otherwise false goes back
            // so the caller continues its normal launch.
            bool welcomeDue = FirstRunStartsByItself();
            if (!welcomeDue)
                if (!FirstRunSandbox.Active)
                    return false;
            // FirstRunFlow gets the host and whether the config asked for the welcome; a false
            // here also leaves the launch to the caller.
            if (!FirstRunFlow.IsDue(FirstRunHost(), welcomeDue)) return false;
            Splash.Cancel();   // the welcome is the window that appears now, not the splash
            // The result of Offer is passed back, so the caller falls through only when nothing
            // was presented. The tour is included here, unlike the layout-user path. initiated
            // separates a config request from a sandbox-only run.
            return FirstRunFlow.Offer(FirstRunHost(), skipTour: false, initiated: welcomeDue);
        }

        /// <summary>
        /// The launch-time welcome for a user who already has a layout — offered without the tour.
        /// Any failure is logged and the launch carries on.
        /// </summary>
        private void OfferFirstRunToLayoutUser() {
            try {
                // A disposed form can host no welcome, so it returns before reading any config.
                if (IsDisposed) return;
                bool welcomeDue = FirstRunStartsByItself();
                // Unlike OfferFirstRun, the sandbox is not consulted here; IsDue decides alone.
                if (!FirstRunFlow.IsDue(FirstRunHost(), welcomeDue))
                    return;
                Splash.Cancel();
                // skipTour is true because this user already has a layout; the result is ignored
                // since this path has no caller fallback.
                FirstRunFlow.Offer(FirstRunHost(), skipTour: true, initiated: welcomeDue);
            } catch (System.Exception e) {
                // Any failure is logged and swallowed so a broken welcome cannot stop the launch.
                TILogger.Error("First run: " + e.Message, e, "", "", null);
            }
        }

        /// <summary>
        /// Whether the launch welcome is allowed at all — FIRST_RUN WELCOME = NO in either the
        /// install's config or Global Settings is the off switch.
        /// </summary>
        private bool FirstRunWelcomeOn() {
            // Never in the Optima build, whatever the file says
            if (_optimaBuild) return false;
            // The default "YES" makes a missing node or property count as on; only an explicit NO,
            // in any letter case, in either source switches it off. Example: app config WELCOME=no
            // and global settings without it give false.
            return !string.Equals(XmlHelper.Property(XmlHelper.Node(_appConfig, "FIRST_RUN"),
                "WELCOME", "YES"), "NO", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "FIRST_RUN"),
                "WELCOME", "YES"), "NO", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether FIRST_RUN WELCOME = YES explicitly asked for the launch welcome, in either config.
        /// </summary>
        private bool FirstRunStartsByItself() {
            // The default here is "NO", so the welcome starts by itself only when some source
            // explicitly says YES and neither says NO. Example: app config YES and global NO make
            // FirstRunWelcomeOn false, so the result is false.
            return FirstRunWelcomeOn() &&
                (string.Equals(XmlHelper.Property(XmlHelper.Node(_appConfig, "FIRST_RUN"),
                    "WELCOME", "NO"), "YES", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "FIRST_RUN"),
                    "WELCOME", "NO"), "YES", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether FIRST_RUN ENABLED = YES is set in either config.
        /// </summary>
        private bool FirstRunOn() {
            // Unlike the other switches, this comparison is exact and case-sensitive, so "yes"
            // does not count; a missing property reads as NO.
            return XmlHelper.Property(XmlHelper.Node(_appConfig, "FIRST_RUN"),
                "ENABLED", "NO") == "YES" ||
                XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "FIRST_RUN"),
                "ENABLED", "NO") == "YES";
        }

        /// <summary>
        /// Whether the guided coach tour is on at all — by its own switch, or by the sandbox.
        /// </summary>
        private bool FirstRunCoachOn() {
            // Off in the Optima build, whatever its config file says
            if (_optimaBuild) return false;
            // An active sandbox turns the coach on even when COACH=NO, but never when _optimaBuild
            // is set, because that is checked first.
            return CoachTourItemOn() ||
                FirstRunSandbox.Active;
        }

        /// <summary>
        /// Whether the coach is on by its own switch — FIRST_RUN COACH = NO in either config is
        /// the off switch.
        /// </summary>
        private bool CoachTourItemOn() {
            // The same _optimaBuild guard is repeated here so direct callers also get false.
            if (_optimaBuild)
                return false;
            // Same rule as WELCOME: the default YES means on, and only an explicit NO in either
            // source disables it.
            return !string.Equals(XmlHelper.Property(XmlHelper.Node(_appConfig, "FIRST_RUN"),
                "COACH", "YES"), "NO", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "FIRST_RUN"),
                "COACH", "YES"), "NO", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether any first-run feature is in use: FIRST_RUN ENABLED, the sandbox, or a forced
        /// while-away recap.
        /// </summary>
        private bool FirstRunInUse() {
            // Any one of the three is enough; unlike the welcome and coach checks, _optimaBuild is
            // not consulted here.
            return FirstRunOn() || FirstRunSandbox.Active || WhileAwayRecap.Forced;
        }

        // === the coach, once ever ================================================================

        /// <summary>
        /// Starts the coach over the user's own layout, once ever; the shown-file is what stops a
        /// second launch from doing it again.
        /// </summary>
        private void OfferCoachOnce() {
            try {
                // CoachIsDueOnce includes the marker-file check, so any later launch returns here.
                if (IsDisposed || !CoachIsDueOnce())
                    return;
                // The marker is written before the tour starts, so even if starting the tour
                // throws, the coach is not offered again on the next launch.
                StartCoachOnceNow("over the user's own layout");
                // The splash is cancelled so the tour's window is the one that appears.
                Splash.Cancel();
                StartCoachTourNow();
            } catch (System.Exception e) {
                // Logged and swallowed so the launch carries on without the coach.
                CyleNia.Logging.TILogger.Error("Coach tour: " + e.Message, e, "", "", null);
            }
        }

        /// <summary>
        /// Returns true when the coach takes the launch in place of the installer's layout.
        /// A layout the user saved under its own name is left alone. The toolbar is widened to
        /// the size the coach route was designed for before the tour starts.
        /// </summary>
        private bool CoachInPlaceOfTheShippedLayout(string layoutFile) {
            try {
                // Not due means false, and the caller keeps its usual layout handling.
                if (!CoachIsDueOnce())
                    return false;
                // A missing file counts as the shipped layout, so a fresh install gets the coach.
                // An existing file outside the shared defaults folder is the user's own and blocks
                // it.
                if (File.Exists(layoutFile) && !IsShippedLayout(layoutFile))
                    return false;
                StartCoachOnceNow("in place of the installer's layout");
                Splash.Cancel();
                // The widening and the tour are queued with BeginInvoke to run on the UI thread
                // after the current message. True is returned before either runs.
                BeginInvoke((MethodInvoker)delegate {
                    WidenToolbarForTheCoach(layoutFile);
                    StartCoachTourNow();
                });
                return true;
            } catch (System.Exception e) {
                CyleNia.Logging.TILogger.Error("Coach tour: " + e.Message, e, "", "", null);
                // Failing before true is returned means false, so the caller proceeds as if no
                // coach were due; if the marker was already written, it stays.
                return false;
            }
        }

        /// <summary>
        /// Widens the toolbar to the width saved in the layout file, or to the width the coach
        /// route was designed over — never narrower than it is and never wider than the screen.
        /// </summary>
        private void WidenToolbarForTheCoach(string layoutFile) {
            try {
                // A maximized or minimized window is left alone, since its bounds are not the
                // width the user sees.
                if (IsDisposed || WindowState != FormWindowState.Normal)
                    return;
                int width;
                // The saved main-form rectangle is read only when the layout file exists;
                // otherwise saved is null.
                Rectangle? saved = File.Exists(layoutFile)
                    ? SplashPlacement.ReadSavedMainForm(layoutFile) : null;
                // A saved width of 0 or 1 is treated as absent, and the coach's design width,
                // converted by WindowSizing.Pixels, is used instead.
                if (saved.HasValue && saved.Value.Width > 1)
                    width = saved.Value.Width;
                else
                    width = CyleNia.TIProGUI.OptionsV2.WindowSizing.Pixels(ToolbarWidthForTheCoach);
                // Never wider than the screen's work area
                Rectangle area = Screen.FromControl(this).WorkingArea;
                // Clamps the width to at least the current width and at most the work area.
                // Example: width 1400, current 900, work area 1280 gives max 1400, then min 1280,
                // so the result is 1280.
                int target = Math.Min(Math.Max(width, Width), area.Width);
                // Nothing to change, so nothing is logged either.
                if (target == Width)
                    return;
                int was = Width;
                // Shifts Left so the right edge stays inside the work area, but never past
                // area.Left. Example: area 0 to 1280, Left 300, target 1280 gives min(300, 0) = 0,
                // then max(0, 0) = 0.
                int left = Math.Max(area.Left, Math.Min(Left, area.Right - target));
                // Only the position and width change; Top and Height are kept.
                SetBounds(left, Top, target, Height);
                CyleNia.TIProGUI.SupportUploadLogger.Log(
                    "Coach tour: the toolbar was made " + target + " px wide for the coach (it was " +
                    was + "; screen work area " + area.Width + ")");
            } catch (System.Exception e) {
                // On failure the window keeps its old width and the tour still starts, because it
                // is queued separately.
                CyleNia.Logging.TILogger.Error(
                    "Coach tour: the toolbar could not be widened: " + e.Message, e, "", "", null);
            }
        }

        /// <summary>
        /// Whether the file lies in the shared defaults folder this installation ships its
        /// seeded layouts in.
        /// </summary>
        private static bool IsShippedLayout(string layoutFile) {
            string defaults = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot;
            // Without a defaults root or a file name, nothing counts as shipped.
            if (string.IsNullOrEmpty(defaults) || string.IsNullOrEmpty(layoutFile))
                return false;
            // Both paths are made full, so relative paths and ".." segments compare correctly.
            // Trimming trailing backslashes and appending one keeps a sibling folder with the same
            // prefix, such as Defaults2 against Defaults, from matching. Letter case is ignored.
            return Path.GetFullPath(layoutFile).StartsWith(Path.GetFullPath(defaults).TrimEnd('\\') + "\\",
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True while the coach's one-time launch has not happened: the coach starts by itself,
        /// is switched on, the launch welcome was not asked for, and no shown-file exists yet.
        /// </summary>
        private bool CoachIsDueOnce() {
            // An explicit WELCOME=YES wins over the coach. CoachStartsByItself and FirstRunCoachOn
            // must both hold.
            if (!CoachStartsByItself || !FirstRunCoachOn() || FirstRunStartsByItself())
                return false;
            // The marker file's existence is the only stored state, so deleting it makes the coach
            // due again.
            return !File.Exists(System.IO.Path.Combine(GetDataDirectory(), CoachShownFileName));
        }

        /// <summary>
        /// Writes the coach's once-ever marker and logs one line for it.
        /// </summary>
        private void StartCoachOnceNow(string where) {
            // The content is the local time in round-trip "o" format, but only the file's
            // existence is ever checked. A write failure throws to the caller's catch.
            System.IO.File.WriteAllText(
                System.IO.Path.Combine(GetDataDirectory(), CoachShownFileName),
                System.DateTime.Now.ToString("o"));
            // One support-log line records where the coach started.
            CyleNia.TIProGUI.SupportUploadLogger.Log(
                "Coach tour: started by itself, once, " + where + " (COACH_SHOWN_V2.txt written)");
        }

        // === server data =========================================================================

        private void GetLayoutFromServer() {
            // Only a saved account status of Good sends the request; no status, or any other
            // status, marks the attempt failed.
            if (_savedAccountStatusArgs.HasValue && _savedAccountStatusArgs.Value.accountStatus == AccountStatus.Good) {
                // Cleared before sending, so the flag reflects the latest attempt.
                _getLayoutFromServerFailed = false;
                Dictionary<string, byte[]> message = TalkWithServer.CreateMessage(
                    "command", "misc_command", "subcommand", "get_default_layout");
                // Returns without waiting; GetDefaultLayoutResponse runs when the reply arrives.
                _connectionMaster.SendManager.SendMessage(message,
                    new TalkWithServer.Response(GetDefaultLayoutResponse), false, null, null);
                return;
            }
            // Set when no request was sent because the account status was not Good.
            _getLayoutFromServerFailed = true;
        }

        private void GetDefaultLayoutResponse(byte[] body, object clientId) {
            // A body without an API node is ignored, and nothing changes.
            XmlNode api = XmlHelper.Node(XmlHelper.Get(body), "API");
            if (api != null) {
                string shareCode = XmlHelper.Property(api, "share_code", "");
                // An empty or missing share_code means there is no server default layout to load.
                if (!shareCode.Equals("")) {
                    string code = "code=" + shareCode;
                    string errorText = "Unable to load default layout from the server.";
                    // The code is stored as "code=" plus the share code, and the default-layout
                    // flag is set before the load request is built.
                    GuiEnvironment.DefaultLayoutCode = code;
                    GuiEnvironment.DefaultLayoutOn = true;
                    // The request object is not kept. The option passes whether the launch welcome
                    // is switched on.
                    new LoadFromCloudRequest(_connectionMaster.SendManager, code, this, errorText,
                        CyleNia.TIProGUI.LayoutConversion.LayoutV2Option.ForServerDefaultLayout(FirstRunWelcomeOn()));
                }
            }
        }

        private void GetUserChannelsFromServer() {
            // Asks for the user's custom_channels.xml; the reply goes to
            // GetUserFileLoadXMLResponse.
            Dictionary<string, byte[]> message = TalkWithServer.CreateMessage(
                "command", "user_file_load", "name", "custom_channels.xml");
            _connectionMaster.SendManager.SendMessage(message,
                new TalkWithServer.Response(GetUserFileLoadXMLResponse), false, null, null);
        }

        private void GetUserFileLoadXMLResponse(byte[] body, object clientId) {
            // A null or empty body leaves the channel list as it was, and no images are requested.
            if (body != null && body.Length != 0) {
                // The node at index 0 of the parsed body is handed to LoadUserChannelList.
                XmlNode channels = XmlHelper.Node(XmlHelper.Get(body), 0);
                GuiEnvironment.LoadUserChannelList(channels);
                // Images are requested only after the new list is loaded, so their slots index
                // into it.
                GetUserChannelImages();
            }
        }

        private void GetUserChannelImages() {
            // Five fixed slots, 0 to 4; each slot number travels as the clientId to the response.
            GetUserChannelImage("channel_image_0.png", 0);
            GetUserChannelImage("channel_image_1.png", 1);
            GetUserChannelImage("channel_image_2.png", 2);
            GetUserChannelImage("channel_image_3.png", 3);
            GetUserChannelImage("channel_image_4.png", 4);
        }

        private void GetUserChannelImage(string imageFileName, int id) {
            Dictionary<string, byte[]> message = TalkWithServer.CreateMessage(
                "command", "user_file_load", "name", imageFileName);
            // The slot number goes as the boxed int clientId that GetUserFileLoadImageResponse
            // casts back.
            _connectionMaster.SendManager.SendMessage(message,
                new TalkWithServer.Response(GetUserFileLoadImageResponse), false, id, null);
        }

        private void GetUserFileLoadImageResponse(byte[] body, object clientId) {
            // -1 when there is no clientId, so it matches no slot and never completes the update.
            int id = -1;
            if (clientId != null)
                id = (int)clientId;
            // A missing image leaves that slot's baseImage unchanged, but slot 4 still marks the
            // update complete.
            if (body == null || body.Length == 0 || clientId == null) {
                // The last image marks the update as complete, found or not
                if (id == 4)
                    GuiEnvironment.UserChannelListUpdateComplete = true;
                return;
            }
            Bitmap image = GuiEnvironment.GetImageFromByteArray(body);
            // Bounds-checked against the list, so a list shorter than five skips the extra images.
            if (0 <= id && id < GuiEnvironment.UserChannelList.Count)
                GuiEnvironment.UserChannelList[id].baseImage = image;
            // Completion is tied to the slot 4 response alone, not to a count of all five.
            if (id == 4)
                GuiEnvironment.UserChannelListUpdateComplete = true;
        }

        // === login ===============================================================================

        private void openLoginWindow(bool badCredentials, string errorMessage = "", bool atLaunch = false) {
            // aftermath is assigned in the try and in the non-returning catch branch, so it is set
            // by the code after finally.
            LoginAftermath aftermath;
            LoginWindowV2 loginWindow = null;
            bool quit = false;
            try {
                loginWindow = new LoginWindowV2(new LoginV2World(_connectionMaster, _userConfigSettings, _appConfig),
                    badCredentials, errorMessage, null, null);
                // Shown modally; the owner comes from ModernConfigWindowWrapper.OwnerFor.
                loginWindow.ShowDialog(ModernConfigWindowWrapper.OwnerFor(this));
                aftermath = LoginAftermath.Of(badCredentials, loginWindow.BadCredentials, loginWindow.ErrorMessage);
                // Whether a cancelled login ends the program depends on atLaunch and on whether
                // the result was OK.
                quit = LoginAftermath.QuitsTheProgram(atLaunch, loginWindow.Result == DialogResult.OK);
            } catch (System.Exception e) {
                SupportUploadLogger.Log("MainForm.openLoginWindow — the login window v2 failed (" +
                    e.GetType().Name + ": " + e.Message + "), opening the classic one...");
                TILogger.Error(e.Message, e, "", "", null);
                // If the v2 window had finished before the failure, its answers are used.
                // Otherwise the classic window runs from the start with the same arguments.
                if (loginWindow != null && loginWindow.Model.IsFinished) {
                    aftermath = LoginAftermath.Of(badCredentials, loginWindow.BadCredentials, loginWindow.ErrorMessage);
                    quit = LoginAftermath.QuitsTheProgram(atLaunch, loginWindow.Result == DialogResult.OK);
                } else {
                    openLoginWindowClassic(badCredentials, errorMessage, atLaunch);
                    // The return skips the aftermath handling below, because the classic method
                    // sets these fields itself.
                    return;
                }
            } finally {
                // The v2 window is disposed on every path, the fallback included.
                if (loginWindow != null)
                    loginWindow.Dispose();
            }
            if (quit)
                QuitBecauseThereWasNoLogin("openLoginWindow");
            _badCredentials = aftermath.BadCredentials;
            _errorMessage = aftermath.ErrorMessage;
            // ForgetLogin clears the stored username and password.
            if (aftermath.ForgetLogin) {
                _connectionMaster.LoginManager.Username = "";
                _connectionMaster.LoginManager.Password = "";
            }
            // StopAsking only sets _useLoginXButton; it is never cleared here.
            if (aftermath.StopAsking)
                _useLoginXButton = true;
        }

        private void openLoginWindowClassic(bool badCredentials, string errorMessage = "", bool atLaunch = false) {
            LoginWindow loginWindow = new LoginWindow(_connectionMaster, _userConfigSettings, _appConfig, badCredentials, errorMessage);
            DialogResult result = loginWindow.ShowDialog(this);
            if (LoginAftermath.QuitsTheProgram(atLaunch, result == DialogResult.OK))
                QuitBecauseThereWasNoLogin("openLoginWindowClassic");
            _badCredentials = loginWindow.BadCredentials;
            _errorMessage = loginWindow.ErrorMessage;
            // The same window is shown again while credentials stay bad, each time with the latest
            // error message.
            while (_badCredentials) {
                // Closing with the X button ends the loop. It calls getLoginWithApp, clears the
                // credentials and sets _useLoginXButton.
                if (loginWindow.ClosedXButton) {
                    LoginWindow.getLoginWithApp();
                    loginWindow.ClosedXButton = false;
                    _connectionMaster.LoginManager.Username = "";
                    _connectionMaster.LoginManager.Password = "";
                    _useLoginXButton = true;
                    break;
                }
                loginWindow.BadCredentials = true;
                loginWindow.ErrorMessage = _errorMessage;
                loginWindow.ShowDialog(this);
                _badCredentials = loginWindow.BadCredentials;
                _errorMessage = loginWindow.ErrorMessage;
            }
            // One window instance serves every retry and is disposed once at the end.
            loginWindow.Dispose();
        }

        private void RefreshAccountStatus() {
            // Replays the last saved status through SetAccountStatusReal; nothing happens if none
            // was ever saved.
            if (_savedAccountStatusArgs.HasValue)
                SetAccountStatusReal(_savedAccountStatusArgs.Value);
        }

        // === closing =============================================================================

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            // The guard makes a second FormClosing during shutdown, such as the one
            // Application.Exit raises, return at once.
            if (formClosingNow)
                return;
            formClosingNow = true;
            SupportUploadLogger.Log(string.Format("MainForm.MainForm_FormClosing — closing initiated (reason={0})...", e.CloseReason));
            // Diagnostic logging only; any failure in it is ignored.
            try {
                SupportUploadLogger.Log("MainForm.MainForm_FormClosing - who: closeWithoutSaving=" + _closeWithoutSaving +
                    ", containsFocus=" + ContainsFocus + ", last input " + CloseDiagnostics.SecondsSinceInput() +
                    " ago, foreground window " + CloseDiagnostics.ForegroundWindow());
                SupportUploadLogger.Log("MainForm.MainForm_FormClosing - call stack: " + CloseDiagnostics.CallStack());
            } catch (System.Exception) {
            }
            _raceCloudLinkLoadAborted = true;
            // The holiday timer is fully disposed; a cancelled close makes a new one through
            // StartHolidayTimer.
            if (_holidayTimer != null) {
                _holidayTimer.Stop();
                _holidayTimer.Tick -= _holidayTimer_Tick;
                _holidayTimer.Dispose();
            }
            // The backup timer is only stopped, not disposed, so a cancelled close can start it
            // again.
            if (_backupTimer != null)
                _backupTimer.Stop();
            // User settings are saved even if the close is cancelled later.
            SaveUserConfigSettings();
            if (GuiEnvironment.symbolListForm != null)
                GuiEnvironment.symbolListForm.OnSymbolListFormCloseMinimized -= SymbolListFormClosedMinimized;
            // The browser is removed, stopped and handed to BrowserManager for disposal; errors
            // are ignored.
            if (ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser)) {
                try {
                    Controls.Remove(_webBrowser);
                    CefSharp.WebBrowserExtensions.Stop(_webBrowser);
                    _webBrowser.IsBrowserInitializedChanged -= OnIsBrowserInitializedChanged;
                    BrowserManager.RequestBrowserDisposal(_webBrowser);
                } catch {
                }
            }
            // Nulled after disposal. A cancelled close does not restart this timer.
            if (_webBrowserTimer != null) {
                try {
                    _webBrowserTimer.Stop();
                    _webBrowserTimer.Tick -= webBrowserTimer_Tick;
                    _webBrowserTimer.Dispose();
                    _webBrowserTimer = null;
                } catch {
                }
            }
            // Read before the unsubscribe below, so that a cancelled close subscribes again only
            // when the indices were subscribed.
            bool indicesSubscribed = IndexManager.IsSubscribed;
            // Index updates stop here; only a cancel puts them back.
            if (_iManager != null) {
                _iManager.UnsubscribeToUpdates();
                _iManager.receiveIndexEvent -= IndexManager_ReceiveIndexEvent;
            }
            // The default when no branch below sets a state.
            ApplicationClosingState closingState = ApplicationClosingState.NotSaved;
            string layoutFile = null;
            // Only a user close without _closeWithoutSaving can ask about saving. Otherwise
            // _exceptionCaught picks the exception layout, and any other case is treated as a
            // system shutdown.
            if (e.CloseReason == CloseReason.UserClosing && !_closeWithoutSaving) {
                // Focus is read once, before the exit dialog appears.
                bool containsFocus = ContainsFocus;
                _endOfDay?.OnClosing(this);
                string question = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "SAVE_LAYOUT_Q"), "TEXT", "***");
                string caption = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "SAVE_LAYOUT_CAPTION"), "TEXT", "***");
                // With Layouts 2, focus and no tour layout, the current layout is compared with
                // _snapShot, and the user is asked only if it or the annotations changed.
                if (_userConfigSettings.Layouts == 2 && containsFocus && _tourLayoutFile == null) {
                    XmlDocument layout = _layoutManager.SaveAll();
                    XmlNode current = layout.FirstChild;
                    // Any exception in the comparison or the dialog is swallowed, and the close
                    // goes on with whatever was set so far.
                    try {
                        // A missing snapshot counts as changed; the comparison ignores child
                        // order.
                        bool unchanged = _snapShot != null && XMLComparer.NodesAreEqualNoOrder(_snapShot, current);
                        if (!unchanged || AnnotationsChanged()) {
                            DialogResult answer;
                            // When _optimaBuild is set, a plain Yes/No/Cancel box asks; otherwise
                            // ExitDialogWindow does.
                            if (_optimaBuild)
                                answer = MessageBox.Show(question, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                            else
                                answer = ExitDialogWindow.Ask(this);
                            if (answer == DialogResult.Yes) {
                                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — user chose to save layout");
                                GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                                // Yes saves into the default layout file.
                                layoutFile = _defaultLayout;
                                closingState = ApplicationClosingState.Saved;
                            } else if (answer == DialogResult.No) {
                                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — user chose not to save layout");
                                GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                                closingState = ApplicationClosingState.NotSaved;
                            } else if (answer == DialogResult.Cancel) {
                                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — user cancelled close");
                                // A cancel undoes the close: the guard is cleared and the backup
                                // and holiday timers, the symbol list handler and the indices are
                                // started again, since all were changed above.
                                e.Cancel = true;
                                formClosingNow = false;
                                _backupTimer?.Start();
                                StartHolidayTimer();
                                if (GuiEnvironment.symbolListForm != null)
                                    GuiEnvironment.symbolListForm.OnSymbolListFormCloseMinimized += SymbolListFormClosedMinimized;
                                if (_iManager != null) {
                                    _iManager.receiveIndexEvent += IndexManager_ReceiveIndexEvent;
                                    if (indicesSubscribed)
                                        _iManager.SubscribeToUpdates();
                                }
                                return;
                            }
                        } else {
                            // Unchanged layout and annotations: nothing is saved, and layoutFile
                            // stays null.
                            closingState = ApplicationClosingState.NotSaved;
                        }
                    } catch {
                    }
                } else if (_userConfigSettings.Layouts == 0 && containsFocus && _tourLayoutFile == null) {
                    // With Layouts 0 and focus, the layout is saved to the default file without
                    // asking.
                    GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                    layoutFile = _defaultLayout;
                    closingState = ApplicationClosingState.Saved;
                } else {
                    // Any other user close (no focus, an active tour layout, or another Layouts
                    // value) writes WINDOWS_SHUTDOWN_LAYOUT.LTI, but the state recorded is
                    // NotSaved.
                    GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                    layoutFile = GetDataDirectory() + "\\WINDOWS_SHUTDOWN_LAYOUT.LTI";
                    closingState = ApplicationClosingState.NotSaved;
                }
            } else if (_exceptionCaught) {
                // An unhandled exception during the run saves to EXCEPTION_LAYOUT.LTI with the
                // Exception state.
                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — closing due to unhandled exception, saving exception layout...");
                GuiEnvironment.RecordUseCase("Main.File.Exception", _sendManager);
                layoutFile = GetDataDirectory() + "\\EXCEPTION_LAYOUT.LTI";
                closingState = ApplicationClosingState.Exception;
            } else {
                GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                // Covers every close that is not a user close, unless _exceptionCaught is set.
                layoutFile = GetDataDirectory() + "\\WINDOWS_SHUTDOWN_LAYOUT.LTI";
                closingState = ApplicationClosingState.WindowsShutdown;
            }
            // The default layout backup is made only when the form has focus.
            if (ContainsFocus)
                CreateDefaultLayoutBackupFile(false);
            DeleteOldDownloadFiles();
            // Layout, annotations and chart drawing tools are saved together. A failure in any of
            // them is recorded as a use case, and shutdown continues.
            if (layoutFile != null) {
                try {
                    _layoutManager.SaveAll(layoutFile);
                    SaveAnnotations();
                    SaveBrowserChartDrawingTools();
                } catch {
                    GuiEnvironment.RecordUseCase("Main.File.Exit.FileSaveException", _sendManager);
                }
            }
            // The default-layout record gets the closing state even when nothing was written.
            _layoutManager.UpdateDefaulLayout(_defaultLayout, closingState);
            closeWindows(CloseWindows.All);
            // All unsubscriptions share one try, so a failure at any step skips the ones after it.
            try {
                ConfigWindow.OnAdvancedConfigWinChanged -= AdvancedWinConfig;
                _upgradeInfo.NewInfoAvailable -= CheckVersionNow;
                _connectionMaster.LoginManager.AccountStatusUpdate -= _LoginManager_AccountStatus;
                _connectionMaster.LoginManager.UserNotificationsUpdate -= UserNotificationsHandler;
                tickPanel.MouseDoubleClick -= tickPanel_MouseDoubleClick;
                _layoutManager.SpecialSaveLayout -= GuiEnvironment.symbolListForm.SaveLayout;
                _layoutManager.SpecialSaveLayout -= SaveLayout;
                _layoutManager.SpecialSaveLayout -= GuiEnvironment.externalLinking.SaveLayout;
                _connectionMaster.PingManager.PingUpdate -= PingManager_PingUpdate;
                ToolBarIndicesSubscribe(false);
                _optionsDialog.Dispose();
                if (_backupTimer != null)
                    _backupTimer.Tick -= backupTimer_Tick;
            } catch {
            }
            try {
                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — shutdown complete, calling Application.Exit");
                // Exits through Application.Exit while a message loop runs, otherwise through
                // Environment.Exit with code 1.
                if (Application.MessageLoop)
                    Application.Exit();
                else
                    Environment.Exit(1);
            } catch {
            }
        }

        /// <summary>
        /// Writes the same file and records the same use case as the exception branch of the close
        /// handler. Save failures are recorded, not thrown.
        /// </summary>
        private void SaveExceptionLayout() {
            GuiEnvironment.RecordUseCase("Main.File.Exception", _sendManager);
            string layoutFile = GetDataDirectory() + "\\EXCEPTION_LAYOUT.LTI";
            try {
                _layoutManager.SaveAll(layoutFile);
                SaveAnnotations();
                SaveBrowserChartDrawingTools();
            } catch {
                GuiEnvironment.RecordUseCase("Main.File.Exit.FileSaveException", _sendManager);
            }
        }
    }
}
