/*
 * Window that shows long-term AI strategy trades by hosting a LongTermStrategyTradesControl in
 * pnlMain, which sits inside a marketing panel. The constructor builds the designer controls, sets
 * up the marketing link, decides from the account status and the "ai" authorization whether
 * pnlMain or the message shows, then adds the trades control, applies the font and subscribes to
 * updates. Layout save and restore keep the pinned flag and the grid panel's collapsed state and
 * splitter distance. The extra context menu items are added from Restore. Closing the form
 * unsubscribes from updates and cleans up the control.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace AIStrategyWindow
{
    /// <summary>
    /// Represents the UI for Long Term Strategy Trades Form.
    /// </summary>
    public class LongTermStrategyTradesForm : Form, ISaveLayout, ISymbolLinkingChannel, IContextMenuStrip, ISnapToGrid, IFont, IAccountStatusChanged
    {
        #region Class Properties
        /// <summary>
        /// This can use FORM_TYPE even though it is declared below, because a const is fixed at
        /// compile time and does not depend on the order in which static fields are initialized.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);
        private LongTermStrategyTradesControl _longTermStrategyTradesControl;
        /// <summary>
        /// Shared key that links SaveBase output to the restore rule registered in RegisterLayout.
        /// </summary>
        private const string FORM_TYPE = "LONG_TERM_STRATEGY_TRADES_FORM";
        public bool Pinned
        {
            get { return _pinned; }
            set { _pinned = value; }
        }
        public XmlNode RestoredLayout { get; set; }
        /// <summary>
        /// Joined to the layout manager's directory by the "Save as Default" menu item.
        /// </summary>
        private const string _defaultFileName = "DEFAULT_LONG_TERM_STRATEGY_TRADES.WTI";
        private bool _pinned;
        private LayoutManager _layoutManager = LayoutManager.Instance();
        /// <summary>
        /// Field initializers run before the constructor body, so this is already set when the
        /// constructor calls SetAuthorizedStatus.
        /// </summary>
        private IConnectionMaster _connectionMaster = GuiEnvironment.FindConnectionMaster("");
        /// <summary>
        /// Read once when the form is built, with "***" as the fallback when the config has no
        /// text.
        /// </summary>
        private string _message = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
        /// <summary>
        /// The constructor assigns a new Link, so this instance is replaced before it is ever used.
        /// </summary>
        private LinkLabel.Link _link = new LinkLabel.Link();

        WindowIconCache ISaveLayout.WindowIconCache => WindowIconCache;
        #endregion

        private System.ComponentModel.IContainer components;
        private Informacija.FormSnapper formSnapper1;
        private CustomPanel pnlMarketing;
        private LinkLabel linkLabel;
        private Label lblMessage;
        private Panel pnlMain;

        public LongTermStrategyTradesForm()
        {
            // Must run first, because the following lines use formSnapper1, linkLabel and pnlMain.
            InitializeComponent();
            WindowIconCache.SetIcon(this);
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new LinkLabel.Link();
            // Built by plain string concatenation with no separator added. The click handler
            // rebuilds the same value.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=ai";
            // SetAuthorizedStatus may change this visibility again right afterwards.
            if (string.IsNullOrEmpty(GuiEnvironment.MarketingLink))
                linkLabel.Visible = false;
            linkLabel.Links.Add(_link);

            //set marketing message for non authorized users
            SetAuthorizedStatus();

            // Created after SetAuthorizedStatus. That is fine because that method only toggles
            // pnlMain and the message controls.
            _longTermStrategyTradesControl = new LongTermStrategyTradesControl();
            _longTermStrategyTradesControl.Dock = DockStyle.Fill;

            // Starting value. Restore replaces it when a saved layout has the key.
            _longTermStrategyTradesControl.GridPanelCollapsed = false;

            pnlMain.Controls.Add(_longTermStrategyTradesControl);

            // Must come after the control is created, since MyContextMenuStrip reads it and would
            // throw while it is null.
            selectTheFont();

            //subscribe for AI long term updates
            _longTermStrategyTradesControl.SubscribeAiLtUpdates();
        }

        /// <summary>
        /// Register this Window for Layout Management support.
        /// The LayoutManager saves all currently visible forms of FORM_TYPE.
        /// When the LayoutManager restores a FORM_TYPE layout file it will
        /// open a NEW WINDOW of this type.
        /// </summary>
        public static void RegisterLayout()
        {
            // The rule creates a new form, applies the saved description, and only then records
            // that description in RestoredLayout.
            LayoutManager.Instance().AddRestoreRule(
                  FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID) =>
                  {
                      LongTermStrategyTradesForm scanner = new LongTermStrategyTradesForm();
                      scanner.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                      scanner.RestoredLayout = description;
                  });
        }

        /// <summary>
        /// This method copies all information that must be saved to the given xml node.
        /// </summary>
        /// <param name="parent">The parent of our xml node.</param>
        public void SaveLayout(XmlNode parent)
        {
            // SaveBase creates and returns this form's node, and the pinned flag and grid panel
            // state are written under it. Restore reads the same keys back.
            XmlNode node = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(node, "PINNED", _pinned);

            XmlHelper.SetProperty(node, "LTS_GRID_PANEL_COLLAPSED", _longTermStrategyTradesControl.GridPanelCollapsed);
            XmlHelper.SetProperty(node, "LTS_GRID_PANEL_SPLITTERDISTANCE", _longTermStrategyTradesControl.GridPanelSplitterDistance);
        }

        /// <summary>
        /// Reinitialize this object based upon a value previously returned from SaveLayout.
        /// </summary>
        /// <param name="description">The value that we previously returned from SaveLayout.</param>
        /// <param name="ignorePosition">Do we want the default position, or the position save in description?</param>
        /// <param name="cascadePosition">Applicable only if we pick the default position.  This controls the exact default position.</param>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, restoreOwner: false, dockPanelMode: dockPanelMode, mainDockPanelName: mainDockPanelName, mainDockPanelTitle: mainDockPanelTitle, dockPanelID: dockPanelID);
            // A layout saved without PINNED restores as unpinned.
            _pinned = XmlHelper.Property(description, "PINNED", false);
            
            // The control's current values are the defaults, so a missing key leaves that setting
            // unchanged.
            _longTermStrategyTradesControl.GridPanelCollapsed = XmlHelper.Property(description, "LTS_GRID_PANEL_COLLAPSED", _longTermStrategyTradesControl.GridPanelCollapsed);
            _longTermStrategyTradesControl.GridPanelSplitterDistance = XmlHelper.Property(description, "LTS_GRID_PANEL_SPLITTERDISTANCE", _longTermStrategyTradesControl.GridPanelSplitterDistance);
            // Runs after the collapse state and splitter distance are applied, so the control is
            // repositioned against the restored layout.
            _longTermStrategyTradesControl.FixScrollRightControlsPosition();
            // Each call appends a full set of items, so calling Restore twice on one form adds
            // them twice.
            AddContextMenuItems();
        }
        void ISymbolLinkingChannel.SetLinkChannel(string linkChannel) => SetLinkChannel(linkChannel);

        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;
        /// <summary>
        /// Stores the channel, passes it to the trades control if the control exists, and updates
        /// the window icon to match the channel.
        /// </summary>
        private void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;
            if (_longTermStrategyTradesControl != null)
                _longTermStrategyTradesControl.SetLinkChannel(linkChannel);
            SymbolLinkingChannelsHelper.SetFormIcon(this, "AI", linkChannel);
        }
        string ISymbolLinkingChannel.GetLinkChannel() => _linkChannel;
        /// <summary>
        /// Delegates to the hosted control, so it throws if read before the control is created.
        /// </summary>
        public ContextMenuStrip MyContextMenuStrip
        {
            get
            {
                return _longTermStrategyTradesControl.MyContextMenuStrip;
            }
        }

        /// <summary>
        /// The Win10 adjustments are set only when snapping is enabled. Disabling leaves the
        /// earlier adjustment values in place.
        /// </summary>
        public void SetSnapToGrid(bool enabled)
        {
            formSnapper1.Enabled = enabled;
            if (GuiEnvironment.RunningWin10 && enabled)
            {
                formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }

        /// <summary>
        /// Applies the global font to the form and its menu, then has the control reposition its
        /// scroll-right controls.
        /// </summary>
        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            MyContextMenuStrip.Font = GuiEnvironment.FontSettings;
            _longTermStrategyTradesControl.FixScrollRightControlsPosition();
        }

        /// <summary>
        /// Adds extra actions to the context menu.
        /// </summary>
        private void AddContextMenuItems()
        {
            if (_longTermStrategyTradesControl != null && _longTermStrategyTradesControl.MyContextMenuStrip != null)
            {
                // Gives room for the check marks used by "Pinned" and the channel items.
                _longTermStrategyTradesControl.MyContextMenuStrip.ShowCheckMargin = true;

                ToolStripMenuItem symbolLinkingMenu = new ToolStripMenuItem("Symbol Linking");
                // The channel list is built each time the submenu opens, so its check marks follow
                // the current _linkChannel.
                symbolLinkingMenu.DropDownOpening += SymbolLinkingToolStripMenuItem_DropDownOpening;
                _longTermStrategyTradesControl.MyContextMenuStrip.Items.Add(symbolLinkingMenu);

                ToolStripMenuItem duplicateMenuItem = new ToolStripMenuItem("Duplicate", null, (o, ev) => { _layoutManager.Duplicate(this); });
                _longTermStrategyTradesControl.MyContextMenuStrip.Items.Add(duplicateMenuItem);

                // CheckOnClick flips the check mark while the handler flips _pinned. Both start
                // from _pinned when the item is created, so they toggle together.
                ToolStripMenuItem pinWindowMenuItem = new ToolStripMenuItem("Pinned", null, (o, ev) => { _pinned = !_pinned; }) { CheckOnClick = true, Checked = _pinned };
                _longTermStrategyTradesControl.MyContextMenuStrip.Items.Add(pinWindowMenuItem);

                _longTermStrategyTradesControl.MyContextMenuStrip.Items.Add(new ToolStripSeparator());

                // Saves only this window to the fixed default file in the layout directory.
                ToolStripMenuItem saveAsDefaultMenuItem = new ToolStripMenuItem("Save as Default", null, (o, ev) => { string fullPath = _layoutManager.Directory + "\\" + _defaultFileName; _layoutManager.SaveOne(this, fullPath); });
                _longTermStrategyTradesControl.MyContextMenuStrip.Items.Add(saveAsDefaultMenuItem);
            }
        }

        private void SymbolLinkingToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem symbolLinkingMenu = sender as ToolStripMenuItem;

            if (symbolLinkingMenu != null)
            {
                // Clears and rebuilds the submenu on every opening so that no items pile up.
                symbolLinkingMenu.DropDown.Items.Clear();
                // A non-empty dock window ID means the form is docked.
                bool dockWindow = !string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(this));
                foreach (KeyValuePair<string, Color> channel in SymbolLinkChannels.Channels)
                {
                    // The dock-window channel is offered only to docked forms; every other channel
                    // is always listed.
                    if (channel.Key != SymbolLinkChannels.DockWindowChannel || dockWindow)
                    {
                        // Since C# 5, each foreach pass has its own channel variable, so each
                        // item's lambda sets its own key.
                        ToolStripMenuItem linkChannelsMenuItem = new ToolStripMenuItem(channel.Key, null, (o, ev) => { SetLinkChannel(channel.Key); });
                        linkChannelsMenuItem.BackColor = channel.Value; // background color of context menu item
                        // The text color is derived from the item's background color by
                        // GradientInfo.AltColor.
                        Color foreColor = GradientInfo.AltColor(channel.Value);
                        linkChannelsMenuItem.ForeColor = foreColor; // text color of context menu item
                        linkChannelsMenuItem.Checked = _linkChannel == channel.Key;
                        symbolLinkingMenu.DropDown.Items.Add(linkChannelsMenuItem);
                    }
                }
            }
        }

        private void LongTermStrategyTradesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribes from AI updates before the control's cleanup runs.
            _longTermStrategyTradesControl.UnsubscribeAiLtUpdates();
            _longTermStrategyTradesControl.Cleanup();
        }

        private void LongTermStrategyTradesForm_Activated(object sender, EventArgs e)
        {
            // Runs every time the window is activated, not only the first time.
            _longTermStrategyTradesControl.AddUpdateStrategyTradeTiles();
        }

        /// <summary>
        /// Sets the authorized status of the form
        /// </summary>
        private void SetAuthorizedStatus()
        {
            // Only the online state checks authorizations. Any other status shows "No Connection".
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.Online)
            {
                // The form is authorized only when the "ai" key exists and is true. For example, a
                // map containing "ai" set to false hides pnlMain and shows the marketing message.
                if (GuiEnvironment.Authorizations.Count > 0 && GuiEnvironment.Authorizations.ContainsKey("ai") && GuiEnvironment.Authorizations["ai"])
                {
                    pnlMain.Visible = true;
                }
                else
                {
                    // Hiding pnlMain uncovers the message label and link that lie beneath it in
                    // pnlMarketing.
                    pnlMain.Visible = false;
                    lblMessage.Text = _message;

                    // no marketing link say so.
                    if (string.IsNullOrEmpty(GuiEnvironment.MarketingLink))
                        linkLabel.Visible = false;
                    else
                        linkLabel.Visible = true;
                }
            }
            else
            {
                // When offline the message panel is brought to the front and pnlMain is hidden so
                // the message shows.
                pnlMarketing.BringToFront();
                // Hiding pnlMain here lets the "No Connection" text show, and the link is hidden
                // whether or not a marketing link exists.
                pnlMain.Visible = false;
                lblMessage.Text = "No Connection";
                linkLabel.Visible = false;
            }
        }

        /// <summary>
        /// called when the account status is changed
        /// </summary>
        public void onAccountStatusChanged()
        {
            // Re-runs the same check as the constructor, so the panels switch as the connection or
            // the authorizations change.
            SetAuthorizedStatus();
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Refreshes the link data at click time so that current user marketing data is used.
            // The clicked link's data is opened only if it is a string.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=ai";
            if (e.Link.LinkData is string target)
                Process.Start(target);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns formSnapper1, so disposing it also releases the snapper.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pnlMain is added to pnlMarketing before the labels, which puts it on top of them in
        /// z-order. Both panels fill the form, so a visible pnlMain covers the message and link.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LongTermStrategyTradesForm));
            formSnapper1 = new Informacija.FormSnapper(components);
            pnlMarketing = new CustomPanel();
            linkLabel = new LinkLabel();
            lblMessage = new Label();
            pnlMain = new Panel();
            pnlMarketing.SuspendLayout();
            SuspendLayout();
            // 
            // formSnapper1
            // 
            formSnapper1.ContainerControl = this;
            formSnapper1.Enabled = false;
            formSnapper1.FamilyName = "";
            formSnapper1.SnapDistance = 20;
            formSnapper1.Win10HeightAdjustment = 0;
            formSnapper1.Win10WidthAdjustment = 0;
            // 
            // pnlMarketing
            // 
            pnlMarketing.BackgroundImage = (Image)resources.GetObject("pnlMarketing.BackgroundImage");
            pnlMarketing.BackgroundImageLayout = ImageLayout.Stretch;
            pnlMarketing.Controls.Add(pnlMain);
            pnlMarketing.Controls.Add(linkLabel);
            pnlMarketing.Controls.Add(lblMessage);
            pnlMarketing.Dock = DockStyle.Fill;
            pnlMarketing.Location = new Point(0, 0);
            pnlMarketing.Name = "pnlMarketing";
            pnlMarketing.Size = new Size(800, 450);
            pnlMarketing.TabIndex = 2;
            // 
            // linkLabel
            // 
            linkLabel.Anchor = AnchorStyles.None;
            linkLabel.AutoSize = true;
            linkLabel.BackColor = Color.Transparent;
            linkLabel.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            linkLabel.Location = new Point(383, 229);
            linkLabel.Name = "linkLabel";
            linkLabel.Size = new Size(110, 25);
            linkLabel.TabIndex = 1;
            linkLabel.TabStop = true;
            linkLabel.Text = "linkLabel1";
            linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel_LinkClicked);
            // 
            // lblMessage
            // 
            lblMessage.Anchor = AnchorStyles.None;
            lblMessage.AutoSize = true;
            lblMessage.BackColor = Color.Transparent;
            lblMessage.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblMessage.ForeColor = Color.White;
            lblMessage.Location = new Point(253, 164);
            lblMessage.MaximumSize = new Size(350, 0);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(70, 25);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "label1";
            // 
            // pnlMain
            // 
            pnlMain.Dock = DockStyle.Fill;
            pnlMain.Location = new Point(0, 0);
            pnlMain.Name = "pnlMain";
            pnlMain.Size = new Size(800, 450);
            pnlMain.TabIndex = 2;
            // 
            // LongTermStrategyTradesForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Controls.Add(pnlMarketing);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "LongTermStrategyTradesForm";
            Text = "Long Term Strategy Trades";
            Activated += new EventHandler(LongTermStrategyTradesForm_Activated);
            FormClosing += new FormClosingEventHandler(LongTermStrategyTradesForm_FormClosing);
            pnlMarketing.ResumeLayout(false);
            pnlMarketing.PerformLayout();
            ResumeLayout(false);
        }
    }
}
