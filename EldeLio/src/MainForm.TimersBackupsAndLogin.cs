/*
 * Runs the main form's background upkeep and its startup login. Several WinForms timers tick once
 * a second or once a day and tear themselves down when their condition is met: removing a
 * temporary browser, retrying the global settings request against a seconds budget, polling robot
 * authorization, and refreshing holidays at midnight. Layout backups are written only when the
 * live layout differs from the stored snapshot, and old backups and downloaded installers are
 * pruned to a fixed count. Login tries the v2 window, falls back to the classic one, and ends the
 * process when no login happened.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using CefSharp.WinForms;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.FirstRunV2;
using CyleNia.TIProGUI.LoginV2;
using CyleNia.XML;

namespace EldeLio
{
	public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
	{
        /// <summary>
        /// Removes the temporary web browser once it is valid, then stops and disposes
        /// this timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowserTimer_Tick(object sender, EventArgs e)
        {
            // Until the browser counts as valid, each tick does nothing and the timer keeps
            // running; the control is taken out of Controls before it is stopped and disposed.
            if (ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser))
            {
                Controls.Remove(_webBrowser);
                // An exception from stopping or disposing the browser is caught here, so the timer
                // below is still stopped, unhooked and released either way.
                try
                {
                    _webBrowser.Stop();
                    _webBrowser.IsBrowserInitializedChanged -= OnIsBrowserInitializedChanged;
                    _webBrowser.Dispose();
                    _webBrowser = null;
                }
                catch (Exception ex)
                {
                    string sEx = ex.ToString();
                }
                _webBrowserTimer.Stop();
                _webBrowserTimer.Tick -= webBrowserTimer_Tick;
                _webBrowserTimer.Dispose();
                _webBrowserTimer = null;
            }
        }

        private void CreateGlobalSettingsTimer()
        {
            // Each one-second tick uses up one unit of _maxGlobalSettingsTimerSeconds, so that
            // field works as a budget of seconds to wait for the server.
            _globalSettingsTimer = new System.Windows.Forms.Timer
            {
                Interval = 1000,
            };
            _globalSettingsTimer.Tick += GlobalSettingsTimerOnTick;
            _globalSettingsTimer.Start();
        }

        private void GlobalSettingsTimerOnTick(object sender, EventArgs e)
        {
            // Polling continues only while settings are still missing and budget remains; once
            // either condition fails, the else branch tears the timer down.
            if (!_receivedGlobalSettings && _maxGlobalSettingsTimerSeconds > 0)
            {
                _maxGlobalSettingsTimerSeconds--;
                // A new request goes out only when at least 5 seconds have passed since
                // _globalSettingsSentUtc, not on every tick.
                if ((DateTime.UtcNow - _globalSettingsSentUtc).TotalSeconds >= 5)
                {
                    RequestGlobalSettings();
                }
            }
            else
            {
                _globalSettingsTimer.Stop();
                _globalSettingsTimer.Tick -= GlobalSettingsTimerOnTick;
                _globalSettingsTimer.Dispose();
                _globalSettingsTimer = null;
                
                // Timer just expired and we still don't have correct account status.
                if (_maxGlobalSettingsTimerSeconds <= 0
                    && _connectionMaster.LoginManager.AccountStatus == AccountStatus.Authorized)
                {
                    TILogger.Warning("Global Settings from server not received timeout.", "", "");
                    _loadedDefaultLayoutAfterReceivingGlobalSettings = true;
                    MiscHelper.InvokeIfRequired(this, (MethodInvoker)LoadDefaultLayout);
                }
            }
        }

        private void CreateRobotAuthorizationTimer()
        {
            // Ticks every second and asks for the authorization status on each tick until
            // _stillNeedsRobotAuthorization becomes false.
            _robotAuthorizationTimer = new System.Windows.Forms.Timer
            {
                Interval = 1000,
            };
            _robotAuthorizationTimer.Tick += RobotAuthorization_Tick;
            _robotAuthorizationTimer.Start();
        }

        private void RobotAuthorization_Tick(object sender, EventArgs e)
        {
            if (_stillNeedsRobotAuthorization)
            {
                RequestAuthorizationStatus();
            }
            else
            {
                _robotAuthorizationTimer.Stop();
                _robotAuthorizationTimer.Tick -= webBrowserTimer_Tick;
                _robotAuthorizationTimer.Dispose();
                _robotAuthorizationTimer = null;
            }
        }

        /// <summary>
        /// Requests holidays and re-arms the midnight timer, so _holidayTimer_Tick, GetHolidays and
        /// StartHolidayTimer form a repeating daily cycle.
        /// </summary>
        private void GetHolidays()
        {
            var holidayManager = HolidayManager.Instance();
            holidayManager.RequestHolidays();

            StartHolidayTimer();
        }

        // start timer that will request holidays again at midnight.
        private void StartHolidayTimer()
        {
            // When this runs from the timer's own tick, that timer is still enabled, so it is
            // stopped and unhooked before the replacement is built.
            if (_holidayTimer != null && _holidayTimer.Enabled)
            {
                _holidayTimer.Stop();
                _holidayTimer.Tick -= _holidayTimer_Tick;
                _holidayTimer = null;
            }

            _holidayTimer = new System.Windows.Forms.Timer();
            // Interval is in milliseconds: 3600 seconds left until midnight gives 3,601,000. The
            // cast truncates fractional seconds, so one second is added and the tick fires at
            // most one second after midnight.
            int seconds = (int)GuiEnvironment.GetSecondsUntilMidnight();
            _holidayTimer.Interval = (seconds + 1) * 1000;
            _holidayTimer.Tick += _holidayTimer_Tick;
            _holidayTimer.Start();
        }

        private void _holidayTimer_Tick(object sender, EventArgs e)
        {
            GetHolidays();
        }


        /// <summary>
        /// With saveDefaultLayout true, the default layout file is copied as-is; otherwise the live
        /// layout is saved only if it changed since the last snapshot.
        /// </summary>
        private void CreateDefaultLayoutBackupFile(bool saveDefaultLayout = false)
        {
            try
            {
                DateTime create_time_dt = DateTime.Now;

                string backups_folder = GetDataDirectory() + @"\Backups";

                if (!Directory.Exists(backups_folder))
                {
                    Directory.CreateDirectory(backups_folder);
                }
                // The backup name is the local time to the second in yyyyMMddTHHmmss form with an
                // .LTI extension, so names sort in time order.
                string path_to_backup_file = backups_folder + $@"\{create_time_dt.ToString("yyyyMMddTHHmmss")}.LTI";

                if (saveDefaultLayout)
                {
                    File.Copy(_defaultLayout, path_to_backup_file);
                    File.SetLastWriteTime(path_to_backup_file, File.GetCreationTime(path_to_backup_file));
                }
                else
                {
                    // When _layoutSnapshot is empty, no XML is loaded, and the live layout is
                    // compared against an empty document, which counts as a change.
                    XmlDocument part = _layoutManager.SaveAll();
                    XmlDocument snapshot = new XmlDocument();
                    if (_layoutSnapshot != "")
                        snapshot.LoadXml(_layoutSnapshot);
                    // Do not create a new file if the current layout is same as the one at start-up or the one defined as default.
                    if (!XMLComparer.NodesAreEqualNoOrder(snapshot, part))
                    {
                        // The snapshot is updated before the write, so the next call compares
                        // against the layout just backed up.
                        _layoutSnapshot = part.OuterXml;
                        _layoutManager.SaveAll(path_to_backup_file);
                        
                        // Update the default layout file...
                        if (File.Exists(_defaultLayout))
                        {
                            // The default layout file is overwritten only if it already exists,
                            // the Layouts setting is AlwaysAlign, and no tour layout file is in
                            // use.
                            if (_userConfigSettings.Layouts == Layouts.AlwaysAlign && _tourLayoutFile == null)
                            {
                                _layoutManager.SaveAll(_defaultLayout);
                            }
                        }
                    }
                }

                // Pruning runs after each call that gets this far, including when no new backup
                // was written because nothing changed.
                DeleteOldBackupFiles();
            }
            catch (Exception)
            {
                // Fail silently...
            }
        }

        private void DeleteOldBackupFiles()
        {
            try
            {
                string backups_folder = GetDataDirectory() + @"\Backups";

                // Files are ordered newest first by creation time, and the limit comes from the
                // VALUE property of the MAX_NUMBER_BACKUPS node in the app config, with the
                // constant as its default.
                var files = new DirectoryInfo(backups_folder).GetFiles("*.LTI").OrderByDescending(p => p.CreationTime).ToArray();
                
                int maxBackupsValue = MAX_NUMBER_BACKUPS;
                maxBackupsValue = _appConfig.ToList().Node("MAX_NUMBER_BACKUPS").Property("VALUE", MAX_NUMBER_BACKUPS);

                if (files.Count() <= maxBackupsValue)
                {
                    return;
                }

                // The loop keeps the first maxBackupsValue files and deletes the rest; with a
                // limit of 10 and 13 files, indexes 10, 11 and 12 (the three oldest) are deleted.
                int count = 0;
                foreach (var file in files)
                {
                    if (count > maxBackupsValue-1)
                    {
                        file.Delete();
                    }
                    count++;
                }
            }
            catch
            {
                // Fail silently...
            }
        }

        private void DeleteOldDownloadFiles()
        {
            try
            {
                string download_folder = GetDataDirectory() + @"\Downloads";

                // Same pruning for installers in Downloads: with 5 EXE files, the three newest
                // stay and indexes 3 and 4 are deleted.
                var files = new DirectoryInfo(download_folder).GetFiles("*.EXE").OrderByDescending(p => p.CreationTime).ToArray();

                int maxDownloadsValue = 3; // Keep 3 versions of the EXE file...

                if (files.Count() <= maxDownloadsValue)
                {
                    return;
                }

                int count = 0;
                foreach (var file in files)
                {
                    if (count > maxDownloadsValue - 1)
                    {
                        file.Delete();
                    }
                    count++;
                }
            }
            catch
            {
                // Fail silently...
            }
        }

        /// <summary>
        /// Explicit interface members hand the form's private fields to code that holds it as an
        /// IMainProgram.
        /// </summary>
        string IMainProgram.AppNameInternal => _appNameInternal;

        bool IMainProgram.DockPanelMode => _dockPanelMode;
        string IMainProgram.MainDockPanelName => _mainDockPanelName;
        string IMainProgram.MainDockPanelTitle => _mainDockPanelTitle;
        LayoutManager IMainProgram.LayoutManager => _layoutManager;

        /// <summary>
        /// Returns the file's text, or an empty string both when the file is absent and when
        /// reading fails, so callers cannot tell these cases apart.
        /// </summary>
        private string GetAnnotationCacheData()
        {
            string path_to_file = GetAnnotationCacheFileName();

            string content = "";
            try
            {
                if (File.Exists(path_to_file))
                {
                    content = File.ReadAllText(path_to_file);
                }
            }
            catch
            {
                // Don't want failures here to crash the app so keep on.
            }

            return content;
        }

        private string GetAnnotationCacheFileName()
        {
            string data_directory = GetDataDirectory();

            string path_to_file = data_directory + @"\ANNOTATION_CACHE.xml";

            return path_to_file;
        }

        /// <summary>
        /// Same pattern as the annotation cache: the file text, or an empty string when the file is
        /// missing or unreadable.
        /// </summary>
        private string GetBrowserChartDrawingToolsCacheData()
        {
            string path_to_file = GetBrowserChartDrawingToolsCacheFileName();

            string content = "";
            try
            {
                if (File.Exists(path_to_file))
                {
                    content = File.ReadAllText(path_to_file);
                }
            }
            catch
            {
                // Don't want failures here to crash the app so keep on.
            }

            return content;
        }

        private string GetBrowserChartDrawingToolsCacheFileName()
        {
            string data_directory = GetDataDirectory();

            string path_to_file = data_directory + @"\BROWSER_CHARTS_DRAWING_TOOLS_CACHE.xml";

            return path_to_file;
        }

        
        /// <summary>
        /// Brings up the login window on startup (usually after receiving Server Info)
        /// </summary>
        private void ShowLoginWindow()
        {
            // v2 modern login window — closing it without a login quits the program.
            // If it can't be shown or used for any reason, fall back to the classic window.
            LoginWindowV2 loginWindowV2 = null;
            // Whether to quit is decided while the window is open, but the exit itself happens
            // after finally, so the window is disposed first.
            bool quitProgram = false;
            try
            {
                loginWindowV2 = new LoginWindowV2(new LoginV2World(_connectionMaster, _userConfigSettings, _appConfig));
                loginWindowV2.ShowDialog(CyleNia.TIProGUI.ModernConfig.ModernConfigWindowWrapper.OwnerFor(this));
                quitProgram = LoginAftermath.QuitsTheProgram(true, loginWindowV2.Result == DialogResult.OK);
            }
            catch (Exception ex)
            {
                SupportUploadLogger.Log("MainForm.ShowLoginWindow — the login window v2 failed (" + ex.GetType().Name + ": " + ex.Message + "), opening the classic one...");
                TILogger.Error(ex.Message, ex);
                // The classic window is shown only if the v2 window was never built or its model
                // had not finished; a finished model's result is used just as in the normal path.
                if (loginWindowV2 == null || !loginWindowV2.Model.IsFinished)
                    ShowLoginWindowClassic();
                else
                    quitProgram = LoginAftermath.QuitsTheProgram(true, loginWindowV2.Result == DialogResult.OK);
            }
            finally
            {
                loginWindowV2?.Dispose();
            }
            if (quitProgram)
                QuitBecauseThereWasNoLogin("ShowLoginWindow");
        }

        /// <summary>
        /// The original classic login window (used as a fallback if the v2 window can't run).
        /// </summary>
        private void ShowLoginWindowClassic()
        {
            // The classic window is disposed as soon as its dialog returns, before its result
            // decides whether the program quits.
            var loginWindow = new LoginWindow(_connectionMaster, _userConfigSettings, _appConfig);
            var dr = loginWindow.ShowDialog(this);
            loginWindow.Dispose();
            if (LoginAftermath.QuitsTheProgram(true, dr == DialogResult.OK))
                QuitBecauseThereWasNoLogin("ShowLoginWindowClassic");
        }

        /// <summary>
        /// Closing the login window without logging in means the user wants out — end the whole
        /// program, not just the login dialog.
        /// </summary>
        private void QuitBecauseThereWasNoLogin(string where)
        {
            SupportUploadLogger.Log("MainForm." + where + " — the login window was closed or cancelled at launch without a login: the program quits.");
            // Ends the whole process with exit code 0, rather than closing only this form.
            Environment.Exit(0);
        }

        private void AdvancedWinConfig(Object o, ConfigArgs e)
        {
            // The checkbox state is stored in the user settings, then pushed into GuiEnvironment
            // and the config window factory, so windows opened later follow it.
            _userConfigSettings.UseSmallConfigWindow = e.IsChecked;

            // Forcing to use value decided by the user.
            GuiEnvironment.SmallConfigWindow = _userConfigSettings.UseSmallConfigWindow;
            if (_userConfigSettings.UseSmallConfigWindow)
            {
                ConfigWindowWrapper.DefaultFactory = SmallConfigWindowWrapper.Factory;
            }
            else
            {
                ConfigWindowWrapper.DefaultFactory = TraditionalConfigWindowWrapper.Factory;
            }
        }

		#region lightspeed login methods...

        private void MainForm_Shown(object sender, EventArgs e)
        {
            SupportUploadLogger.Log("MainForm.MainForm_Shown — form shown, checking login status...");
            // Placement is applied only when _snapShot is null; an empty path from ReturnFilePath
            // means no layout file exists yet.
            if (_snapShot == null)
            {
                if (String.IsNullOrEmpty(ReturnFilePath(_defaultFileName)))
                {
                    // No layout file (fresh install): first-run placement in the work area.
                    Location = FirstRunPlacement.ToolbarIn(
                        SplashPlacement.WorkAreaFor(PlacementLayoutFile()),
                        SplashPlacement.ReadSavedMainForm(PlacementLayoutFile()));
                }
                else
                {
                    // Existing layout: start at the top-left corner.
                    this.Top = this.Left = 0;
                }
            }
            // The login check runs whichever placement branch was taken, or none.
            checkLightSpeedLoginStatus();
        }

        private void ShowLightspeedLogin()
        {
            // Runs the login menu item's Click handler as if the user had clicked it.
            loginToolStripMenuItem1.PerformClick();
        }

		public void TestLSClear() 
		{
			// Clears the Lightspeed user name and tokens in memory and in the settings, including
			// exchange agreements, and then saves them.
			_lsUsername = _lightSpeedAccessToken = _lightSpeedAccessTokenSecret = _lightSpeedAccessTokenSecret = "";
			_userConfigSettings.LightspeedUserName = "";
			_userConfigSettings.LightspeedPassword = "";
			_userConfigSettings.LightspeedAccessToken = "";
			_userConfigSettings.LightspeedAccessTokenSecret = "";
			_userConfigSettings.ExchangeAgreements = "";
			_userConfigSettings.Save();
		}

		public void TestRidUserPass() 
		{
			// Clears only the saved user name and password; the access tokens are kept.
			_userConfigSettings.LightspeedUserName = "";
			_userConfigSettings.LightspeedPassword = "";
			_userConfigSettings.Save();
		}

        #endregion

        private void PingManager_PingUpdate(TimeSpan pingTime)
        {
            GeneralInfo generalInfo = GuiEnvironment.GetGeneralInfo(_connectionMaster.SendManager);

            // Do not request General Info on the very first Ping Response
            if (!_generalInfoRequestedAtLeastOnce)
            {
                _generalInfoRequestedAtLeastOnce = true;
                return;
            }

            // On later pings, General Info is requested again only when its last good response is
            // older than MAX_GENERAL_INFO_AGE.
            if (generalInfo.LastGoodResponseAge > MAX_GENERAL_INFO_AGE)
                generalInfo.RequestNow(_connectionMaster.SendManager);
        }

        public void selectTheFont()
		{
			_fontManager.selectTheFont();
			// After the classic font dialog, the modern font service is synced from the classic
			// font settings so both sets of windows match.
			CyleNia.TIProGUI.ModernTheme.ModernFontService.SetFromClassic(CyleNia.TIProGUI.GuiEnvironment.FontSettings);
		}

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // On WM_QUERYENDSESSION, when Windows is about to end the session, the form closes
            // with _closeWithoutSaving set; base.WndProc still runs so the default handling of the
            // message takes place.
            if (m.Msg == WM_QUERYENDSESSION)
            {
                _closeWithoutSaving = true;
                Close();
            }
            base.WndProc(ref m);
        }
    }
}
