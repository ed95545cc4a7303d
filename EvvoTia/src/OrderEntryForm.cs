/*
 * Hosts an order-entry panel in a window whose layout can be saved and restored, choosing once, at
 * construction, between the older OrderEntry and the newer OrderEntryControl from a global
 * setting. The account list is forwarded on the UI thread to whichever control is active, at
 * assignment and on later list changes. A marketing panel fills the same client area and is raised
 * in front of or sent behind the order entry according to connection and subscription state, both
 * in the constructor and on account status changes. A pinned flag is kept in the saved layout, and
 * a separate settings class stores per-user time-in-force choices.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    /// <summary>
    /// Custom settings class inorder to save setting to the user 
    /// config file.
    /// </summary>
    public sealed class OrderEntrySettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The key is handed to the base class so that several instances of this settings class can
        /// keep separate stored values.
        /// </summary>
        public OrderEntrySettings(string settingsKey)
            : base(settingsKey)
        {
        }

        [UserScopedSetting,
        DefaultSettingValue("Day")]
        public string TimeInForceType
        {
            get
            {
                return (string)this["TimeInForceType"];
            }
            set
            {
                this["TimeInForceType"] = value;
            }
        }

        [UserScopedSetting,
        DefaultSettingValue("15")]
        public string TimeInForceCustomTimeValue
        {
            get
            {
                return (string)this["TimeInForceCustomTimeValue"];
            }
            set
            {
                this["TimeInForceCustomTimeValue"] = value;
            }
        }

        [UserScopedSetting,
        DefaultSettingValue("Minutes")]
        public string TimeInForceCustomTimeIncrement
        {
            get
            {
                return (string)this["TimeInForceCustomTimeIncrement"];
            }
            set
            {
                this["TimeInForceCustomTimeIncrement"] = value;
            }
        }

        /// <summary>
        /// The default string is converted to the bool type of the property, so an unset value
        /// reads as false.
        /// </summary>
        [UserScopedSetting,
        DefaultSettingValue("FALSE")]
        public bool TimeInForceFillPrePostMarket
        {
            get
            {
                return (bool)this["TimeInForceFillPrePostMarket"];
            }
            set
            {
                this["TimeInForceFillPrePostMarket"] = value;
            }
        }
    }
    public partial class OrderEntryForm : Form, ISnapToGrid, ISaveLayout, IAccountStatusChanged, IFont, IConnectionClosed
    {
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache("ORDER_ENTRY_FORM");
        private static readonly String FORM_TYPE = "ORDER_ENTRY_FRM";

        /// <summary>
        /// Read once from the XML configuration when the form is created, falling back to "***";
        /// onAccountStatusChanged puts it back after the constructor has replaced it with "No
        /// Connection".
        /// </summary>
        private String _message = XmlHelper.PropertyForCulture(
            XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
        private bool _pinned = false;
        public bool ShowNewOrderEntryControl
        {
            get { return _showNewOrderEntryControl; }
        }
        /// <summary>
        /// Captured when the form is created, so a later change to the global setting does not
        /// switch the control this form uses.
        /// </summary>
        private bool _showNewOrderEntryControl = GlobalDataSettings.ShowNewOrderEntryControl;
        /// <summary>
        /// Called by SaveLayout before the base layout node exists, with this form as its argument.
        /// </summary>
        public Action<Form> PreSaveLayoutCode { get; set; }
        /// <summary>
        /// Called by SaveLayout with the newly created layout node so that another user of the
        /// window can add its own data.
        /// </summary>
        public Action<Form, XmlNode> SaveLayoutCode { get; set; }
        public XmlNode RestoredLayout { get; set; }

        private LinkLabel.Link _link = new LinkLabel.Link();
        public BindingList<Account> Accounts
        {
            get
            {
                return _accounts;
            }
            // Expects a non-null list, because the change handler is attached to the new value
            // after it is stored.
            set
            {
                if (_accounts != null)
                {
                    _accounts.ListChanged -= new System.ComponentModel.ListChangedEventHandler(_accounts_ListChanged);
                }
                _accounts = value;

                // This must now be called on the UI thread
                this.InvokeIfRequired(delegate
                {
                    if (_showNewOrderEntryControl)
                    {
                        OrderEntryControl.Accounts = _accounts;
                    }
                    else
                    {
                        OrderEntry.Accounts = _accounts;
                    }
                });

                // Removing before adding keeps a single subscription when the same list is
                // assigned more than once. A previously assigned list is unsubscribed above.
                _accounts.ListChanged -= new System.ComponentModel.ListChangedEventHandler(_accounts_ListChanged);
                _accounts.ListChanged += new System.ComponentModel.ListChangedEventHandler(_accounts_ListChanged);
            }
        }
        /// <summary>
        /// Any list change other than the filtered property, including adds, removes and resets,
        /// pushes the whole list to the active control again.
        /// </summary>
        private void _accounts_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // This way we only update account changes when the account
            // actually changes and we aren't updating every time
            // we get a message from the back end
            if(e.PropertyDescriptor != null && 
                e.PropertyDescriptor.DisplayName == "AccountValue")
            {
                return;
            }
            
            // This must now be called on the UI thread
            this.InvokeIfRequired(delegate
            {
                if (_showNewOrderEntryControl)
                {
                    OrderEntryControl.Accounts = _accounts;
                }
                else
                {
                    OrderEntry.Accounts = _accounts;
                }
                
            });
        }
        private BindingList<Account> _accounts = new BindingList<Account>();
        public OrderEntry OrderEntry = new OrderEntry();
        public OrderEntryControl OrderEntryControl = new OrderEntryControl();
        IConnectionMaster _connectionMaster;

        /// <summary>
        /// InitializeComponent must run first so that the designer controls exist before their
        /// text, links and visibility are set.
        /// </summary>
        public OrderEntryForm()
        {
            InitializeComponent();
            _connectionMaster = GuiEnvironment.FindConnectionMaster("");
            OrderEntry.Dock = DockStyle.Fill;
            OrderEntry.EnableExpandButton = true;
            lblMessage.Text = _message;
            linkLabel.Text = XmlHelper.PropertyForCulture(
                XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new LinkLabel.Link();
            _link.LinkData = GuiEnvironment.BrokeragePlusMarketingLink + GuiEnvironment.UserMarketingData + "product=bp";
            linkLabel.Links.Add(_link);

            if (_showNewOrderEntryControl)
            {
                // Measured in screen coordinates so that the gap between the form's top edge and
                // its client area (the title bar) can be added.
                Rectangle frmClientSize = RectangleToScreen(ClientRectangle);
                // Sizes the form to fit the control plus borders; for example a 400x300 control
                // with a client area starting 30 pixels below the form's top gives 415 by 338.
                Size = new Size(OrderEntryControl.Width + 15, OrderEntryControl.Height + (frmClientSize.Top - Top) + 8);
                OrderEntryControl.Dock = DockStyle.Fill;
                Controls.Add(OrderEntryControl);
            }
            else
            {
                Controls.Add(OrderEntry);
            }

            selectTheFont();

            WindowIconCache.SetIcon(this, false);

            SetSnapToGrid(GuiEnvironment.SnapToGrid);

            // With a good account status the panel goes behind the docked order entry only when
            // OddsMaker is available and the trial count equals the subscribed value; in every
            // other case it stays in front and covers the order entry.
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.OK)
            {
                if (LayoutManager.OddsMakerAvailable &&
                    LayoutManager.OddsMakerTrials == GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS)
                {
                    pnlMarketing.SendToBack();
                    pinnedToolStripMenuItem.Visible = true;
                    linkLabel.Visible = true;
                }
                else
                {
                    pnlMarketing.BringToFront();
                    pinnedToolStripMenuItem.Visible = false;
                }
            }
            else
            {
                pnlMarketing.BringToFront();
                lblMessage.Text = "No Connection";
                linkLabel.Visible = false;
            }


            // Removing before adding keeps a single subscription; the handler is attached to
            // OrderEntry even when the new control is the one shown.
            OrderEntry.ShowStatusChanged -= orderEntry_ShowStatusChanged;
            OrderEntry.ShowStatusChanged += orderEntry_ShowStatusChanged;
        }

        /// <summary>
        /// Events from any other OrderEntry instance are ignored, and the form grows or shrinks by
        /// the status label's height; with a 20 pixel label a 200 pixel form becomes 220 and
        /// returns to 200.
        /// </summary>
        private void orderEntry_ShowStatusChanged(OrderEntry orderEntry, bool showStatus)
        {
            if (orderEntry != OrderEntry)
            {
                return;
            }

            orderEntry.SuspendLayout();
            if (showStatus)
            {
                Height += orderEntry.LabelShowStatusHeight;
            }
            else
            {
                Height -= orderEntry.LabelShowStatusHeight;
            }
            orderEntry.ResumeLayout();

        }

        /// <summary>
        /// Registers how a saved window of this type is rebuilt; when no connection master matches
        /// the saved CONNECTION name (default empty), no form is created.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID) =>
                {
                    IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", ""));
                    if (connectionMaster != null)
                    {
                        OrderEntryForm newForm = new OrderEntryForm();
                        newForm.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                        newForm.RestoredLayout = description;
                    }
                });
        }
        /// <summary>
        /// Order matters: the pre-save hook runs, the base node is written, the other manager adds
        /// its data to that node, and the pinned flag is written last.
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            if (PreSaveLayoutCode != null)
            {
                PreSaveLayoutCode(this);
            }
            XmlNode me = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            if (SaveLayoutCode != null)
            {
                // Another manager is using this window, so allow them to save what they are doing
                SaveLayoutCode(this, me);
            }
            me.SetProperty("PINNED", _pinned);
        }

        /// <summary>
        /// Reads PINNED with false as default and sets the menu's check mark to match, so the menu
        /// shows the restored state.
        /// </summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, dockPanelMode: dockPanelMode, mainDockPanelName: mainDockPanelName, mainDockPanelTitle: mainDockPanelTitle, dockPanelID: dockPanelID);
            _pinned = description.Property("PINNED", false);
            pinnedToolStripMenuItem.Checked = _pinned;
        }

        WindowIconCache ISaveLayout.WindowIconCache { get { return WindowIconCache; } }

        public bool Pinned
        {
            get { return _pinned; }
            // Sets only the field; the menu's check mark is updated in Restore, not here.
            set { _pinned = value; }
        }

        /// <summary>
        /// The Windows 10 size adjustments are applied only when enabling on Windows 10; disabling
        /// leaves the previous adjustment values in place.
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
        /// With CheckOnClick the menu item toggles its check mark before raising Click, so the
        /// value read here is the new state.
        /// </summary>
        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _pinned = pinnedToolStripMenuItem.Checked;
        }

        /// <summary>
        /// The link data is rebuilt from the current marketing values before launching, and the
        /// data of the clicked link is opened through the shell.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _link.LinkData = GuiEnvironment.BrokeragePlusMarketingLink + GuiEnvironment.UserMarketingData + "product=bp";
            Process.Start(e.Link.LinkData as string);
        }

        /// <summary>
        /// Unlike the constructor, nothing changes when the status is not OK; the else branch also
        /// restores the marketing message and shows the link again after a "No Connection" state.
        /// </summary>
        public void onAccountStatusChanged()
        {
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.OK)
            {
                if (LayoutManager.OddsMakerAvailable &&
                    LayoutManager.OddsMakerTrials == GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS)
                {
                    pnlMarketing.SendToBack();
                    pinnedToolStripMenuItem.Visible = true;
                }
                else
                {
                    pnlMarketing.BringToFront();
                    pinnedToolStripMenuItem.Visible = false;
                    lblMessage.Text = _message;
                    linkLabel.Visible = true;
                }
            }
            return;
        }

        /// <summary>
        /// Applies the global font to the form and then copies it to OrderEntry.
        /// </summary>
        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            OrderEntry.Font = Font;
        }
        #region IConnectionClosed

        /// <summary>
        /// Queued to the UI thread without waiting, so the reset may happen after this method
        /// returns; only OrderEntry is reset.
        /// </summary>
        public void ConnectionClosed()
        {
            this.BeginInvokeIfRequired(delegate
            {
              OrderEntry.ResetControls();
            });                     
        }

        #endregion

        /// <summary>
        /// Detaches the handlers attached in the constructor and in the Accounts setter, and lets
        /// OrderEntry release its own resources.
        /// </summary>
        private void OrderEntryForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (OrderEntry != null)
            {
                OrderEntry.ShowStatusChanged -= orderEntry_ShowStatusChanged;
                OrderEntry.Cleanup();
            }
            if (_accounts != null)
            {
                _accounts.ListChanged -= new System.ComponentModel.ListChangedEventHandler(_accounts_ListChanged);
            }
        }
    }
}
