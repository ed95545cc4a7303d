using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using CefSharp.WinForms;
using IWshRuntimeLibrary;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;
using Newtonsoft.Json;
using Velopack;
using Velopack.Sources;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using ExitDialogV2 = CyleNia.TIProGUI.ExitDialogV2;
using FirstRunV2 = CyleNia.TIProGUI.FirstRunV2;
using LayoutConversion = CyleNia.TIProGUI.LayoutConversion;
using OptionsV2 = CyleNia.TIProGUI.OptionsV2;
using WinFormsUI.ThemeVS2015;
#if Net80
using Windows.UI.ViewManagement;
#endif

#pragma warning disable VSTHRD100, VSTHRD200, CS0169, CS4014, CS0219, CS1998, VSTHRD002, VSTHRD110, CS8625

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
		private void IndexManager_ReceiveIndexEvent( List<IndicesData> data )
		{
            BeginInvoke((MethodInvoker)delegate
            {
                List<IndicesData> newData = new List<IndicesData>();

                newData = data.OrderBy( x => x.Order ).ToList();

                foreach ( var item in newData.ToList() )
                {
                    if ( !string.IsNullOrWhiteSpace( item.Symbol ) && !item.Hidden )
                    {
                        LoadIndexPanels( item.Symbol );
                    }
                }
                if ( newData.Count > 0 )
                {
                    selectTheFont();
                    _iManager.receiveIndexEvent -= IndexManager_ReceiveIndexEvent;
                    ToolBarIndicesVisible( true );
                }
            });
		}
        private void UpdateFromGlobalSettings()
		{
			MiscHelper.InvokeIfRequired(this, () => { if (_coachTourMenuItem != null) _coachTourMenuItem.Visible = CoachTourItemOn(); });

			GuiEnvironment.WarnOnPrivateListMessage = XmlHelper.Property( XmlHelper.Node( GuiEnvironment.GlobalSettings, "PRIVATE_LIST_WARNING_MESSAGE" ), "VALUE", DEFAULT_PRIVATE_LIST_WARNING_MESSAGE );

            GuiEnvironment.DefaultAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "DEFAULT_ALERT_TEMPLATE"), "VALUE", "{SYMBOL}");
            GuiEnvironment.AlertWindowAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "ALERT_WINDOW_ALERT_TEMPLATE"), "VALUE", GuiEnvironment.DefaultAlertTemplate);
            GuiEnvironment.PriceAlertAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "PRICE_ALERT_WINDOW_ALERT_TEMPLATE"), "VALUE", GuiEnvironment.DefaultAlertTemplate);
            GuiEnvironment.MultiStrategyWindowAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "MULTISTRATEGY_ALERT_TEMPLATE"), "VALUE", GuiEnvironment.DefaultAlertTemplate);
            GuiEnvironment.StrategyTradeWindowAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "STRATEGY_TRADES_ALERT_TEMPLATE"), "VALUE", GuiEnvironment.DefaultAlertTemplate);
            GuiEnvironment.RBI_GBIWindowAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "RBI_GBI_WINDOW_ALERT_TEMPLATE"), "VALUE", GuiEnvironment.DefaultAlertTemplate);
            GuiEnvironment.ExecutionsGridAlertTemplate = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "EXECUTIONGRID_ALERT_TEMPLATE"), "VALUE", GuiEnvironment.DefaultAlertTemplate);

            bool useFixedLanguage = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "USE_FIXED_LANGUAGE"), "VALUE", true);
			
			GuiEnvironment.TwitterAPIKey = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TWITTER_SETTING"), "TWITTER_API_KEY"),"VALUE","YOUR_TWITTER_API_KEY");
			GuiEnvironment.TwitterAPISecret = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TWITTER_SETTING"), "TWITTER_API_SECRET"),"VALUE","YOUR_TWITTER_API_SECRET");
			GuiEnvironment.TwitterUseExternalComposer =  XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TWITTER_SETTING"), "TWITTER_USE_EXTERNAL_COMPOSER"),"VALUE",true);
			
			string stockRaceHashtags = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "STOCK_RACE_SETTINGS"), "TWEET_MESSAGE", "#cylenia #stockmarket #stockracing");
			string chartHashtags = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "CHARTS"), "TWEET_MESSAGE"), "VALUE", "#cylenia #stockmarket");
			List<string> stockRaceHashtagsParts = TwitterHelper.HashtagsParser(stockRaceHashtags);
			List<string> chartHashtagParts = TwitterHelper.HashtagsParser(chartHashtags);
			GuiEnvironment.DefaultHashtags = GuiEnvironment.DefaultHashtags.Union(chartHashtagParts.Except(chartHashtagParts.Intersect(GuiEnvironment.DefaultHashtags))).ToList();
			GuiEnvironment.DefaultHashtags = GuiEnvironment.DefaultHashtags.Union(stockRaceHashtagsParts.Except(stockRaceHashtagsParts.Intersect(GuiEnvironment.DefaultHashtags))).ToList();

			if (!useFixedLanguage && !_useFixedLanguageAssigned)
			{
				_useFixedLanguageAssigned = true;
				MiscHelper.BeginInvokeIfRequired(this,(MethodInvoker)(() =>
				{
					languageToolStripMenuItem.Visible = true;
					languageToolStripSeparator.Visible = _languageMenuItems.Count > 0;
					try
					{
						SetLanguage(_userConfigSettings.SavedLanguage);
					}
					catch
					{

					}
				}));
			}
            else if (useFixedLanguage && !_useFixedLanguageAssigned)
			{
				string savedLanguage = _userConfigSettings.SavedLanguage;
				CultureInfo savedCulture = new CultureInfo(savedLanguage);
				if (GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName != savedCulture.TwoLetterISOLanguageName)
					_savedUserCulture = savedCulture;
			}

			GuiEnvironment.AlignSymbolPlusIconLeft = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "SYMBOLPLUS"), "ICON_ON_LEFT"), "VALUE", true);

			MiscHelper.InvokeIfRequired(this, (MethodInvoker)(() =>
			{
				helpToolStripMenuItem.DropDownItems.Insert(0, newGPTHelpStripMenuItem);
				bool gptHelpSettings = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "GPT_HELP"), "NEW_MENU_GPT_HELP_VISIBLE"), "VALUE", true);
				if (gptHelpSettings)
				{
					newToolStripMenuItem.DropDownItems.Insert(0, newGPTHelpToolStripMenuItem);
					PlaceAssistantV2MenuItem();
				}
			}));
		}

		private void RequestGlobalSettings()
		{
			CancelPreviousGlobalSettingsRequest();

			if (_sendManager != null)
			{
				SupportUploadLogger.Log("MainForm.RequestGlobalSettings — requesting global settings from server...");
				object[] method = new object[] { "command", "perms_command", "subcommand", "get_tipro_settings", "show_errors", 0 };

				_globalSettingsRequestCancelToken = new TalkWithServer.CancelToken();
				_globalSettingsMessage = TalkWithServer.CreateMessage(method);
				_sendManager.SendMessage(_globalSettingsMessage, GetGlobalSettingsResponse, false, null, _globalSettingsRequestCancelToken);
				_globalSettingsSentUtc = DateTime.UtcNow;
				_receivedGlobalSettings = false;
			}
		}

		private void GetGlobalSettingsResponse( byte[] body, object clientId )
        {
			try
			{
				if (body == null)
				{
					RequestGlobalSettings();
					TILogger.Warning("Null Global Settings Received from Server", "", "");
				}
				else
				{

					SupportUploadLogger.Log("MainForm.GetGlobalSettingsResponse — global settings received, applying configuration...");
					XmlDocument rootXmlDoc = XmlHelper.Get(body);
					XmlNode rootNode = XmlHelper.Node(rootXmlDoc, 0);
					string content = XmlHelper.Property(rootNode, "content", "");
					XmlDocument rootDoc = new XmlDocument();

					rootDoc.LoadXml(content);
					XmlNode childNode = rootDoc.DocumentElement;

					_receivedGlobalSettings = true;
					GuiEnvironment.ReceivedGlobalSettings = true;

					LoadGlobalSettings(childNode);

					var openForms = Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList();
					foreach (Form formItem in openForms)
					{
                        if (formItem is ILoadedGlobalSettingsReceiver receiver)
                            receiver.GlobalSettingsLoaded();
                    }

					MarketHoursSettingsModel.Initialize();
					ChartGlobalSettings.Initialize();
					SetWindowTitle();
					UpdateFromGlobalSettings();

					if (_loadedDefaultLayoutAfterReceivingGlobalSettings)
						return;

					_loadedDefaultLayoutAfterReceivingGlobalSettings = true;
					MiscHelper.InvokeIfRequired(this, (MethodInvoker)(() =>
					{
						SupportUploadLogger.Log("MainForm.GetGlobalSettingsResponse — loading default layout...");
						LoadDefaultLayout();
					}));
				}
			}
			catch (Exception e)
			{

				TILogger.Error(e.Message, e);
			}
        }

		private void CancelPreviousGlobalSettingsRequest()
        {
			if (_globalSettingsRequestCancelToken != null && _sendManager != null)
			{
				_sendManager.CancelMessage(_globalSettingsRequestCancelToken);
				_globalSettingsRequestCancelToken = null;
			}
		}

		private List<string> SetExcludedNewsSources()
		{
			List<string> sources = new List<string>();
			List<XmlNode> nodes = XmlHelper.Node( GuiEnvironment.XmlConfig, "EXCLUDED_NEWS_SOURCES" );
			foreach ( XmlNode node in XmlHelper.Enum( nodes ) )
			{
				string source = XmlHelper.Property( node, "NAME", "" );
				if ( !string.IsNullOrWhiteSpace( source ) )
				{
					sources.Add( source );
				}
			}
			return sources;
		}

        #region Toolbar Indices
        private void OverflowButton_DropDownOpened(object sender, EventArgs e)
        {
            selectTheFont();
        }

        private void LoadIndexPanels(string symbol)
        {
            foreach (var item in menuStrip1.Items)
            {
                ToolStripControlHost itemControl = item as ToolStripControlHost;
                IndexPanel indexPanel = itemControl == null ? null : itemControl.Control as IndexPanel;
                if (indexPanel != null && indexPanel.GetSymbol() == symbol)
                {
                    SupportUploadLogger.Log("MainForm.LoadIndexPanels — the " + symbol + " index panel is already in the strip (a second push was handled before the first one stopped listening); not adding another");
                    return;
                }
            }

            IndexPanel indexPanelItem = new IndexPanel(symbol);
            indexPanelItem.Click += new EventHandler(IndexPanel_Click);
            indexPanelItem.MouseDoubleClick += new MouseEventHandler(IndexPanel_DoubleClick);
            int controlHeight = GuiEnvironment.FontSettings.Height;
            ToolStripControlHost panelControlHost = new ToolStripControlHost(indexPanelItem)
            {
                Alignment = ToolStripItemAlignment.Right,
                Height = controlHeight,
                Padding = new Padding(0),
                Margin = new Padding(2, 1, 2, 1),
                Visible = false
            };
            selectTheFont();
            menuStrip1.Items.Add(panelControlHost);
        }

        private void ToolBarIndicesVisible(bool stayVisible)
        {
            ToolStripItemCollection items = menuStrip1.Items;
            menuStrip1.SuspendLayout();
            foreach (ToolStripItem item in items)
            {
                if ((item as ToolStripControlHost) is ToolStripControlHost toolStrip)
                {
                    toolStrip.Invalidate();
                    toolStrip.Visible = stayVisible;
                }
            }
            menuStrip1.ResumeLayout();
        }

        /// <summary>
        /// Subscribes to index snapshots and update notifications 
        /// </summary>
        /// <param name="subscribe"></param>
        private void ToolBarIndicesSubscribe(bool subscribe)
        {
            if (IndexManager.IsSubscribed == subscribe)
                return;

            if (subscribe)
                _iManager.SubscribeToUpdates();
            else
                _iManager.UnsubscribeToUpdates();

            ToolBarIndicesVisible(subscribe);
        }

		private void IndexPanel_Click(object sender, EventArgs e)
        {
            if (GuiEnvironment.IntegrationSupportSingleClick) {
                string symbl = GetSymbolFromSender(sender);
                SendToExternalLinking(symbl);
			}
		}

        private void IndexPanel_DoubleClick(object sender, MouseEventArgs e)
        {
            if (!GuiEnvironment.IntegrationSupportSingleClick) {
                string symbl = GetSymbolFromSender(sender);
                SendToExternalLinking(symbl);
            }
        }

        private string GetSymbolFromSender(object sender)
        {
            string symbl = "";
            if (sender is IndexPanel panel) {
                symbl = panel.GetSymbol();
            }
            else if (sender is Label) {
                symbl = ((IndexPanel)((Label)sender).Parent).GetSymbol();
            }
            return symbl;
        }

        /// <summary>
        /// Sends the symbol to the external linking connector
        /// </summary>
        /// <param name="symbl"></param>
        private void SendToExternalLinking(string symbl)
        {
            this.BeginInvoke((MethodInvoker) delegate
            {
                GuiEnvironment.sendSymbolToExternalConnector(symbl);
            });
        }
		#endregion

        #region IsBrowserInitialized Element
        private void OnIsBrowserInitializedChanged(object sender, EventArgs e)
        {
            MiscHelper.InvokeIfRequired(this, (MethodInvoker)(() =>
            {
                if (ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser)) {
                    SupportUploadLogger.Log("MainForm.OnIsBrowserInitializedChanged — browser initialized (about:blank warm-up, nothing loaded)");
                }
            }));
        }
        #endregion

        /// <summary>
        /// Receives the updated quote quantity and type for the ensure charts to use that as the default selection
        /// </summary>
        /// <param name="quoteQuantity">the current quote quantity setting</param>
        /// <param name="quoteType">the current quote quantity type setting</param>
        /// <param name="changeSource">the interface that the chage has occurred in</param>
        private void OnDefaultTradeSizeUpdated(decimal quoteQuantity, string quoteType, string changeSource)
		{
			MiscHelper.InvokeIfRequired(this, (MethodInvoker)(() =>
			{
				if (changeSource.EqualsIgnoreCase("Charts"))
				{
					_userConfigSettings.OEPDefaultOrderQuantity = quoteQuantity;
					_userConfigSettings.OEPDefaultOrderQuantityUnits = quoteType;
					_userConfigSettings.Save();
					_optionsDialog?.LoadDefaultQuoatitySize();
				}
				else
				{
					var visibleForms = Application.OpenForms.OfType<Charts>().ToList().Where(x => !x.IsDisposed).ToList();

					if (visibleForms.Count <= 0)
						return;

					foreach (var form in visibleForms)
					{
						try
						{
							form.SyncDefaultTradeSizeWithOptions();
						}
						catch (Exception ex)
						{
							var msg = ex.StackTrace;

						}
					}
				}
			}));
		}

		private void _layoutManager_LayoutRestoreComplete( bool closedOldWindows )
        {
            SupportUploadLogger.Log("MainForm._layoutManager_LayoutRestoreComplete — layout restore complete");
            StartupReveal.Reveal("restore complete");

            if (IndexManager.IsSubscribed)
            {
                ToolBarIndicesVisible(true);
            }

            CyleNia.TIProGUI.Surfer.SurfManager manager = CyleNia.TIProGUI.Surfer.SurfManager.Instance();
			manager.Reset();
			if ( !manager.IsRunning & closedOldWindows )
            {
				manager.Start( true );
            }
            // Let the end-of-day system know that the layout has opened. Runs on the UI
            // thread after the restore finishes.
            BeginInvoke((Action)(() => _endOfDay?.LayoutOpened()));
            SetCSVLogger(GuiEnvironment.CSVLogger);
            // Usage streak greeting, shown once. Runs on the UI thread once the restore has finished.
            BeginInvoke((Action)(() => ExitDialogV2.StreakGreetingWindow.ShowOnce(this)));
            // The guided start-up
            if (FirstRunStartsByItself() || FirstRunInUse())
                BeginInvoke((Action)(() => FirstRunV2.FirstRunFlow.ShowGetStarted(FirstRunHost())));
            // People returning after time away see a catch-up
            if (FirstRunInUse())
                BeginInvoke((Action)(() => FirstRunV2.WhileAwayRecap.ShowOnce(FirstRunHost())));
            // The mini tour
            if (_offerFirstRunAfterLayout)
            {
                _offerFirstRunAfterLayout = false;
                BeginInvoke((Action)(() => OfferFirstRunToLayoutUser()));
            }
            // The one-time toolbar tour
            if (_offerCoachOnceAfterLayout)
            {
                _offerCoachOnceAfterLayout = false;
                BeginInvoke((Action)(() => OfferCoachOnce()));
            }
            // Toolbar and docked channel sized open
            if (_sizeIncludedLayoutAfterLayout)
            {
                _sizeIncludedLayoutAfterLayout = false;

                // Sizing waits briefly so that work still finishing after the restore
                // does not undo it.
                System.Windows.Forms.Timer wait = new System.Windows.Forms.Timer { Interval = 500 };
                wait.Tick += (s, e) =>
                {
                    wait.Stop();
                    wait.Dispose();
                    SizeTheIncludedLayout();
                };
                wait.Start();
            }
        }

        /// <summary>
        /// Sizes the toolbar and its docked channels open for the included layout. The
        /// toolbar gets the configured width, limited to the screen's working area, and
        /// is kept inside it. Each visible, normal docked channel is placed beneath the
        /// toolbar at its left edge, as tall as the room below the toolbar allows, up to
        /// the configured maximum height. Nothing is done while the window is minimized
        /// or maximized.
        /// </summary>
		private void SizeTheIncludedLayout ()
		{
			try
			{
                // The window cannot be sized while it is minimized or maximized, so it
                // is left alone
                if (IsDisposed || WindowState != FormWindowState.Normal)
                    return;

                Rectangle workingArea = Screen.FromControl(this).WorkingArea;

                int maximumToolbarWidth = OptionsV2.WindowSizing.Pixels(IncludedLayoutMaxWidth);
                int maximumChannelHeight = OptionsV2.WindowSizing.Pixels(IncludedLayoutMaxHeight);

                // Toolbar: the configured width, no wider than the screen, kept inside
                // the working area. Its height stays as it is
                int toolbarWidth = Math.Min(maximumToolbarWidth, workingArea.Width);
                int toolbarLeft = Math.Max(workingArea.Left, Math.Min(Left, workingArea.Right - toolbarWidth));
                int toolbarTop = Math.Max(workingArea.Top, Math.Min(Top, workingArea.Bottom - Height));
                int toolbarWidthOriginal = Width;
                SetBounds(toolbarLeft, toolbarTop, toolbarWidth, Height);

                // The window's bottom edge excluding the invisible resize border; this is
                // the edge that actually lines things up
                int visibleBottom = Bottom - HiddenFrame(Handle).Bottom;
                int roomFromTheToolbarToTheBottom = workingArea.Bottom - visibleBottom;

                // Channel: beneath the toolbar, at its left edge, as tall as it can be
                // without going past the working area, up to the configured ceiling
                int channelWidth = Math.Min(maximumToolbarWidth, workingArea.Width);
                int channelHeight = Math.Max(0, Math.Min(maximumChannelHeight, roomFromTheToolbarToTheBottom));
                string sizedChannels = "";

                if (channelHeight > 0)
                {
                    foreach (MainDockForm channel in Application.OpenForms.OfType<MainDockForm>().ToList())
                    {
                        if (channel.IsDisposed || !channel.Visible || channel.WindowState != FormWindowState.Normal)
                            continue;

                        int channelTop = visibleBottom - HiddenFrame(channel.Handle).Top;
                        channel.SetBounds(toolbarLeft, channelTop, channelWidth, channelHeight);
                        sizedChannels += (sizedChannels.Length > 0 ? ", " : "") + "'" + channel.Text + "'";
                    }
                }

                // Logs the sizes chosen and the screen's working area
                SupportUploadLogger.Log(
                    "Included layout: the toolbar was made " + toolbarWidth + " px wide (it was " + toolbarWidthOriginal + "); " +
                    "docked channel " + (sizedChannels.Length > 0 ? sizedChannels + " made " + channelWidth + " x " + channelHeight : "none sized") +
                    " (screen work area " + workingArea.Width + " x " + workingArea.Height + ")");
            }
            catch (Exception e)
			{
				TILogger.Error ("Included layout: the toolbar and docked channel could not be sized: " + e.Message, e);
			}
		}

        private struct FrameRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The size of the invisible resize border on each side of a window: the
        /// difference between the window's bounds and its visible frame bounds.
        /// Returns an empty frame when the bounds cannot be read.
        /// </summary>
        private static FrameRect HiddenFrame (IntPtr window)
        {
			try
			{
				// 9 is the extended frame bounds attribute
				if (!GetWindowRect(window, out FrameRect full)
					|| DwmGetWindowAttribute(window, 9, out FrameRect visible, Marshal.SizeOf(typeof(FrameRect))) != 0)
					return new FrameRect();

				return new FrameRect
				{
					Left = Math.Max(0, visible.Left - full.Left),
					Top = Math.Max(0, visible.Top - full.Top),
					Right = Math.Max(0, full.Right - visible.Right),
					Bottom = Math.Max(0, full.Bottom - visible.Bottom),
				};
			}
			catch
			{
				return new FrameRect();
			}
		}

		/// <summary>
        /// Creates _backupTimer and starts it
        /// </summary>
        private void CreateBackupTimer()
        {
            _backupTimer = new System.Windows.Forms.Timer();
            _backupTimer.Interval = XmlHelper.Property(XmlHelper.Node(_appConfig, "BACKUP_INTERVAL_MINUTES"), "VALUE", BACKUP_INTERVAL_MINUTES) * 60000;
            _backupTimer.Tick += new System.EventHandler(backupTimer_Tick);
            _backupTimer.Start();
        }
        /// <summary>
        /// backup layout to DefaultBackup.xml on predetermined timer intervals
        /// </summary>
        private void backupTimer_Tick(object sender, EventArgs e)
        {
            CreateDefaultLayoutBackupFile(false);
        }

        /// <summary>
        /// Keeps the layout exactly as it was before the conversion: copies the user's
        /// own layout to a CLASSIC file once, when the conversion changed anything, and
        /// never overwrites that copy afterwards.
        /// </summary>
        private static void KeepClassicStartUpLayout (string layoutFile)
        {
            try
            {
                var report = LayoutConversion.LayoutV2Option.LastReport;
                if (report == null || !report.ChangedAnything || string.IsNullOrEmpty(layoutFile) || !File.Exists(layoutFile))
                    return;

                string directory = Path.GetDirectoryName(layoutFile);
                string copyFile = Path.Combine(directory, Path.GetFileNameWithoutExtension(layoutFile) + "_CLASSIC_BEFORE_V2" + Path.GetExtension(layoutFile));

                if (!File.Exists(copyFile))
                    File.Copy(layoutFile, copyFile); // the first (and only) time: keep the untouched layout
            }
            catch (Exception)
            {
                // Keeping the old copy is a safety net; never fail the start up over it
            }
        }
        /// <summary>
        /// Creates _webBrowserTimer and starts it
        /// </summary>
        private void CreateWebBrowserTimer()
        {
            _webBrowserTimer = new System.Windows.Forms.Timer();
            _webBrowserTimer.Interval = 60000; // Every minute.
            _webBrowserTimer.Tick += new System.EventHandler(webBrowserTimer_Tick);
            _webBrowserTimer.Start();
        }
	}
}
