/*
 * Persists the main window's user settings and layouts, runs the File, Tools and Help menu
 * commands, and keeps the other open windows' states in step when the main window is minimized or
 * restored. Settings are copied from GuiEnvironment into _userConfigSettings and saved; layouts
 * and window files go through _layoutManager, while chart annotations and browser drawing tools
 * are written to their own cache files next to a saved layout. The Options and version-check paths
 * share _upgradeInfo, which a timer refreshes and CheckVersionNow reads back into the menu.
 * MainForm_Resize, SaveWindowStateList and ChangeWindowState share _handleWindowStateList,
 * _lastWindowState and _mainFormMinimized: states are recorded on minimize and replayed on
 * restore.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Management;
using System.Drawing;
using Newtonsoft.Json;
using System.Diagnostics.Contracts;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ExitDialogV2;
using CyleNia.TIProGUI.OptionsV2;
using CyleNia.TIProGUI.ToolbarV2;
using CyleNia.XML;
using System.Reflection;
using System.Windows.Markup;
using CyleNia.TIProGUI.FirstRunV2;
using System.Diagnostics.CodeAnalysis;
using CyleNia.MiscSupport;
using Velopack;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont
    {
        /// <summary>
        /// Copies the current GuiEnvironment values into _userConfigSettings and writes them out;
        /// any exception, from a getter or from Save, is swallowed, so a failure here never blocks
        /// closing.
        /// </summary>
        void SaveUserConfigSettings()
        {
            try
            {
                // The language is written when no fixed language is configured, or when the user
                // picked one from the menu this session; otherwise the stored value is left as it
                // was.
                if (_useFixedLanguageAssigned == false || _userLanguageChanged == true)
                {
                    // A culture saved earlier wins; if there is none, the culture now in use is
                    // stored.
                    _userConfigSettings.SavedLanguage = _savedUserCulture?.IetfLanguageTag
                        ?? GuiEnvironment.CultureManager.Current.IetfLanguageTag;
                }
                _userConfigSettings.StartingEquity = GuiEnvironment.StartingEquity;
                _userConfigSettings.Slippage = GuiEnvironment.Slippage;
                _userConfigSettings.ShareSize = GuiEnvironment.ShareSize;
                _userConfigSettings.PositionSizing = GuiEnvironment.PositionSizing;
                _userConfigSettings.Commission = GuiEnvironment.Commission;
                // Copy AI position sizing settings from GuiEnvironment to be saved in _userConfigSettings.
                _userConfigSettings.AiPositionSizing = GuiEnvironment.AiPositionSizingType;
                _userConfigSettings.AiSharesPerTrade = GuiEnvironment.AiSharesPerTrade;
                _userConfigSettings.AiDollarsPerTrade = GuiEnvironment.AiDollarsPerTrade;
                _userConfigSettings.AiRiskDollars = GuiEnvironment.AiRiskDollars;
                _userConfigSettings.HollyDefaultDollars = GuiEnvironment.HollyDefaultDollars;
                // Copy AI "Chart" settings from GuiEnvironment to be saved in _userConfigSettings.
                _userConfigSettings.ChartFollowsAiSignalTimeframe = GuiEnvironment.ChartFollowsAiSignalTimeframe;
                // Copy MM Position Sizing, so the last user selection persists across restarts.
                _userConfigSettings.MMPositionSize = GuiEnvironment.MMPositionSize;
                // Copy MM Position Sizing mode (Shares / Dollars), same persistence rationale.
                _userConfigSettings.MMPositionSizingMode = GuiEnvironment.MMPositionSizingMode;
                // Copy CommonSymbolListCodes, so they carry across a fresh launch.
                _userConfigSettings.CommonSymbolListCodes = GuiEnvironment.CommonSymbolListCodes;
                // Copy OddsMaker's column-config selection, so it carries across a fresh launch.
                _userConfigSettings.OddsMakerColumnConfigType = GuiEnvironment.OddsMakerColumnConfigType;

                // The links are serialized whenever the object exists, but the link is closed only
                // when the window has not been disposed, so the XML is taken before the link is
                // shut.
                if (GuiEnvironment.externalLinking != null)
                {
                    _userConfigSettings.ExternalLinks = GuiEnvironment.externalLinking.ExternalLinksToXml();
                }

                if (GuiEnvironment.externalLinking != null && !GuiEnvironment.externalLinking.IsDisposed)
                {
                    GuiEnvironment.externalLinking.CloseLinkToIB();
                }

                _userConfigSettings.SnapToGrid = GuiEnvironment.SnapToGrid;
                _userConfigSettings.OpenClassicWindowsAsV2 = GuiEnvironment.OpenClassicWindowsAsV2;
                _userConfigSettings.ShowLayoutConversionSummary = GuiEnvironment.ShowLayoutConversionSummary;
                _userConfigSettings.BeakerOpensOddsMakerClassic = GuiEnvironment.BeakerOpensOddsMakerClassic;
                _userConfigSettings.UseSmallConfigWindow = GuiEnvironment.SmallConfigWindow;
                _userConfigSettings.MuteSounds = GuiEnvironment.MuteSounds;
                // Surfing state lives in the SurfManager singleton, not in GuiEnvironment, so it
                // is read from there.
                _userConfigSettings.SurfingEnabled = CyleNia.TIProGUI.Surfer.SurfManager.Instance().Enabled;
                _userConfigSettings.RecentSymbolLists = GuiEnvironment.RecentSymbolLists;
                _userConfigSettings.ShowMilitaryTime = GuiEnvironment.ShowMilitaryTime;
                _userConfigSettings.WebLinkSettings = WebLink.GetWebLinkSettings();
                // Size is taken first from the live form and replaced below when the form isn't in
                // the normal state.
                _userConfigSettings.Size = this.Size;
                _userConfigSettings.LimitAlertAfterHours = GuiEnvironment.LimitAlertAfterHours;
                _userConfigSettings.WarnOnPrivateList = GuiEnvironment.WarnOnPrivateList;

                // A minimized or maximized form's Size is not its normal size; RestoreBounds holds
                // the normal-state bounds, so the next start opens at the size the user last set
                // by hand.
                if (WindowState == FormWindowState.Minimized || WindowState == FormWindowState.Maximized)
                {
                    _userConfigSettings.Size = this.RestoreBounds.Size;
                }

                _userConfigSettings.Save();
            }
            catch
            {
                // ignore - nothing we can do.
            }
        }

        /// <summary>
        /// Writes the chart annotation cache as XML to its cache file, overwriting it; failures are
        /// ignored, as with the other saves.
        /// </summary>
        private void SaveAnnotations()
        {
            try
            {
                string path = GetAnnotationCacheFileName();
                string xml = GuiEnvironment.ChartAnnotationCache.Save();
                File.WriteAllText(path, xml);
            }
            catch
            {
                // ignore - nothing we can do.
            }
        }

        /// <summary>
        /// Same pattern as SaveAnnotations, for the browser chart drawing tools cache and its own
        /// file.
        /// </summary>
        private void SaveBrowserChartDrawingTools()
        {
            try
            {
                string path = GetBrowserChartDrawingToolsCacheFileName();
                string xml = GuiEnvironment.BrowserChartDrawingToolsCache.Save();
                File.WriteAllText(path, xml);
            }
            catch
            {
                // ignore - nothing we can do.
            }
        }

        /// <summary>
        /// Reports whether the annotation cache differs from _annotationSnapshot, comparing the
        /// first child of each XML document without regard to the order of child nodes.
        /// </summary>
        private bool AnnotationsChanged()
        {
            // The current cache is parsed before the snapshot is checked, so malformed cache XML
            // throws even when the snapshot is empty.
            string current = GuiEnvironment.ChartAnnotationCache.Save();
            var currentXmlDocument = new XmlDocument();
            currentXmlDocument.LoadXml (current);
            var snapshotXmlDocument = new XmlDocument();
            // An empty snapshot counts as a change, so the caller treats annotations as unsaved.
            if (_annotationSnapshot.Equals(""))
            {
                return true;
            }
            snapshotXmlDocument.LoadXml (_annotationSnapshot);
            return !XMLComparer.NodesAreEqualNoOrder (currentXmlDocument.FirstChild, snapshotXmlDocument.FirstChild);
        }

        /// <summary>
        /// Asks for a layout file name and saves every window through the layout manager, then
        /// writes the annotation and drawing-tool caches.
        /// </summary>
        private void saveLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.SaveLayout", _sendManager);
            string fileName = "";
            using (var dialog = new SaveFileDialog())
            {
                if (_layoutManager.Directory != null)
                {
                    dialog.InitialDirectory = _layoutManager.Directory;
                }
                dialog.Filter = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "LAYOOUT_FILTER"), "TEXT", "***");
                dialog.DefaultExt = "LTI";
                // The dialog suggests the last saved layout name, or the default name when nothing
                // has been saved yet this session.
                if (String.IsNullOrEmpty (_fileNameSaved))
                {
                    fileName = _defaultFileName;
                }
                else
                {
                    fileName = _fileNameSaved;
                }
                dialog.FileName = FileNameMethod.QuoteFileName(fileName);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    _layoutManager.SaveAll(dialog.FileName);
                    // Only the file name is kept, not the folder, so the next dialog starts from
                    // the layout directory with that name filled in.
                    _fileNameSaved = Path.GetFileName(dialog.FileName);
                    SaveAnnotations();
                    SaveBrowserChartDrawingTools();
                }
            }
        }

        /// <summary>
        /// The classic menu entry restores windows in their stored kind, not as V2.
        /// </summary>
        private void loadLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadLayoutFile (false);
        }

        /// <param name="asV2">
        /// If true, the windows of the layout are restored as V2 windows.
        /// </param>
        private void LoadLayoutFile(bool asV2)
        {
            // Separate use-case names keep the V2 and classic loads apart in usage records.
            GuiEnvironment.RecordUseCase(
                asV2 ? "Main.File.LoadLayoutAsV2" : "Main.File.LoadLayout",
                _sendManager);
            string fileName = "";
            using (var dialog = new OpenFileDialog())
            {
                if (_layoutManager.Directory != null)
                {
                    dialog.InitialDirectory = _layoutManager.Directory;
                }
                dialog.Filter = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "LAYOOUT_FILTER"), "TEXT", "***");
                dialog.DefaultExt = "LTI";
                // Open and Save share _fileNameSaved, so the file just saved or loaded is offered
                // next time.
                if (String.IsNullOrEmpty(_fileNameSaved))
                {
                    fileName = _defaultFileName;
                }
                else
                {
                    fileName = _fileNameSaved;
                }
                dialog.FileName = FileNameMethod.QuoteFileName(fileName);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The focused dock form is cleared before the restore.
                    _layoutManager.DockPanelFormFocused = null;
                    _layoutManager.Restore(dialog.FileName, true, _dockPanelMode, "", "", -100, true,true, asV2);
                    // After the restore, the form's ID counter is copied from the layout manager
                    // so the two stay in step.
                    _idCount = _layoutManager.IDCount;
                    _fileNameSaved = Path.GetFileName(dialog.FileName);
                }
            }
        }

        private void loadWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadWindowFiles (false);
        }

        /// <summary>
        /// Lets the user pick one or more window files and restores each as a standalone window.
        /// </summary>
        private void LoadWindowFiles(bool asV2)
        {
            GuiEnvironment.RecordUseCase(
                asV2 ? "Main.File.LoadWindowAsV2" : "Main.File.LoadWindow",
                _sendManager);
            string fileName = "";
            using (var dialog = new OpenFileDialog())
            {
                if (_layoutManager.Directory != null)
                {
                    dialog.InitialDirectory = _layoutManager.Directory;
                }
                dialog.Filter = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "WINDOW_FILTER"), "TEXT", "***");
                dialog.DefaultExt = "WTI";
                dialog.Multiselect = true;
                // The dialog starts from the last window file that loaded, or with no name the
                // first time.
                if (String.IsNullOrEmpty(_fileNameAlert))
                {
                    fileName = "";
                }
                else
                {
                    fileName = _fileNameAlert;
                }
                dialog.FileName = fileName;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Each file is restored on its own; one that throws is skipped and the rest
                    // still load, so _fileNameAlert ends up holding the name of the last file that
                    // loaded.
                    foreach (string item in dialog.FileNames)
                    {
                        try
                        {
                            // we want to load visible windows even in dockPanelMode case
                            _layoutManager.Restore(item, false, false, "", "", -100, false, true, asV2);
                            _fileNameAlert = Path.GetFileName(item);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the About box modally and disposes it once it closes.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Help.About", _sendManager);
            var aboutBox = new AboutBox(_appConfig);
            aboutBox.ShowDialog();
            aboutBox.Dispose();
        }


        private void contactSupportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only one support form is kept: if one is already open it is brought back and
            // focused, and no use case is recorded.
            ContactSupportForm existingInstance = Application.OpenForms.OfType<ContactSupportForm>().FirstOrDefault();

            // If the form is already open, restore it and activate it
            if (existingInstance != null)
            {
                GuiEnvironment.ShowWindow(existingInstance.Handle, 9);
                existingInstance.Focus();
                return;
            }

            GuiEnvironment.RecordUseCase("Main.Help.ContactSupport", _sendManager);

            // The screen holding the main window is used, so on several monitors the form opens
            // beside the main window.
            Screen currentScreen = Screen.FromControl(this);
            var contactForm = new ContactSupportForm
            {
                StartPosition = FormStartPosition.Manual
            };

            // Position the form in the bottom-right corner of current screen
            contactForm.Location = new Point(
                currentScreen.WorkingArea.Right - contactForm.Width,
                currentScreen.WorkingArea.Bottom - contactForm.Height
            );

            contactForm.Show();
        }

        /// <summary>
        /// _languageMenuItems maps each language menu item to its culture name.
        /// </summary>
        private void LanguageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var cultureName = _languageMenuItems[sender as ToolStripMenuItem];
            try
            {
                // Save language selection to a use case
                GuiEnvironment.RecordUseCase("Main.Tools." + cultureName, _sendManager);

                // An unknown culture name or a failed switch lands in the catch below, which shows
                // a localized error message; the flag is then left unchanged.
                SetLanguage(cultureName);

                // When we have already set a fixed language in the configs.xml, just don't save the new saved locale value after user changes language.
                _userLanguageChanged = true;
            }
            catch
            {
                MessageBox.Show (XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "ERROR_SWITCHING_LANGUAGES"), "TEXT", "***"));
            }
        }

        // Sets the new language, with GuiEnvironment.LanguageChanged set to true while the culture is switched.
        private void SetLanguage(string cultureName)
        {
            // GetCultureInfo throws for a name it doesn't know; the caller catches this.
            CultureInfo newCulture = CultureInfo.GetCultureInfo(cultureName);
            // Only the two-letter language is compared, so moving between cultures of one
            // language, such as en-US and en-GB, does nothing.
            if (GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName == newCulture.TwoLetterISOLanguageName)
            {
                return;
            }

            // The flag is raised before the culture changes and lowered after, so anything run by
            // the culture change can see that a switch is in progress.
            GuiEnvironment.LanguageChanged = true;

            // For managed code to work with the culture setting
            GuiEnvironment.CultureManager.Current = newCulture;

            // For unmanaged code, so new threads use the new culture as well.
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            CultureInfo.DefaultThreadCurrentCulture = newCulture;

            // Not reached if setting a culture above throws.
            GuiEnvironment.LanguageChanged = false;
        }

        /// <summary>
        /// Opens the external linking window, creating it again if it was never made or has been
        /// disposed.
        /// </summary>
        private void externalLinkingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.ExternalLinking", _sendManager);
            if (GuiEnvironment.externalLinking == null || GuiEnvironment.externalLinking.IsDisposed)
            {
                // A new window starts empty, so the saved links are loaded from the user settings
                // before it is shown.
                GuiEnvironment.externalLinking = new ExternalLinking(_appConfig);
                GuiEnvironment.externalLinking.ExternalLinksFromXml(_userConfigSettings.ExternalLinks);
                GuiEnvironment.SetWindowOpeningPosition(GuiEnvironment.externalLinking, this);
            }
            // Visible is set first, because ChangeWindowState does nothing for a hidden form.
            GuiEnvironment.externalLinking.Visible = true;
            // The second argument is an assignment: it sets WindowState to Normal and passes
            // Normal on, so the native placement is set to normal too.
            ChangeWindowState(GuiEnvironment.externalLinking, GuiEnvironment.externalLinking.WindowState = FormWindowState.Normal);
            GuiEnvironment.externalLinking.BringToFront();
        }


        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowOptionsForm(this);
        }

        /// <summary>
        /// Open the global Options dialog. If both tabName and subTabName are provided, the dialog opens
        /// and navigates into the referenced sub-tab. If only tabName is provided, the dialog
        /// opens with that top-level tab selected. If neither is provided,
        /// the dialog opens with its default tab state.
        /// </summary>
        private void ShowOptionsForm(Form parentForm, string tabName = null, string subTabName = null)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.Options", _sendManager);
            try
            {
                // The lambdas let the options window read the connection and upgrade objects when
                // it needs them instead of copies taken now.
                OptionsV2World world = new OptionsV2World(_userConfigSettings,
                    () => _connectionMaster, () => _connectionHelper, () => _upgradeInfo);
                // Everything below runs only when DoIt returns true; otherwise no setting is saved
                // or reapplied.
                if (OptionsWindowV2.DoIt(world, parentForm, tabName, subTabName))
                {
                    try
                    {
                        // A failed save is only logged; the new settings are still applied to the
                        // running session below.
                        _userConfigSettings.Save();
                    }
                    catch (Exception exception)
                    {
                        SupportUploadLogger.LogError("MainForm.ShowOptionsForm - the user settings could not be saved", exception as Exception);
                    }
                    SetCSVLogger(GuiEnvironment.CSVLogger);

                    // Options edits _userConfigSettings, so the changed values are pushed back to
                    // the logger, surfer, upgrade menu and title.
                    CyleNia.TIProGUI.Surfer.SurfManager.Instance().Enabled = _userConfigSettings.SurfingEnabled;
                    CheckVersionNow();
                    SetWindowTitle();
                    // The highlight is switched on here only; nothing in this method sets the menu
                    // color back.
                    if (GuiEnvironment.DevelopmentMode && XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "HIGHLIGHT_DEVELOPMENT_MODE"), "ENABLED", "NO") == "YES")
                    {
                        menuStrip1.BackColor = Color.MistyRose;
                    }
                }
            }
            catch (Exception exception)
            {
                SupportUploadLogger.LogError("MainForm.ShowOptionsForm - the Options window failed", exception as Exception);
            }
        }

        /// <summary>
        /// Builds the title through MiscHelper.BeginInvokeIfRequired, which takes a delegate so the
        /// form's Text can be set from a thread other than the UI thread.
        /// </summary>
        private void SetWindowTitle()
        {
            MiscHelper.BeginInvokeIfRequired(this, new MethodInvoker(() =>
            {
                var title = GetAppName();
                if (GuiEnvironment.DevelopmentMode)
                {
                    // In development mode the connection name is shown, plus a mark when the
                    // first-run sandbox is active.
                    this.Text = title + " [Dev Mode, " + _userConfigSettings.ConnectionName + "]" + (FirstRunSandbox.Active ? " [First run test]" : "");
                }
                else
                {
                    this.Text = title;
                }
            }));
        }

        /// <summary>
        /// Looks up the app name first in the local config and then in the global settings, and for
        /// builds other than _optimaBuild passes it through the toolbar's title format.
        /// </summary>
        private string GetAppName()
        {
            // "CyleNia Pro AI" is the fallback value for both lookups. A local name that equals
            // the fallback therefore cannot be told apart from a missing one, and the global
            // settings are checked next.
            var appName = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "APP_NAME"), "TEXT", "CyleNia Pro AI");
            // If we were able to retrieve the Application name locally, then return it.
            if (appName != "CyleNia Pro AI")
                return appName;
            // Otherwise try to get the Application name from server cached globalSettings.xml
            var appNameFromGlobalSettings = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.GlobalSettings, "APP_NAME"), "TEXT", "CyleNia Pro AI");
            // If we were able to retrieve the Application name from server cached globalSettings.xml, then return it.
            var productDisplayName = appNameFromGlobalSettings != "CyleNia Pro AI" ? appNameFromGlobalSettings : "CyleNia Pro AI";
            if (_optimaBuild)
                return productDisplayName;
            else
                return ToolbarV2Host.TitleName(productDisplayName, _toolbarV2?.IsOn == true);
        }

        /// <summary>
        /// Creates the symbol list form again when it is closed while minimized.
        /// </summary>
        private void SymbolListFormClosedMinimized()
        {
            CreateSymbolListForm();
        }

        private void symbolListsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.SymbolLists", _sendManager);
            // Expects GuiEnvironment.symbolListForm to exist already; it is shown, set to normal,
            // given the current font and brought to the front.
            GuiEnvironment.symbolListForm.WindowState = FormWindowState.Normal;
            GuiEnvironment.symbolListForm.Visible = true;
            GuiEnvironment.symbolListForm.selectTheFont();
            GuiEnvironment.symbolListForm.BringToFront();
        }

        /// <summary>
        /// Opens a new multi-strategy window from a default window file if one is found, otherwise
        /// a blank one.
        /// </summary>
        private void newMultiStrategyWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewMultiStrat", _sendManager);

            // The copy in the user's layout directory is tried first, then the shared defaults
            // folder for this app, and only then an empty MultiStrategy window.
            string defaultMultiCandidate = _layoutManager.Directory + @"\DEFAULT_MULTI.WTI";
            string sharedCompanyDir = CyleNia.MiscSupport.ProductIdentity.Current.SharedDefaultsRoot;
            string applicationCompanyDir = sharedCompanyDir + @"\" + _appNameInternal + @"\DEFAULT_MULTI.WTI";
            if (File.Exists(defaultMultiCandidate))
            {
                _layoutManager.Restore(defaultMultiCandidate, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false, false, false);
            }
            else if (File.Exists(applicationCompanyDir))
            {
                _layoutManager.Restore(applicationCompanyDir, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false, false, false);
            }
            else
            {
                // Fallback when no default window file exists: a fresh window on the current
                // connection.
                MultiStrategy multiStrategy = new MultiStrategy(_connectionMaster);
                GuiEnvironment.SetWindowOpeningPosition (multiStrategy, null);
                multiStrategy.Show();
            }
        }


        [ContractVerification(false)]
        private DateTime? DataFolderMade()
        {
            try
            {
                string eldeLioDataDir = GetDataDirectory();
                if (!Directory.Exists(eldeLioDataDir))
                {
                    return null;
                }
                return Directory.GetCreationTime(eldeLioDataDir);
            }
            catch (Exception e)
            {
                // The exception is read and discarded; the method still returns null.
                e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Refreshes the upgrade menu items from _upgradeInfo and passes the same info to the
        /// options dialog.
        /// </summary>
        private void CheckVersionNow()
        {
            var isUpgradeNeeded = false;
            // With no upgrade URL no upgrade is offered, whatever the state values are.
            if (_upgradeInfo.UpgradeUrl != null)
            {
                // Users who opted into beta upgrades are compared with the beta state; everyone
                // else with the production state.
                var state = _userConfigSettings.ShowBetaUpgrades
                    ? _upgradeInfo.BetaState
                    : _upgradeInfo.ProductionState;
                isUpgradeNeeded = state == UpgradeInfo.State.NeedUpgrade;
            }
            if (isUpgradeNeeded)
            {
                upgradeNowToolStripMenuItem.ForeColor = Color.Green;
                // The localized text is set only when an upgrade is needed; when it isn't, the
                // item is hidden below.
                upgradeNowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "FILE_MENU"), "PHRASES"), "UPGRADE_NOW"), "TEXT", "***");
            }
            upgradeNowToolStripMenuItem.Visible = isUpgradeNeeded;
            upgradeNowSeperatorToolStripMenuItem.Visible = isUpgradeNeeded;
            newToolStripMenuItem.ForeColor = isUpgradeNeeded ? Color.Green : SystemColors.ControlText;
            // Each submenu item's current font is written back as its own setting before the
            // parent's font is changed below.
            foreach (object item in newToolStripMenuItem.DropDown.Items)
            {
                if (item is ToolStripMenuItem ddsi)
                {
                    ddsi.Font = ddsi.Font;
                }
            }

            // The File > New item turns bold and green when an upgrade is waiting, and back to
            // regular and the system text color when not.
            newToolStripMenuItem.Font = new Font(newToolStripMenuItem.Font, isUpgradeNeeded ? FontStyle.Bold : FontStyle.Regular);
            _optionsDialog.UpdateUpgradeInfo(_upgradeInfo);
        }

        private void upgradeNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.UpgradeNow", _sendManager);
            // Opens the upgrade URL through the shell.
            Process.Start(_upgradeInfo.UpgradeUrl);
        }

        /// <summary>
        /// Each timer tick asks for fresh version information; the reply is handled by
        /// _upgradeInfo.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            RequestVersionInfo();
        }

        private void RequestVersionInfo()
        {
            _upgradeInfo.RequestVersionInfo();
        }

        // Closes the app and avoids asking to "save changes".
        // This is used when logging out, such as when we need to force everyone to make a new connection
        public void CloseApplication(bool closeNow)
        {
            try
            {
                SupportUploadLogger.Log($"MainForm.CloseApplication - closeNow={closeNow}, asked by: {CloseDiagnostics.CallStack()}");
            }
            catch (Exception)
            {
            }
            // With closeNow false the call only logs.
            if (closeNow == true)
            {
                // The flag is set before Close so the closing code sees it and skips the
                // save-changes prompt.
                _closeWithoutSaving = true;
                Close();
            }
        }

        /// <summary>
        /// Makes a Windows shortcut file through the Windows Script Host COM object; Save writes
        /// the file to shortcutFileName.
        /// </summary>
        private void createShortcut(string shortcutFileName, string shortcutTargetPath, string shortcutDescription)
        {
            IWshRuntimeLibrary.WshShellClass wshShell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut Shortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(shortcutFileName);
            Shortcut.TargetPath = shortcutTargetPath;
            Shortcut.Description = shortcutDescription;
            Shortcut.Save();
        }

        /// <summary>
        /// Resets the global font to the default face and size, stores it in the user settings and
        /// makes every open window that supports fonts reapply it.
        /// </summary>
        private void fontToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.ResetFont", _sendManager);
            GuiEnvironment.FontSettings = new Font(GuiEnvironment.DEFAULT_FONT,
                                GuiEnvironment.DEFAULT_FONTSIZE,
                                FontStyle.Regular, GraphicsUnit.Point);
            _userConfigSettings.Fonts = GuiEnvironment.FontSettings;
            // OpenForms is copied to a list first, so forms opening or closing during the loop
            // don't break the enumeration.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is IFont ifForm && !form.IsDisposed)
                {
                    ifForm.selectTheFont();
                }
            }
        }

        /// <summary>
        /// Minimizing the main window records every other window's state and minimizes the
        /// free-floating ones; restoring it replays the recorded states.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            // A plain resize in the normal state, with no change of state since the last record,
            // needs no work.
            if (_lastWindowState == WindowState && WindowState == FormWindowState.Normal)
            {
                return;
            }
            if (_mainFormMinimized == true)
            {
                SaveWindowStateList();
            }
            // A restore replays states only when more than one window was recorded.
            if (WindowState == FormWindowState.Normal && _handleWindowStateList.Count > 1)
            {
                // First pass: windows now minimized that were maximized when recorded are
                // maximized again.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form != this && !form.IsDisposed && form.WindowState == FormWindowState.Minimized)
                    {
                        foreach (var item in _handleWindowStateList.ToList())
                        {
                            if (item.handle == form.Handle && item.windowState == FormWindowState.Maximized)
                            {
                                ChangeWindowState(form, FormWindowState.Maximized);
                                form.BringToFront();
                            }
                        }
                    }
                }
                // Second pass: windows not maximized get their recorded state back when it
                // differs; for example a window recorded as Normal and now Minimized is set to
                // Normal.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form != this && !form.IsDisposed && form.WindowState != FormWindowState.Maximized)
                    {
                        foreach (var item in _handleWindowStateList.ToList())
                        {
                            if (item.handle == form.Handle && item.windowState != form.WindowState)
                            {
                                ChangeWindowState(form, item.windowState);
                                form.BringToFront();
                            }
                        }
                    }
                }
                _mainFormMinimized = false;
                // The main window is brought to the front last, so it sits above the windows just
                // restored.
                BringToFront();
            }
            if (WindowState == FormWindowState.Minimized && _mainFormMinimized == false)
            {
                SaveWindowStateList();
                // States are recorded before anything is minimized, so the restore path sees what
                // the user had open.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => (!x.IsDisposed)).ToList())
                {
                    // Dock forms minimize their charts and use their own WindowState rather than
                    // native placement.
                    if (form is MainDockForm mmw)
                    {
                        mmw.MinimizeRestoreCharts(true);
                        form.WindowState = FormWindowState.Minimized;
                    }
                    else if (form is WindowDocumentDock)
                    {
                        //Do nothing
                    }
                    else if (form.ParentForm is WindowDocumentDock)
                    {
                        //Do nothing
                    }
                    else if (form is EvvoTia.WindowDocumentDock)
                    {
                        //Do nothing
                    }
                    else if (form.ParentForm is EvvoTia.WindowDocumentDock)
                    {
                        //Do nothing
                    }
                    else if (form == this)
                    {
                        //Do nothing
                    }
                    else if (form.Text == GuiEnvironment.ELDELIO_IS_RUNNING)
                    {
                        //Do nothing
                    }
                    else    //These are generally dependent windows that show up anywhere
                    {
                        // Windows not matched above are minimized through native placement.
                        ChangeWindowState(form, FormWindowState.Minimized);
                    }
                }
            }
        }


        /// <summary>
        /// Sets a window's state through Get/SetWindowPlacement: the current placement is read and
        /// only showCmd is replaced, so the stored normal bounds are kept.
        /// </summary>
        private void ChangeWindowState(Form form, FormWindowState formWindowState)
        {
            // Null, disposed and hidden forms are skipped.
            if (form == null || form.IsDisposed || !form.Visible)
                return;
            var wp = new NativeMethods.WINDOWPLACEMENT();
            NativeMethods.GetWindowPlacement(form.Handle, ref wp);
            if (formWindowState == FormWindowState.Maximized)
            {
                wp.showCmd = NativeMethods.SW_SHOWMAXIMIZED;
            }
            else if (formWindowState == FormWindowState.Minimized)
            {
                wp.showCmd = NativeMethods.SW_SHOWMINIMIZED;
            }
            else if (formWindowState == FormWindowState.Normal)
            {
                wp.showCmd = NativeMethods.SW_NORMAL;
            }
            else
            {
                // Reached only for a state value outside the three named ones.
                wp.showCmd = NativeMethods.SW_RESTORE;
            }
            NativeMethods.SetWindowPlacement(form.Handle, ref wp);
        }

        [ContractVerification(false)]
        private void SaveWindowStateList()
        {
            // Cleared first, so windows closed since the last record do not linger in the list.
            _handleWindowStateList.Clear();
            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => (!x.IsDisposed)).ToList())
            {
                if (form != this)
                {
                    var windowStateList = new WindowStateList();
                    windowStateList.handle = form.Handle;
                    windowStateList.windowState = form.WindowState;
                    _handleWindowStateList.Add(windowStateList);
                }
                else
                {
                    // when major window is minimized its state can (and will) change to "normal"
                    // but then it will be restored from its normal instead of minimized state
                    // restore window from last actual window state
                    _lastWindowState = WindowState; // actually minimized
                }
            }
        }
    }
}
