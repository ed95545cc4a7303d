/*
 * Reapplies culture-specific text and icons to the main menus, saves and restores the main
 * window's bounds as XML, copies user settings into GuiEnvironment statics, and finds the data
 * directory and layout file. CultureChanged first runs and clears _deleteDynamicItems, the removal
 * delegate built on its previous run. It then relabels the menus from _appConfig, rebuilds the
 * Help menu's extra entries and stores a new removal delegate for the next run. SaveLayout and
 * RestoreLayout undo each other's Win10 size adjustment. PlacementLayoutFile goes through
 * ReturnFilePath and GetDataDirectory, and GetDataDirectory sets GuiEnvironment.DataDirectory as a
 * side effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.EnhancedSingleStockWindow;
using CyleNia.TIProGUI.FirstRunV2;
using CyleNia.TIProGUI.LimitAlerts;
using CyleNia.XML;

namespace EldeLio {
	public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode {
		#region Public Methods
		// This is called b/c the user switched the culture.
		public void CultureChanged() {
			// Runs the removal delegate built by the previous call, so the Help items and
			// separator inserted last time are removed and disposed before new ones go in; without
			// this, each language switch would stack a second copy at the top of the Help menu.
			if (_deleteDynamicItems != null) {
				_deleteDynamicItems();
			}

			// Cleared so that the += further down starts a fresh delegate instead of chaining onto
			// the one that just ran, which would try to remove already-disposed items again.
			_deleteDynamicItems = null;
			CheckVersionNow();

			// Only the two-letter ISO name is compared, so region variants such as en-GB and en-US
			// both check the same "en" language entry.
			var selectedCulture = GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName;

			// Every Chinese culture, simplified or traditional, reports "zh" here, so the
			// comparison below matches whichever language item carries the value "zh-Hans".
			if (selectedCulture == "zh") {
				selectedCulture = "zh-Hans"; // Considered simplified Chinese
			}

			// Checks each language item whose stored value equals the selected culture and
			// unchecks all the others, iterating over a list copy of the pairs.
			foreach (var languageOption in _languageMenuItems.ToList()) {
				languageOption.Key.Checked = (selectedCulture == languageOption.Value);
			}

			// A menu's own caption comes from the TEXT of its top-level node, while its items read
			// child nodes under that node's PHRASES; "***" is the fallback, so a missing node or
			// translation shows up visibly instead of as a blank item.
			var fileMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "FILE_MENU"), "PHRASES");
			fileToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "FILE_MENU"), "TEXT", "***");
			loadWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "LOAD_WINDOW"), "TEXT", "***");
			saveLayoutToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "SAVE_LAYOUT"), "TEXT", "***");
			loadLayoutToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "LOAD_LAYOUT"), "TEXT", "***");
			saveToCloudToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "SAVE_TO_CLOUD"), "TEXT", "***");
			loadFromCloudToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "LOAD_FROM_CLOUD"), "TEXT", "***");
			exitToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "EXIT"), "TEXT", "***");
			var newMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES");
			newToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "NEW_MENU"), "TEXT", "***");
			newAlertWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_ALERT_WINDOW"), "TEXT", "***");
			newTopListWindowMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_TOPLIST_WINDOW"), "TEXT", "***");
			newMultiStrategyWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_MULTI_STRATEGY_WINDOW"), "TEXT", "***");
			newCompareCountWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_COMPARE_COUNT_WINDOW"), "TEXT", "***");
			newSingleStockToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_SINGLE_STOCK_WINDOW"), "TEXT", "***");
			newChartWindowtoolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_CHART_WINDOW"), "TEXT", "***");
			newLimitAlertsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_LIMIT_ALERTS_WINDOW"), "TEXT", "***");
			welcomeScreenToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_WELCOME_WINDOW"), "TEXT", "***");
			channelBarToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_CHANNEL_BAR_WINDOW"), "TEXT", "***");
			newDockWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_DOCKED_WINDOW"), "TEXT", "***");
			newDockedChannelBarToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_DOCKED_CHANNEL_BAR_WINDOW"), "TEXT", "***");
			newRealTimeStockRaceToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_REAL_TIME_STOCK_RACE_WINDOW"), "TEXT", "***");
			// Both AI assistant items read the same NEW_TI_GPT_WINDOW node, and unlike the items
			// above they fall back to readable text rather than "***".
			newGPTHelpToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_TI_GPT_WINDOW"), "TEXT", "AI Assistant");
			newGPTHelpStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_TI_GPT_WINDOW"), "TEXT", "AI Assistant");
			var toolsMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "TOOLS_MENU"), "PHRASES");
			toolsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "TOOLS_MENU"), "TEXT", "***");
			symbolListsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "SYMBOL_LISTS"), "TEXT", "***");
			externalLinkingToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "EXTERNAL_LINKING"), "TEXT", "***");
			optionsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "OPTIONS"), "TEXT", "***");
			fontToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "RESET_FONT"), "TEXT", "***");
			languageToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "LANGUAGE"), "TEXT", "***");
			windowsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "WINDOWS_MENU"), "TEXT", "***");
			helpToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "HELP_MENU"), "TEXT", "***");
			muteSoundMenuItem.ToolTipText = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "TOGGLE_SOUND"), "TEXT", "***");
			var accountMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES");
			accountMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "TEXT", "***");
			loginToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "LOGIN"), "TEXT", "***");
			resetConnectionToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "RESET_CONNECTION"), "TEXT", "***");
			// Hidden here on every call and shown again only in the _lightSpeedEnabled branch near
			// the end, depending on the stored agreement answer.
			exchangeAgreementToolStripMenuItem.Visible = false;
			var loginNodes = XmlHelper.Node(_appConfig, "LOGIN_WINDOW");
			// MakeHyperlink sets up these three account items from the HYPERLINK1 to HYPERLINK3
			// children of LOGIN_WINDOW.
			createAccountToolStripMenuItem.MakeHyperlink(XmlHelper.Node(loginNodes, "HYPERLINK1"));
			activateAccountToolStripMenuItem.MakeHyperlink(XmlHelper.Node(loginNodes, "HYPERLINK2"));
			forgotMyPasswordToolStripMenuItem.MakeHyperlink(XmlHelper.Node(loginNodes, "HYPERLINK3"));
			var helpMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "HELP_MENU"), "PHRASES");
			aboutToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(helpMenuPhrases, "ABOUT"), "TEXT", "***");
			sendFilesToSupportToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(helpMenuPhrases, "SEND_FILES_TO_SUPPORT"), "TEXT", "***");
			// Menu icons are reassigned on every culture change, taken from each window type's
			// WindowIconCache.
			newAlertWindowToolStripMenuItem.Image = AlertForm.WindowIconCache.MenuImage;
			newTopListWindowMenuItem.Image = TopListForm.WindowIconCache.MenuImage;
			newMultiStrategyWindowToolStripMenuItem.Image = global::CyleNia.TIProGUI.MultiStrategy.WindowIconCache.MenuImage;
			symbolListsToolStripMenuItem.Image = SymbolListForm.WindowIconCache.MenuImage;
			externalLinkingToolStripMenuItem.Image = ExternalLinking.WindowIconCache.MenuImage;
			formulaEditorToolStripMenuItem.Image = global::CyleNia.TIProGUI.FormulaEditor.FormulaEditor.WindowIconCache.MenuImage;
			newCompareCountWindowToolStripMenuItem.Image = CompareCount.WindowIconCache.MenuImage;
			saveToCloudToolStripMenuItem.Image = SaveToCloud.WindowIconCache.MenuImage;
			newSingleStockToolStripMenuItem.Image = EnhancedSingleStockDockWindow.WindowIconCache.MenuImage;
			loadFromCloudToolStripMenuItem.Image = LoadFromCloud.WindowIconCache.MenuImage;
			newChartWindowtoolStripMenuItem.Image = Charts.WindowIconCache.MenuImage;
			newLimitAlertsToolStripMenuItem.Image = LimitAlertsForm.WindowIconCache.MenuImage;
			// Each of these lines builds a new 16x16 Icon from a resource and converts it to a
			// Bitmap every time the culture changes.
			welcomeScreenToolStripMenuItem.Image = (new Icon(Properties.Resources.W_icon, 16, 16)).ToBitmap();
			// The second welcome item is optional and, when present, shares the first welcome
			// item's image.
			if (this._welcomeV2MenuItem != null)
				_welcomeV2MenuItem.Image = this.welcomeScreenToolStripMenuItem.Image;
			channelBarToolStripMenuItem.Image = (new Icon(Properties.Resources.C_icon, 16, 16)).ToBitmap();
			optionsToolStripMenuItem.Image = (new Icon(Properties.Resources.Options_icon, 16, 16)).ToBitmap();
			newDockWindowToolStripMenuItem.Image = (new Icon(Properties.Resources.D_BLUE, 16, 16)).ToBitmap();
			// Both docked-window items are visible only while _dockPanelMode is set.
			newDockWindowToolStripMenuItem.Visible = _dockPanelMode;
			newDockedChannelBarToolStripMenuItem.Image = (new Icon(Properties.Resources.D_BLUE, 16, 16)).ToBitmap();
			newDockedChannelBarToolStripMenuItem.Visible = _dockPanelMode;
			symbolLinkingChannelsToolStripMenuItem.Image = (new Icon(Properties.Resources.Linking_groups, 16, 16)).ToBitmap();
			newRealTimeStockRaceToolStripMenuItem.Image = (new Icon(Properties.Resources.StockRace, 16, 16)).ToBitmap();
			newGPTHelpToolStripMenuItem.Image = (new Icon(global::EldeLio.Properties.Resources.ai_assistant, 16, 16)).ToBitmap();
			newGPTHelpStripMenuItem.Image = (new Icon(global::EldeLio.Properties.Resources.ai_assistant, 16, 16)).ToBitmap();

			// The development-mode suffix below is appended to the title as it stands after
			// SetWindowTitle.
			SetWindowTitle();

			if (GuiEnvironment.DevelopmentMode) {
				Text += " [Development Mode Enabled, Connection: " + _userConfigSettings.ConnectionName + "]";

				// The menu strip is tinted only when HIGHLIGHT_DEVELOPMENT_MODE has ENABLED set
				// exactly to "YES"; a missing node reads as "NO".
				if (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "HIGHLIGHT_DEVELOPMENT_MODE"), "ENABLED", "NO") == "YES") {
					menuStrip1.BackColor = Color.MistyRose;
				}
			}

			// Each link passes its current value as the fallback, so a missing node or translation
			// keeps the previous link instead of blanking it.
			GuiEnvironment.MarketingLink = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "MARKETING_LINK"), "TEXT", GuiEnvironment.MarketingLink);
			GuiEnvironment.BrokeragePlusMarketingLink = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "BROKERAGEPLUS_MARKETING_LINK"), "TEXT", GuiEnvironment.BrokeragePlusMarketingLink);
			GuiEnvironment.ChannelDescriptionsLink = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "CHANNEL_DESCRIPTIONS"), "TEXT", GuiEnvironment.ChannelDescriptionsLink);
			GuiEnvironment.MarketExploreLink = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "MARKET_EXPLORER_GUIDE_LINK"), "TEXT", GuiEnvironment.MarketExploreLink);
			GuiEnvironment.ApplyShowMilitaryTime(_userConfigSettings.ShowMilitaryTime);

			// Same fallback pattern: the dock panel title changes only when the config supplies
			// text for this culture.
			_mainDockPanelTitle = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "MAIN_DOCK_PANEL_TITLE"), "TEXT", _mainDockPanelTitle);

			// One menu item is reused across iterations until MakeHyperlink accepts a node. For
			// example, if the first two children of HELP_MENU are rejected and the third is
			// accepted, only one item is created, and it is inserted at index 0.
			ToolStripMenuItem hyperlinkMenuItem = null;
			var dynamicItems = new List<ToolStripMenuItem>();

			foreach (XmlNode hyperlink in XmlHelper.Enum(XmlHelper.Node(_appConfig, "HELP_MENU"))) {
				if (hyperlinkMenuItem == null)
					hyperlinkMenuItem = new System.Windows.Forms.ToolStripMenuItem();

				if (hyperlinkMenuItem.MakeHyperlink(hyperlink)) {
					// Inserting at dynamicItems.Count places the accepted links at the top of the
					// Help menu in config order, at index 0, then 1, and so on, ahead of the
					// designer-created items.
					helpToolStripMenuItem.DropDownItems.Insert(dynamicItems.Count, hyperlinkMenuItem);
					dynamicItems.Add(hyperlinkMenuItem);
					hyperlinkMenuItem = null;
				}
			}

			// Added only when _optimaBuild is false; its caption is fixed text and is not read
			// from the culture config.
			if (!_optimaBuild)
			{
				var contactSupport = new ToolStripMenuItem { Text = "Co&ntact Support" };
				contactSupport.Click += contactSupportToolStripMenuItem_Click;
				helpToolStripMenuItem.DropDownItems.Insert(dynamicItems.Count, contactSupport);
				dynamicItems.Add(contactSupport);
			}

			// The separator goes at index Count, directly after the last inserted item, dividing
			// them from the static Help entries; it is not added when no items were inserted.
			if (dynamicItems.Count > 0) {
				var hyperlinkSeparator = new ToolStripSeparator();
				helpToolStripMenuItem.DropDownItems.Insert(dynamicItems.Count, hyperlinkSeparator); // Insert at same offset as first loop
				// The lambda captures this call's dynamicItems list and separator, so the next
				// CultureChanged removes and disposes exactly these objects and nothing from the
				// designer.
				_deleteDynamicItems += () => {
					foreach (var dependentItem in dynamicItems) {
						helpToolStripMenuItem.DropDownItems.Remove(dependentItem);
						dependentItem.Dispose();
					}
					helpToolStripMenuItem.DropDownItems.Remove(hyperlinkSeparator);
					hyperlinkSeparator.Dispose();
				};
			}

			// In _lightSpeedEnabled mode the three account hyperlinks and their separator are
			// hidden and the exchange agreement item takes their place.
			if (_lightSpeedEnabled) {
				createAccountToolStripMenuItem.Visible = false;
				activateAccountToolStripMenuItem.Visible = false;
				forgotMyPasswordToolStripMenuItem.Visible = false;
				toolStripSeparator7.Visible = false;


				// The item gets its culture text from EXCHANGE_AGREEMENTS, the same node its click
				// handler reads for the URL.
				var exchangeAgreementsNode = XmlHelper.Node(_appConfig, "EXCHANGE_AGREEMENTS");
				exchangeAgreementToolStripMenuItem.Text = XmlHelper.PropertyForCulture(exchangeAgreementsNode, "TEXT", "***");
				// As after the agreement check: shown only for a stored answer of 1 or 2.
				exchangeAgreementToolStripMenuItem.Visible = _userConfigSettings.ExchangeAgreements == "1" || _userConfigSettings.ExchangeAgreements == "2";
			}

			// Runs last, after every caption has been reset for the new culture.
			RefreshAccountStatus();
		}

		/// <summary>
		/// Builds the URL by appending the current login username as-is to the ACTION string of
		/// EXCHANGE_AGREEMENTS, then hands it to Process.Start to open.
		/// </summary>
		private void exchangeAgreementToolStripMenuItem_Click(object sender, EventArgs e) {
			var exchangeAgreementsNode = XmlHelper.Node(_appConfig, "EXCHANGE_AGREEMENTS");
			var url = XmlHelper.Property(exchangeAgreementsNode, "ACTION", "") + _connectionMaster.LoginManager.Username;
			Process.Start(url);
		}

		/// <summary>
		/// Writes one WINDOW node. When the form is minimized or maximized, RestoreBounds is saved
		/// instead of the live bounds, so a reload gets a usable normal size; WindowState is always
		/// written as Normal, so a maximized window comes back un-maximized at its restored size.
		/// </summary>
		private void SaveLayout(XmlNode parent) {
			var tmpHieght = Height;
			var tmpWidth = Width;
			var tmpTop = Top;
			var tmpLeft = Left;

			if (WindowState == FormWindowState.Minimized || WindowState == FormWindowState.Maximized) {
				tmpHieght = RestoreBounds.Height;
				tmpWidth = RestoreBounds.Width;
				tmpTop = RestoreBounds.Top;
				tmpLeft = RestoreBounds.Left;
			}

			var windowStateNode = XmlHelper.NewNode(parent, "WINDOW");

			XmlHelper.SetProperty(windowStateNode, "FORM_TYPE", FORM_TYPE);
			XmlHelper.SetProperty(windowStateNode, "Top", tmpTop);
			XmlHelper.SetProperty(windowStateNode, "Left", tmpLeft);

			// On Win10 the stored size is reduced by HEIGHT_INCREASE and WIDTH_INCREASE, and
			// RestoreLayout adds them back. A window W wide is saved as W - WIDTH_INCREASE and
			// restored to W.
			if (GuiEnvironment.RunningWin10) {
				var modifiedTmpHeight = tmpHieght - GuiEnvironment.HEIGHT_INCREASE;
				var modifiedTmpWidth = tmpWidth - GuiEnvironment.WIDTH_INCREASE;
				// Left moves right by half the width increase and is stored only when windows do
				// not open relative to the main window; RestoreLayout moves it back left by the
				// same half.
				var modifiedLeft = tmpLeft + GuiEnvironment.WIDTH_INCREASE / 2;
				XmlHelper.SetProperty(windowStateNode, "Height", modifiedTmpHeight);
				XmlHelper.SetProperty(windowStateNode, "Width", modifiedTmpWidth);

				if (!GuiEnvironment.openRelativeToMainWindow) { // This is an attempt to roughly adjust the center of the Main Window to the center of the screen.
					XmlHelper.SetProperty(windowStateNode, "Left", modifiedLeft);
				}
			} else {
				XmlHelper.SetProperty(windowStateNode, "Height", tmpHieght);
				XmlHelper.SetProperty(windowStateNode, "Width", tmpWidth);
			}

			XmlHelper.SetProperty(windowStateNode, "WindowState", FormWindowState.Normal);
		}

		private void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition = false, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "") {
			// Makes sure the market data client exists before the layout is applied; if creation
			// throws, the error is logged and the restore carries on.
			if (!DalneVia.Clients.MarketData.MarketDataClient.Created) {
				try { GuiEnvironment.CreateMarketDataClient(); } catch (Exception exc) { TILogger.Error(exc.Message, exc); }
			}

			// When IndexManager is subscribed, the toolbar indices are turned off.
			if (IndexManager.IsSubscribed) { // Turn off button setting if indices enabled
				ToolBarIndicesVisible(false);
			}

			if (!ignorePosition) {
				// On the first layout load, or when windows do not open relative to the main
				// window, the saved position is applied directly. Otherwise it is only recorded in
				// GuiEnvironment.newMainWindowTop and newMainWindowLeft, and the form keeps its
				// current position.
				if (!GuiEnvironment.openRelativeToMainWindow || firstTimeLoadingLayout) {
					Top = XmlHelper.Property(description, "Top", Top);
					Left = XmlHelper.Property(description, "Left", Left);
				} else if (GuiEnvironment.openRelativeToMainWindow) {

					GuiEnvironment.newMainWindowTop = XmlHelper.Property(description, "Top", Top);
					GuiEnvironment.newMainWindowLeft = XmlHelper.Property(description, "Left", Left);

				}

				// Each property falls back to the current value, so a node missing Height or Width
				// leaves that dimension unchanged.
				Height = XmlHelper.Property(description, "Height", Height);
				Width = XmlHelper.Property(description, "Width", Width);

				// The inverse of SaveLayout's Win10 adjustment: the increases are added back, and
				// Left moves left by half the width increase under the same condition it was
				// shifted on save.
				if (GuiEnvironment.RunningWin10) {
					Height += GuiEnvironment.HEIGHT_INCREASE;
					Width += GuiEnvironment.WIDTH_INCREASE;

					if (!GuiEnvironment.openRelativeToMainWindow) {
						Left += -GuiEnvironment.WIDTH_INCREASE / 2;
					}
				}

				// Runs after sizing, so the window is brought fully on screen using its final
				// bounds.
				LayoutManager.MakeFullyVisible(this);
			}

			// Cleared even when ignorePosition is true, so every later load with relative opening
			// goes through the recording branch above.
			firstTimeLoadingLayout = false;
			// A layout written by SaveLayout carries Normal here, so any maximize state comes only
			// from a value stored differently in the XML.
			WindowState = XmlHelper.PropertyEnum<FormWindowState>(description, "WindowState", WindowState); // Needs to be done after resizing

			// Records the window state list after the final bounds and state are in place.
			SaveWindowStateList();
		}

		/// <summary>
		/// Copies the OddsMaker values from user settings into GuiEnvironment; the commission and
		/// slippage minimums are set only when _optimaBuild is true and are otherwise left
		/// untouched.
		/// </summary>
		private void SetOddsMakerSettings() {
			GuiEnvironment.Commission = _userConfigSettings.Commission;
			GuiEnvironment.Slippage = _userConfigSettings.Slippage;

			if (_optimaBuild) {
				GuiEnvironment.CommissionMinimum = 2.5;
				GuiEnvironment.SlippageMinimum = 0.01;
			}

			GuiEnvironment.StartingEquity = _userConfigSettings.StartingEquity;
			GuiEnvironment.ShareSize = _userConfigSettings.ShareSize;
			GuiEnvironment.PositionSizing = _userConfigSettings.PositionSizing;
		}

		/// <summary>
		/// Copies the AI position-sizing settings, and the chart-follows-signal-timeframe flag,
		/// from user settings into GuiEnvironment.
		/// </summary>
		private void SetAiPositionSizingSettings() {
			GuiEnvironment.AiPositionSizingType = _userConfigSettings.AiPositionSizing;
			GuiEnvironment.AiSharesPerTrade = _userConfigSettings.AiSharesPerTrade;
			GuiEnvironment.AiDollarsPerTrade = _userConfigSettings.AiDollarsPerTrade;
			GuiEnvironment.AiRiskDollars = _userConfigSettings.AiRiskDollars;
			GuiEnvironment.HollyDefaultDollars = _userConfigSettings.HollyDefaultDollars;
			GuiEnvironment.ChartFollowsAiSignalTimeframe = _userConfigSettings.ChartFollowsAiSignalTimeframe;
		}
		/// <summary>
		/// Copies the MM position size and its sizing mode from user settings into GuiEnvironment.
		/// </summary>
		private void SetMMPositionSizingSettings() {
			GuiEnvironment.MMPositionSize = _userConfigSettings.MMPositionSize;
			GuiEnvironment.MMPositionSizingMode = _userConfigSettings.MMPositionSizingMode;
		}

		/// <summary>
		/// Copies the common symbol list codes from user settings into GuiEnvironment.
		/// </summary>
		private void SetCommonSymbolListCodes() {
			GuiEnvironment.CommonSymbolListCodes = _userConfigSettings.CommonSymbolListCodes;
		}

		/// <summary>
		/// Looks up _defaultFileName through ReturnFilePath; when that finds nothing and a
		/// first-run data directory is set, FirstRunSandbox.KeptPlace supplies the path instead.
		/// The result can still be empty.
		/// </summary>
		private string PlacementLayoutFile() {
			string ret = ReturnFilePath(_defaultFileName);

			if (string.IsNullOrEmpty(ret) && _firstRunDataDirectory != null) {
				ret = FirstRunSandbox.KeptPlace(_firstRunDataDirectory);
			}

			return ret;

		}

		/// <summary>
		/// A set first-run directory wins outright and nothing is created. Otherwise
		/// Documents\_appNameInternal is created if needed and folder shortcuts are made. If
		/// creating the folder throws, the result stays the bare Documents path, or "" if that
		/// lookup also failed.
		/// </summary>
		private string GetDataDirectory() {
			if (_firstRunDataDirectory != null) {
				GuiEnvironment.DataDirectory = _firstRunDataDirectory;
				return _firstRunDataDirectory;
			}

			var dirName = "";
			try {
				dirName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			} catch { }

			var result = dirName; // Just in case
			try {
				// Make sure the directory exists.
				var dataPath = dirName + "\\" + _appNameInternal;
				if (!Directory.Exists(dataPath)) {
					Directory.CreateDirectory(dataPath);
				}
				// result is set before CreateFolderShortcuts, so a failure while making shortcuts
				// still returns the created data folder.
				result = dataPath;
				CreateFolderShortcuts();
			} catch {
			}
			GuiEnvironment.DataDirectory = result;
			return result;
		}

		/// <summary>
		/// Creates up to two .lnk shortcuts inside Documents\_appNameInternal, with names read from
		/// PHRASES for the current culture. One points to the shared defaults folder when that
		/// folder exists, the other to the old ApplicationData folder when it exists. The existence
		/// checks keep either one from being recreated, and failures are swallowed.
		/// </summary>
		private void CreateFolderShortcuts() {
			//Create the first folder shortcut if it doesn't already exist
			string OriginalDocumentsPath = "";
			string OriginalApplicationDataPath = "";
			string SharedDefaultsRoot = "";
			try {
				OriginalDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				OriginalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				SharedDefaultsRoot = ProductIdentity.Current.SharedDefaultsRoot;
			} catch { }
			string BlankDataSandboxPath = OriginalDocumentsPath + "\\" + _appNameInternal;
			string DefaultFilesShortcutName = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "DEFAULT_FILES_SHORTCUT"), "TEXT", "***");
			string AppName = SharedDefaultsRoot + "\\" + _appNameInternal;
			string DefaultFilesShortcutPath = BlankDataSandboxPath + "\\" + DefaultFilesShortcutName + ".lnk";
			try {
				if (!File.Exists(DefaultFilesShortcutPath) && Directory.Exists(AppName))
					createShortcut(DefaultFilesShortcutPath, AppName, null);
			} catch { }

			//Create the second default folder shortcut if old directory path in "ApplicationData" exists.
			string OldAppPathForShare = OriginalApplicationDataPath + "\\" + _appNameInternal;
			// The second shortcut is considered only when the old ApplicationData folder is
			// present; the same path is reused as its target.
			if (Directory.Exists(OldAppPathForShare)) {
				string OldDefaultFilesShortcutName = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "OLD_DEFAULT_FILES_SHORTCUT"), "TEXT", "***");
				string OldAppName = OriginalApplicationDataPath + "\\" + _appNameInternal;
				string OldDefaultFilesShortcutPath = BlankDataSandboxPath + "\\" + OldDefaultFilesShortcutName + ".lnk";
				try {
					if (!File.Exists(OldDefaultFilesShortcutPath))
						createShortcut(OldDefaultFilesShortcutPath, OldAppName, null);
				} catch { }
			}
		}

		/// <summary>
		/// Search order: the data directory, then, only when no first-run directory is set,
		/// ApplicationData\_appNameInternal, then SharedDefaultsRoot\_appNameInternal. The first
		/// existing file wins, and "" is returned when none exists or any lookup throws. Calling
		/// GetDataDirectory here also sets GuiEnvironment.DataDirectory and may create the folder
		/// and shortcuts.
		/// </summary>
		private string ReturnFilePath(string localFileName) {
			//Check the first-run data directory first.
			//FirstRun is called after this, 
			//if the DefaultFiles folder doesn't have the latest file,
			//it will attempt to keep the latest file;
			//if ""KeptPlace"" doesn't return a value after the FirstRun,
			//use the old data folder.
			string filePath = GetDataDirectory() + "\\" + localFileName;
			string strFile = "";
			try {
				if (File.Exists(filePath)) {
					strFile = filePath;
				}
				else if (_firstRunDataDirectory == null) { //When FirstRunDataDirectory is avaliable, it overrides the true first run.
					string OriginalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					filePath = OriginalApplicationDataPath + "\\" + _appNameInternal + "\\" + localFileName;
					if (File.Exists(filePath)) {
						strFile = filePath;
					} else {
						string SharedDefaultsRoot = ProductIdentity.Current.SharedDefaultsRoot;
						filePath = SharedDefaultsRoot + "\\" + _appNameInternal + "\\" + localFileName;
						if (File.Exists(filePath)) {
							strFile = filePath;
						}
					}
				}

			} catch { } //Avoid exception

			// An empty string, not null, signals that the file was not found, which is what
			// PlacementLayoutFile tests with IsNullOrEmpty.
			return strFile;
		}

		#endregion 
	}
}
