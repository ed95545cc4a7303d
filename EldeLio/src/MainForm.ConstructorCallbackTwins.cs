/*
 * Holds the MainForm members that open windows and answer requests for other parts of the GUI.
 * Most of them forward directly to existing window constructors or to other MainForm methods. Many
 * top list and alert windows are built on the shared _connectionMaster and opened docked through
 * OpenNewWindowV2. The launch menu path can instead position them and show them floating. The file
 * also declares small helper types: an upload descriptor, window-closing selectors, a rectangle, a
 * handle-and-state pair and a DPI awareness enum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CyleNia.Extensions;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.TIProGUI.AssistantV2;
using CyleNia.TIProGUI.IdeaSurfV2;
using CyleNia.TIProGUI.LayoutConversion;
using CyleNia.TIProGUI.Messaging;
using CyleNia.TIProGUI.ModernConfig;
using CyleNia.TIProGUI.MultiStrategyV2;
using CyleNia.TIProGUI.TopListV2;
using CyleNia.XML;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EldeLio {
    public partial class MainForm : IMainProgram {
        /// <summary>
        /// An eight-hour span, built from hours, minutes and seconds.
        /// </summary>
        private static readonly TimeSpan MAX_GENERAL_INFO_AGE = new TimeSpan(8, 0, 0);
        private static readonly bool CoachStartsByItself = false;

        private void EnableSurfing() {
            _userConfigSettings.SurfingEnabled = true;
        }
        
        private void OnIdeaSurfClick(object s, EventArgs e) {
            IdeaSurfWindow.Open(this);
        }
        private void IncreaseCompareCount() {
            NewCompareCountWindowV2();
        }

        private void CopyNewGlobalTop(string strategy) {
            OpenAiTradesWindowV2(strategy);
        }

        /// <summary>
        /// The premium flag is derived from the login manager's account status at the moment of the
        /// call, so the plan can change after login.
        /// </summary>
        private MessagePlan? GetCurrentMessagePlan() => MessagePlans.Current(_connectionMaster.LoginManager.AccountStatus == AccountStatus.Premium, Authorizations, Environment.GetCommandLineArgs(), DevelopmentMode);

        private string GetUsername() => _connectionMaster.LoginManager.Username;

        private void LaunchFromCenterToolBar(string config) {
            OpenNewWindowV2(new TopListWindowV2(_connectionMaster, config));
        }

        /// <summary>
        /// Any configuration kind other than TopList opens an alert window.
        /// </summary>
        private void LaunchFromLaunchMenu(ConfigurationType kind, string config, bool floating) {
            DockableWindowV2 w;
            switch (kind) {
            case ConfigurationType.TopList:
                w = new TopListWindowV2(_connectionMaster, config);
                break;
            default:
                w = new AlertWindowV2(_connectionMaster, config);
                break;
            }
            // Floating windows skip OpenNewWindowV2 and are placed by GuiEnvironment and then
            // shown directly.
            if (!floating) OpenNewWindowV2(w);
            else {
                GuiEnvironment.SetWindowOpeningPosition(w);
                w.Show();
            }

            // The assistant is told about the new window in both the docked and the floating case.
            AssistantWindowV2.AnnounceSetupWindow(w);
        }

        private string GetStrategyPicksUrl()
        {
            // The STRATEGY_PICKS URL in the global settings wins. The TEXT of the NEW_MENU phrase
            // is used only when that value is empty or absent, and "" comes back if both are
            // missing.
            var r = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "STRATEGY_PICKS"), "URL"), "VALUE", "");
            if (r == "")
                r = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "STRATEGY_PICKS"), "TEXT", "");
            return r;
        }

        /// <summary>
        /// The null-conditional operators make this return null before a connection or login
        /// manager exists, rather than throwing.
        /// </summary>
        private string GetUsernameIfConnected() => _connectionMaster?.LoginManager?.Username;

        private void OpenStrategyPickTopList(StrategyPick pick) {
            OpenNewWindowV2(new TopListWindowV2(_connectionMaster, pick.Config));
        }

        private void OpenStrategyPickAlert(StrategyPick pick) {
            OpenNewWindowV2(new AlertWindowV2(_connectionMaster, pick.Config));
        }

        private void ShowStrategyPicksToast(IReadOnlyList<StrategyPick> picks) {
            // Expects at least one pick, because picks[0] is read directly. For example, with
            // three picks the toast shows the first and reports 2 more.
            StrategyPickToast.Show(picks[0], picks.Count - 1, this);
        }

        /// <summary>
        /// Candidates are added before the window is opened, and the window is returned so the
        /// caller can keep working with it.
        /// </summary>
        private MultiStrategyWindowV2 OpenMultiStrategyWindow(IList<MsCandidate> candidates) {
            var window = new MultiStrategyWindowV2(_connectionMaster);
            window.AddCandidates(candidates);
            OpenNewWindowV2(window);
            return window;
        }

        // Announces the layout-format upgrade. Reads the freshest setting at the moment it
        // is shown. A failure to show the card is only logged.
        private void AnnounceLayoutConversion(LayoutConversionReport report) {
            if (!GuiEnvironment.ShowLayoutConversionSummary || IsDisposed) return;
            // BeginInvoke queues the card on the form's UI thread, so it appears after the current
            // message finishes, even when called from another thread.
            BeginInvoke((MethodInvoker)(() => {
                try {
                    LayoutConversionCardWindow.ShowReport(report, this);
                }
                catch (Exception x) {
                    SupportUploadLogger.Log("LayoutV2 - the summary card could not be shown: " + x.GetType().Name + ": " + x.Message);
                }
            }));
        }

        private void UpdateMonitorList() => formSnapper1.PublishBounds();

        /// <summary>
        /// These wrappers pass their arguments unchanged to the existing ShowXxx form methods.
        /// </summary>
        private void ShowRealTimeStockRace(bool ignoreClipboard, bool showConfigWindow, bool showRaceSetup, string config, TopListSortType initialSortType, string initialSortOnColumnWireName, string initialBasedOnColumnWireName, Form parentForm) {
            ShowRealTimeStockRaceForm(ignoreClipboard, showConfigWindow, showRaceSetup, config, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName, parentForm);
        }

        private void ShowNextGenStockRace(string config, string basedOnWireName, string basedOnName, Form parentForm) {
            ShowNextGenStockRaceForm(config, basedOnWireName, basedOnName, parentForm);
        }

        private void ShowNextGenStockRaceForSymbols(IEnumerable<string> symbols, string name, Form parentForm) => ShowNextGenStockRaceOn(symbols, name, parentForm);

        private void OpenOptions(Form parentForm, string tabName, string subTabName) => ShowOptionsForm(parentForm, tabName, subTabName);

        /// <summary>
        /// Describes one file for an upload. ContentType defaults to generic binary unless a caller
        /// overrides it.
        /// </summary>
        public class UploadFile {
            public UploadFile() {
                ContentType = "application/octet-stream";
            }
            public string Name { get; set; }
            public string Filename { get; set; }
            public string ContentType { get; set; }
            public Stream Stream { get; set; }
        }
        private enum CloseWindows {
            All,
            Pinned,
            Unpinned,
            UnDocked,
            Docked
        };

        /// <summary>
        /// Four integer edges in left, top, right, bottom order. A struct's default sequential
        /// layout keeps that order in memory.
        /// </summary>
        private struct FrameRect {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Pairs a window handle with the window state recorded for it.
        /// </summary>
        public struct WindowStateList {
            public IntPtr handle;
            public FormWindowState windowState;
        }

        /// <summary>
        /// The values 0, 1 and 2 match the Windows PROCESS_DPI_AWARENESS constants.
        /// </summary>
        private enum _Process_DPI_Awareness {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2
        }

    }
}
