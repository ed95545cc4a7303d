using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.LimitAlerts;
using CyleNia.TIProGUI.PriceAlertsV2;
using CyleNia.TIProGUI.SingleStockV2;
using CyleNia.XML;
using IdeaSurfV2 = CyleNia.TIProGUI.IdeaSurfV2;
using ToolbarV2 = CyleNia.TIProGUI.ToolbarV2;

namespace EldeLio
{

  public partial class MainForm : Form, ICultureListener, CyleNia.TIProGUI.IFont, CyleNia.Extensions.IMainProgram, ISnapToGrid, IDemoMode
  {
    /// <summary>
    /// IMainProgram AddToToolsMenu implementation. This is where extensions can expose functions to the user. Must call
    /// from the UI thread.
    /// </summary>
    /// <param name="name">Name to display in the menu.</param>
    /// <param name="callback">What to do when this item is selected.</param>
    /// <returns>A handle to the ToolStripMenuItem added. This will allow the extension to remove this item in the future
    /// and to replace it with a submenu.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    ToolStripMenuItem IMainProgram.AddToToolsMenu(string name, Action callback)
    {
      // The separator stays hidden until some extension adds an item, so an empty extension
      // section shows no stray line.
      seperatorForExtensions.Visible = true;

      var newToolsItem = new ToolStripMenuItem(name);

      // Determine which assembly is adding this item: the explicitly-tagged extension takes priority over stack-walking.
      var callingAssemblyName = _extensionBeingInitialized
          ?? Assembly.GetCallingAssembly().GetName().Name;

      // Mark as development tool if this is a development-only assembly
      if (ToolbarV2.ToolbarNewMenu.IsDevelopmentAssembly(callingAssemblyName))
      {
        ToolbarV2.ToolbarNewMenu.MarkDevelopmentTool(newToolsItem);
        ToolbarV2.ToolbarLog.Info($"File > New: '{name.Replace("&", "")}' is a development tool (added by {callingAssemblyName})");
      }

      if (callback != null)
        newToolsItem.Click += (a, c) => callback();

      // The ampersand marks a mnemonic in the menu text and is removed before matching, so "&Money
      // Machine" still counts as an exact match.
      string stringName = Regex.Replace(name, @"(\&)", "");
      if (stringName.Contains("Brokerage Plus"))
      {
        // Fixed positions 2 and 3 assume the New drop-down already holds at least that many items;
        // Insert throws ArgumentOutOfRangeException when the index is past the end.
        newToolStripMenuItem.DropDown.Items.Insert(2, newToolsItem);
      }

      else if (stringName.Equals("Money Machine"))
      {
        newToolStripMenuItem.DropDown.Items.Insert(3, newToolsItem);
      }

      else if (stringName.Contains("Market Explorer"))
      {
        // Market Explorer goes directly before the extension separator, so it stays ahead of every
        // extension item later appended to the end.
        int index = newToolStripMenuItem.DropDown.Items.IndexOf(seperatorForExtensions);
        newToolStripMenuItem.DropDown.Items.Insert(index, newToolsItem);
      }

      else
      {
        newToolStripMenuItem.DropDown.Items.Add(newToolsItem);
      }

      return newToolsItem;
    }

    /// <summary>
    /// IMainProgram AddToRealToolsMenu implementation. This is where extensions can expose functions to the user. Must call
    /// from the UI thread.
    /// </summary>
    /// <param name="name">Name to display in the menu.</param>
    /// <param name="callback">What to do when this item is selected.</param>
    /// <returns>A handle to the ToolStripMenuItem added. This will allow the extension to remove this item in the future
    /// and to replace it with a submenu.</returns>
    ToolStripMenuItem IMainProgram.AddToRealToolsMenu(string name, Action callback)
    {
      var newToolsItem = new ToolStripMenuItem(name);
      if (callback != null)
        newToolsItem.Click += (a, c) => callback();

      // Index 4 assumes the Tools drop-down already has four or more items; each later call also
      // inserts at 4, so the item added last appears first.
      toolsToolStripMenuItem.DropDown.Items.Insert(4, newToolsItem);
      return newToolsItem;
    }

    /// <summary>
    /// Adds a BrokeragePlusStartPanel to the menu strip.
    /// </summary>
    ToolStripControlHost IMainProgram.AddPanelToToolBar(Action liveCallback, Action simCallback)
    {
      BrokeragePlusStartPanel startPanel = new BrokeragePlusStartPanel();

      if (liveCallback != null)
        startPanel.ClickLive += (a, c) => liveCallback();

      if (simCallback != null)
        startPanel.ClickSim += (a, c) => simCallback();

      // The host takes the font height so the panel lines up with the text items on the menu
      // strip.
      int height = GuiEnvironment.FontSettings.Height;

      ToolStripControlHost startPanelHost = new ToolStripControlHost(startPanel)
      {
        Alignment = ToolStripItemAlignment.Left,
        Height = height,
        Padding = new Padding(0),
        Margin = new Padding(2, 1, 2, 1),
        Visible = true
      };

      // Position 6 on the menu strip has the same rule: the strip must already hold six items, and
      // later panels go in front of earlier ones.
      menuStrip1.Items.Insert(6, startPanelHost);

      return startPanelHost;
    }

    /// <summary>
    /// Expose the ConnectionMaster to extensions.
    /// </summary>
    IConnectionMaster IMainProgram.ConnectionMaster { get { return _connectionMaster; } }

    /// <summary>
    /// Add a new control to our monitor.
    /// </summary>
    /// <param name="control">The new control to display.</param>
    void IMainProgram.AddMonitorControl(Control control)
    {
      // Each monitor control gets its own new column of fixed width, so the count goes up before
      // the control is placed in the last column (ColumnCount - 1).
      ++tableLayoutPanel1.ColumnCount;
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, control.Width));
      control.Dock = DockStyle.None;
      // Anchoring on all four sides while undocked lets the control stretch with its table cell.
      control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tableLayoutPanel1.Controls.Add(control, tableLayoutPanel1.ColumnCount - 1, 0);
    }

    #region compare count
    private void newCompareCountWindowToolStripMenuItem_Click(object sender, EventArgs e)
    {
      GuiEnvironment.RecordUseCase("Main.File.NewCompareCount", _sendManager);
      string fileName = _layoutManager.Directory + @"\DEFAULT_CompareCount.WTI";
      string appDefaultsPath = ProductIdentity.Current.SharedDefaultsRoot;
      // If the file doesn't exist default to the core product default .WTI file.
      string appDefaultFileName = appDefaultsPath + @"\" + _appNameInternal + @"\DEFAULT_CompareCount.WTI";
      XmlNode xml = null;
      Settings defaultSettings = Settings.DecentSample();
      if (File.Exists(fileName))
      {
        xml = _layoutManager.GetXmlFromFile(fileName);
      }
      else if (File.Exists(appDefaultFileName))
      {
        xml = _layoutManager.GetXmlFromFile(appDefaultFileName);
      }
      // we need to grab what was saved without loading it
      if (xml != null)
      {
        // Only the settings are read from the saved window here, so the config dialog can start
        // from them; the window itself is restored later, and only if the user picks OK.
        defaultSettings.Load(xml.Node("WINDOW"));
      }
      using (CompareCountConfig cli = new CompareCountConfig(_connectionMaster, defaultSettings, true))
      {
        cli.ShowDialog();
        if (cli.DialogResult == DialogResult.OK)
        {
          CompareCount cc = new CompareCount(_connectionMaster);
          // xml is only non-null when one of the two default files exists; with neither file
          // present, choosing OK in the dialog reaches Node on a null reference here.
          cc.Restore(xml.Node("WINDOW"), false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
          // Settings are assigned after Restore so the values the user just confirmed in the
          // dialog replace whatever Restore read from the file.
          cc.Settings = defaultSettings;
          cc.UpdateChartDisplay();
          cc.Show();
          GuiEnvironment.SetWindowOpeningPosition(cc);
        }
      }
    }
    #endregion

    #region Cloud menu
    private void saveToCloudToolStripMenuItem_Click(object sender, EventArgs e)
    {
      GuiEnvironment.RecordUseCase("Main.File.SaveToCloud", _sendManager);
      SaveToCloud.DoIt(_connectionMaster.SendManager);
    }

    private void loadFromCloudToolStripMenuItem_Click(object sender, EventArgs e)
    {
      GuiEnvironment.RecordUseCase("Main.File.LoadFromCloud", _sendManager);
      using (LoadFromCloud loadFromCloud = new LoadFromCloud(_connectionMaster.SendManager, false, _dockPanelMode, null))
      {
        loadFromCloud.StartPosition = FormStartPosition.CenterParent;
        loadFromCloud.ShowDialog(this);
      }
    }
    #endregion Cloud menu

    #region snap to grid
    public void SetSnapToGrid(bool enabled)
    {
      formSnapper1.Enabled = enabled;
      // The Win10 adjustments are set only when snapping is turned on; turning it off leaves the
      // last values in place.
      if (GuiEnvironment.RunningWin10 && enabled)
      {
        formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
        formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
      }
    }
    #endregion

    #region csv logger
    public void SetCSVLogger(bool enabled)
    {
      // Update any OPEN TopList and Alert windows to change their Logger Menu settings if a CSVLogger is added or removed from the environment. 
      // See ELDELIO-320579
      var open_alert_forms = Application.OpenForms.OfType<AlertForm>().Where(x => !x.IsDisposed).ToList();
      if (open_alert_forms.Count > 0)
      {
        foreach (AlertForm alert in open_alert_forms)
        {
          alert.ToggleExtensionItems(enabled);
        }
      }
      var open_topLists_forms = Application.OpenForms.OfType<TopListForm>().Where(x => !x.IsDisposed).ToList();
      if (open_topLists_forms.Count > 0)
      {
        foreach (TopListForm tl in open_topLists_forms)
        {
          tl.ToggleExtensionItems(enabled);
        }
      }
    }
    #endregion

    #region single stock window
    private void newSingleStockToolStripMenuItem_Click(object sender, EventArgs e)
    {
      CyleNia.TIProGUI.EnhancedSingleStockWindow.EnhancedSingleStockDockWindow.OpenNewSingleStockWindow(null, null, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
    }

    private void NewSingleStockWindowV2()
    {
      GuiEnvironment.RecordUseCase("Main.File.NewSingleStockV2", _sendManager);
      SingleStockWindowV2.OpenNewSingleStockWindow(null, this, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
    }
    #endregion

    #region welcome
    private void welcomeScreenToolStripMenuItem_Click(object sender, EventArgs e)
    {
      GuiEnvironment.RecordUseCase("Main.Tools.WelcomeScreen", _sendManager);
      // If the welcome screen is already open, show it
      foreach (var form in Application.OpenForms.Cast<Form>().ToList())
      {
        var wScreen = form as WelcomeScreen;
        // The match requires the default title; when config supplies a different TITLE, an open
        // screen is not found and another one is opened.
        if (wScreen != null && !wScreen.IsDisposed && wScreen.Text == "Welcome Screen")
        {
          wScreen.Visible = true; // make sure it isn't hidden
          wScreen.WindowState = FormWindowState.Normal;
          wScreen.BringToFront();
          return;
        }
      }
      // get the Welcome Screen url and size from the app config
      string itemPath = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "WELCOME_SCREEN"), "TEXT", "https://www.vendor-home.example");
      int width = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "WELCOME_SCREEN"), "WIDTH", 150);
      int height = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "WELCOME_SCREEN"), "HEIGHT", 600);

      WelcomeScreen screen = new WelcomeScreen(true, itemPath);
      screen.Text = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "WELCOME_SCREEN"), "TITLE", "Welcome Screen");
      screen.Size = new Size(width, height);
      screen.Show();
      GuiEnvironment.SetWindowOpeningPosition(screen, this);
    }
    #endregion

    #region ChannelBar
    private void channelBarToolStripMenuItem_Click(object sender, EventArgs e)
    {
      GuiEnvironment.RecordUseCase("Main.Tools.ChannelBar", _sendManager);
      // If there is a channel bar already up lets show it (if we are not in the new dock manager where it's docked). Save the user some brainpower.
      if (_dockPanelMode == false)
      {
        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
        {
          var cform = form as ChannelBarForm;
          if (cform != null && !cform.IsDisposed)
          {
            cform.Visible = true; // make sure it isn't hidden
            cform.WindowState = FormWindowState.Normal;
            cform.BringToFront();
            return;
          }
        }
      }
      string itemPath = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR"), "TEXT", "https://www.vendor-home.example");
      // append cache & username, see redirect.php
      if (itemPath.Contains("Redirect.php"))
        itemPath = itemPath + "?user_name=" + _connectionMaster.LoginManager.Username + "&cache=" + DateTime.Now.Ticks.ToString();
      int width = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR"), "WIDTH", 180);
      int height = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR"), "HEIGHT", 600);
      // On Windows 10 the configured size is enlarged by the layout fix amounts so the content
      // area keeps its intended size.
      if (GuiEnvironment.RunningWin10)
      {
        width += GuiEnvironment.WIDTH_INCREASE;
        height += GuiEnvironment.HEIGHT_INCREASE;
      }
      ChannelBarForm channelBar = new ChannelBarForm(true, itemPath);
      channelBar.Text = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR"), "TITLE", "Channel Bar");
      channelBar.Size = new Size(width, height);
      channelBar.DockPanelMode = this._dockPanelMode;
      channelBar.Docked = false;
      // Here the position is set before Show, unlike the welcome screen, which is positioned after
      // it has been shown.
      GuiEnvironment.SetWindowOpeningPosition(channelBar, this);
      channelBar.Show();
    }
    #endregion

    #region automated surfing
    /// <summary>
    /// Updates the button image depending on if IdeaSurfing is currently on
    /// </summary>
    private void UpdateSurfingStatus(bool enabled, double percentTillNextSurf)
    {
      string tooltip = IdeaSurfV2.IdeaSurfer.Instance.HintText;

      // Hint text serves as a cached state: when it matches what is already shown, the image and
      // text are left alone, which avoids redrawing on every progress tick. percentTillNextSurf is
      // not used.
      if (this.surfingMenuItem.ToolTipText == tooltip)
        return; // Image wasn't updated
      else  // Update the button
      {
        this.surfingMenuItem.Image = enabled ? Properties.Resources.pause : Properties.Resources.play;
        this.surfingMenuItem.ToolTipText = tooltip;
        surfingMenuItem.Text = "Idea Surfing";
      }
    }
    #endregion

    #region sound mute
    /// <summary>
    /// Button click to change the sound mute status
    /// </summary>
    private void muteSoundMenuItem_Click(object sender, EventArgs e)
    {
      // The global flag, the button image and the speech manager are changed together so they
      // always agree.
      if (GuiEnvironment.MuteSounds) // Sounds were muted -> unmute
      {
        GuiEnvironment.MuteSounds = false;
        muteSoundMenuItem.Image = Properties.Resources.speaker;
        _speechManager.Mute = false;
      }
      else // Sounds weren't muted -> mute
      {
        GuiEnvironment.MuteSounds = true;
        muteSoundMenuItem.Image = Properties.Resources.speaker_mute;
        _speechManager.Mute = true;
      }
    }
    #endregion

    #region localization
    /// <summary>
    /// Saves the position of the main window so that other windows can be resized and repositioned so that they are not hidden.
    /// </summary>
    private void MainForm_LocationChanged(object sender, EventArgs e)
    {
      GuiEnvironment.currentMainWindowTop = this.Top;
      GuiEnvironment.currentMainWindowLeft = this.Left;
      // Screen is recorded too, so windows opened later can be placed on the monitor that holds
      // the main window.
      GuiEnvironment.CurrentScreen = Screen.FromControl(this);
    }
    #endregion

    #region charts
    private void newChartWindowtoolStripMenuItem_Click(object sender, EventArgs e)
    {
      SetDefaultChartSettings();
      Charts.OpenNewCharts(null, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
    }

    /// <summary>
    /// Overrides the default settings from the source code with those saved in the DEFAULT_CHART.WTI file.
    /// </summary>
    private void SetDefaultChartSettings()
    {
      GuiEnvironment.CLICKED_CHARTS = true;
      // If the file doesn't exist in the app folder default to the core product default .WTI file.
      string fileName = _layoutManager.Directory + @"\DEFAULT_CHART.WTI";
      string appDefaultsPath = ProductIdentity.Current.SharedDefaultsRoot;
      string appDefaultFileName = appDefaultsPath + @"\" + _appNameInternal + @"\DEFAULT_CHART.WTI";
      XmlNode xml = null;
      // Open the default layout if it exists
      if (File.Exists(fileName))
      {
        xml = _layoutManager.GetXmlFromFile(fileName);
      }
      else if (File.Exists(appDefaultFileName))
      {
        xml = _layoutManager.GetXmlFromFile(appDefaultFileName);
      }
      // pass the defaults to the charts class
      if (xml != null)
        Charts.SetDefaultChartSettings(xml);
    }
    #endregion

    #region demo mode
    public void OnDemoModeChanged()
    {
      Charts.InDemoMode = _connectionMaster.LoginManager.IsDemo;
      //InDemoMode is used in the LimitAlertsForm for sizing
      LimitAlertsForm.inDemoMode = _connectionMaster.LoginManager.IsDemo;
    }
    #endregion

    #region os
    private void WindowsVersion()
    {
      // checking windows version to see if we need to fix the layout
      var osVersionInfo = Environment.OSVersion;
      var v = osVersionInfo.Version;
      // Major version 10 also covers Windows 11. The size adjustments are read even when the fix
      // is turned off, but RunningWin10 then stays false, so they are not used.
      if (v.Major.Equals(10))
      {
        if (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "DISABLE_WIN10_FIX"), "ENABLED", "NO") == "NO")
          GuiEnvironment.RunningWin10 = true;
        GuiEnvironment.WIDTH_INCREASE = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "WIN10_LAYOUT_FIX"), "WIDTH_INCREASE"), "VALUE", GuiEnvironment.WIDTH_INCREASE);
        GuiEnvironment.HEIGHT_INCREASE = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "WIN10_LAYOUT_FIX"), "HEIGHT_INCREASE"), "VALUE", GuiEnvironment.HEIGHT_INCREASE);
      }
    }
    #endregion

    private void LogOSInfo()
    {
      try
      {
        string osVersion = Environment.OSVersion.Version.ToString();
        string osBits = Environment.Is64BitOperatingSystem ? "1" : "0";
        string isProcessBits = Environment.Is64BitProcess ? "1" : "0";
        string description = "OSInfo|" + osVersion + "|" + osBits + "|" + isProcessBits;
        GuiEnvironment.RecordUseCase(description, _connectionMaster.SendManager);
      }
      catch { }
    }

    #region Limit Alerts
    /// <summary>
    /// Start listening for limit alerts
    /// </summary>
    private void StartListeningForLimitAlerts()
    {
      if (GuiEnvironment.LimitAlertsMessageManager == null)
      {
        GuiEnvironment.LimitAlertsMessageManager = new LimitAlertsManager(_connectionMaster);
      }
      // Removing before adding ensures the handler is attached only once, however many times
      // listening is started.
      GuiEnvironment.LimitAlertsMessageManager.MessageReceived -= new LimitAlertMessageReceivedHandler(_limitAlertsManager_MessageReceived);
      GuiEnvironment.LimitAlertsMessageManager.MessageReceived += new LimitAlertMessageReceivedHandler(_limitAlertsManager_MessageReceived);
      GuiEnvironment.LimitAlertsMessageManager.StartListening();
      // Update any OPEN LimitAlert windows
      var _alert_forms = Application.OpenForms.OfType<LimitAlertsForm>().Where(x => !x.IsDisposed).ToList();
      if (_alert_forms.Count > 0)
      {
        foreach (LimitAlertsForm form in _alert_forms)
        {
          form.AttachLimitAlertsManagerListening();
        }
      }
    }
    /// <summary>
    /// Handles incoming price alert messages. When an alert arrives, the Price Alerts window is shown or opened.
    /// </summary>
    /// <param name="type">What type of message we are receiving, e.g. "alert".</param>
    /// <param name="message">The actual message</param>
    void _limitAlertsManager_MessageReceived(string type, XmlNode message)
    {
      // Messages come in off the UI thread, so the work is marshalled onto it before any window is
      // touched.
      MiscHelper.BeginInvokeIfRequired(this, new MethodInvoker(delegate
      {
        if (type == "alert")
        {
          PriceAlertsWindowV2 openV2Window = PriceAlertsWindowV2.FindOpen();
          if (openV2Window != null)
          {
            openV2Window.ShowForAlert();
          }
          else
          {
            // Just make sure the V2 exists and is foreground.
            SupportUploadLogger.Log("Price alert: one went off with no Price Alerts window open; the Price Alerts window v2 opens for it");
            NewPriceAlertsWindowV2();
          }
        }
        // The manager handles the message after the window is shown or opened, so a newly created
        // window is there to receive it.
        GuiEnvironment.LimitAlertsMessageManager.HandleMessage(type, message);
      }));
    }

    /// <summary>
    /// Find the LimitAlertsForm window and activate or open one. An open V2 window is shown as well.
    /// </summary>
    private void FindOrStartNewLimitAlertsForm()
    {
      bool startNew = true;
      LimitAlertsForm limitAlertsForm = null;

      // Prefer an already-open V2 window.
      PriceAlertsWindowV2 openV2Window = PriceAlertsWindowV2.FindOpen();
      // An open V2 window counts as found, so no legacy form gets started just because the legacy
      // one is closed.
      if (openV2Window != null)
      {
        startNew = false;
        openV2Window.ShowForAlert();
      }

      // Check to see if the LimitAlertsForm is open, and if so activate it
      foreach (var form in Application.OpenForms.Cast<Form>().ToList())
      {
        var option = form as LimitAlertsForm;
        if (option != null && !option.IsDisposed)
        {
          startNew = false;
          limitAlertsForm = option;
          break;
        }
      }

      // If we need to, start a new LimitAlertsForm
      if (startNew)
      {
        // OpenNewLimitAlertsForm returns null when it restores from a layout file, so in that case
        // the code below doesn't run and the restored window is not brought forward here.
        limitAlertsForm = OpenNewLimitAlertsForm();
      }

      if (limitAlertsForm != null)
      {
        limitAlertsForm.WindowState = FormWindowState.Normal;
        limitAlertsForm.Visible = true; // make sure it isn't hidden
        limitAlertsForm.Show();
        limitAlertsForm.BringToFront();
      }
    }
    /// <summary>
    /// Shows the default limit alert window
    /// </summary>
    private LimitAlertsForm OpenNewLimitAlertsForm()
    {
      string fileName = _layoutManager.Directory + @"\DEFAULT_LIMITALERTS.WTI";
      string appDefaultsPath = ProductIdentity.Current.SharedDefaultsRoot;
      string appDefaultFileName = appDefaultsPath + @"\" + _appNameInternal + @"\DEFAULT_LIMITALERTS.WTI";
      XmlNode xml = null;
      if (File.Exists(fileName))
      {
        xml = _layoutManager.GetXmlFromFile(fileName);
      }
      else if (File.Exists(appDefaultFileName))
      {
        xml = _layoutManager.GetXmlFromFile(appDefaultFileName);
      }
      if (xml != null)
      {
        // This flag has to be set before Restore runs, because Restore checks it.
        GuiEnvironment.CLICKED_MAIN_FORM_MENU = true; // this keeps us from changing the taskbar icons in the LimitAlertsForm.cs Restore() method
        // Open the LimitAlerts form with the default size
        _layoutManager.Restore(xml, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200);
      }
      else
      {
        // just create a standard LimitAlertsForm if no default
        LimitAlertsForm limitAlertsForm = new LimitAlertsForm(_connectionMaster);
        GuiEnvironment.SetWindowOpeningPosition(limitAlertsForm, null);
        limitAlertsForm.Show();
        limitAlertsForm.BringToFront();
        return limitAlertsForm;
      }

      return null;
    }
    #endregion


    private void newLimitAlertsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      GuiEnvironment.RecordUseCase("Main.Tools.LimitAlerts", _sendManager);
      OpenNewLimitAlertsForm();
    }


    /// <summary>
    /// Records the MainForm whenever it appears. This is important for LoginDisplay when using a second monitor. 
    /// </summary>
    private void MainForm_VisibleChanged(object sender, EventArgs e)
    {
      if (this.Visible == true)
        GuiEnvironment.MAIN_FORM_OBJECT = this;
    }

    /// <summary>
    /// Toggle for idea surfing
    /// </summary>
    private void surfingMenuItem_Click(object sender, EventArgs e)
    {
      IdeaSurfV2.IdeaSurfer.Instance.Toggle();
    }

    /// <summary>
    /// Asks the user before sending files to support.
    /// </summary>
    private void sendFilesToSupportToolStripMenuItem_Click(object sender, EventArgs e)
    {
      DialogResult result = MessageBox.Show("Did you want to send files to Support?", "Send Files to Support", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

      if (result == DialogResult.Yes)
      {
        SendFilesToSupport();
      }
    }
  }
}
