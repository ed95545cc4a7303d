/*
 * Hosts one broker-manager widget control docked to fill a form, with a marketing panel that
 * covers it when the account is not connected or is a demo. RegisterLayout installs a restore rule
 * keyed by FORM_TYPE. That rule reads WIDGET_TYPE from the saved CONTROL node, builds and restores
 * the matching control, hands it to AddControl and then restores the window through LayoutManager.
 * SaveLayout writes the same FORM_TYPE base node, the widget type and the control's own state, so
 * the rule can read them back. The panel's layering is decided from the account status at restore
 * or construction, and again in onAccountStatusChanged. Closing clears the robot form's Holly
 * flag, runs cleanup on the hosted control and disposes it.
 */
using Informacija;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EvvoTia;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    public partial class FormWithSingleControl : Form, ISaveLayout, IFont, ICultureListener, ISnapToGrid, IAccountStatusChanged
    {
        /// <summary>
        /// SaveLayout passes this string to SaveBase and RegisterLayout registers the restore rule
        /// under it, so both must keep using the same value for saved layouts to be rebuilt as this
        /// form.
        /// </summary>
        private static readonly string FORM_TYPE = "FORM_WITH_SINGLE_CONTROL";
        /// <summary>
        /// A single cache shared by every instance; both constructors call SetIcon on it.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);
        /// <summary>
        /// Looked up with an empty name when each instance is created; the constructor and
        /// onAccountStatusChanged check status on this connection, while the restore rule checks
        /// the connection named in the saved layout.
        /// </summary>
        private readonly IConnectionMaster _connectionMaster = GuiEnvironment.FindConnectionMaster("");
        /// <summary>
        /// The link the constructors add to linkLabel; its LinkData is rebuilt on each click.
        /// </summary>
        private readonly System.Windows.Forms.LinkLabel.Link _link;

        /// <summary>
        /// Culture-specific TEXT of the MARKETING_MESSAGE config node, falling back to "***" when
        /// it is absent; it is read once per instance and shown in lblMessage unless a status
        /// message replaces it.
        /// </summary>
        private readonly string _message =XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
        /// <summary>
        /// Has to run before saved layouts are restored, or LayoutManager has no rule for FORM_TYPE
        /// entries and cannot rebuild these forms.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID) =>
            {
                // When no connection master matches the saved CONNECTION name, the rule does
                // nothing and the entry is not restored.
                IConnectionMaster cm = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")) as IConnectionMaster;
                if (cm != null)
                {
                    XmlNode control = XmlHelper.Node(description, "CONTROL");

                    // A CONTROL node without WIDGET_TYPE is treated as a Positions widget.
                    BrokerManagerWidget widgetType = XmlHelper.PropertyEnum(control, "WIDGET_TYPE", BrokerManagerWidget.Positions);

                    // Manual start position makes the form use the location that RestoreBase sets
                    // below, rather than a default placement.
                    FormWithSingleControl form = new FormWithSingleControl
                    {
                        StartPosition = FormStartPosition.Manual
                    };

                    // Each branch follows one pattern: build the widget, Restore it from the
                    // CONTROL node, enable its pinned check box or menu item, copy its Pinned
                    // value to the form, then AddControl. Pinned is copied after Restore so the
                    // form gets the saved value.
                    if (widgetType == BrokerManagerWidget.Positions)
                    {
                        PositionsGrid positionsGrid = new PositionsGrid(cm);
                        positionsGrid.Restore(control);
                        positionsGrid.UsingPinnedCheckBox = true;
                        form.Pinned = positionsGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Positions, positionsGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.Summary)
                    {
                        TradingSummary summaryGrid = new TradingSummary(cm);
                        summaryGrid.Restore(control);
                        form.Pinned = summaryGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Summary, summaryGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.Accounts)
                    {
                        AccountsGrid accountsGrid = new AccountsGrid(cm);
                        accountsGrid.Restore(control);
                        accountsGrid.UsingPinnedMenuItem = true;
                        form.Pinned = accountsGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Accounts, accountsGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.Executions)
                    {
                        ExecutionsGrid executionsGrid = new ExecutionsGrid(cm);
                        executionsGrid.Restore(control);
                        executionsGrid.UsingPinnedCheckBox = true;
                        form.Pinned = executionsGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Executions, executionsGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.Messages)
                    {
                        MessagesGrid messagesGrid = new MessagesGrid(cm);
                        messagesGrid.Restore(control);
                        messagesGrid.UsingPinnedCheckBox = true;
                        form.Pinned = messagesGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Messages, messagesGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.MoneyMachineMessages)
                    {
                        MoneyMachineMessagesGrid messagesGrid = new MoneyMachineMessagesGrid(cm);
                        messagesGrid.Restore(control);
                        messagesGrid.UsingPinnedCheckBox = true;
                        form.Pinned = messagesGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.MoneyMachineMessages, messagesGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.MoneyMachineTreemapChart)
                    {
                        // The treemap widget is the only one here built without the connection
                        // master.
                        MoneyMachineTreemapControl treemapControl = new MoneyMachineTreemapControl();
                        treemapControl.Restore(control);
                        treemapControl.UsingPinnedMenuItem = true;
                        form.Pinned = treemapControl.Pinned;
                        form.AddControl(BrokerManagerWidget.MoneyMachineTreemapChart, treemapControl);
                    }
                    else if (widgetType == BrokerManagerWidget.Orders)
                    {
                        OrdersGrid ordersGrid = new OrdersGrid(cm);
                        ordersGrid.Restore(control);
                        ordersGrid.UsingPinnedCheckBox = true;
                        form.Pinned = ordersGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Orders, ordersGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.Strategies)
                    {
                        StrategyGrid strategyGrid = new StrategyGrid(cm);
                        strategyGrid.Restore(control);
                        strategyGrid.UsingPinnedMenuItem = true;
                        form.Pinned = strategyGrid.Pinned;
                        form.AddControl(BrokerManagerWidget.Strategies, strategyGrid);
                    }
                    else if (widgetType == BrokerManagerWidget.Calendar)
                    {
                        // Setting form to null makes the check at the end skip RestoreBase, so
                        // Calendar entries are dropped from the restored layout.
                        form = null;
                    }
                    else if (widgetType == BrokerManagerWidget.Performance)//No Longer Active
                    {
                        form = null;
                    }
                    else if (widgetType == BrokerManagerWidget.Holly)
                    {
                        // Once global settings have arrived and disallow Holly, the new form is
                        // closed and the rule returns before any restore. Before settings arrive,
                        // the grid is built provisionally.
                        if (GuiEnvironment.ReceivedGlobalSettings && !GuiEnvironment.HollyAIAllowed())
                        {
                            form.Close();
                            return;
                        }
                        else if (!GuiEnvironment.ReceivedGlobalSettings || GuiEnvironment.ReceivedGlobalSettings && GuiEnvironment.HollyAIAllowed())
                        {
                            Robot roboForm = RobotUtils.FindExistingRobotForm();
                            // HollyAIInstantiated on the robot form allows one Holly grid at a
                            // time: the first restored entry sets it, and any later entry closes
                            // its own form while the flag is still set.
                            if (roboForm != null && !roboForm.HollyAIInstantiated)
                            {
                                HollyGrid hollyGrid = new HollyGrid(cm)
                                {
                                    Dock = DockStyle.Fill
                                };
                                hollyGrid.Restore(control);
                                hollyGrid.UsingPinnedMenuItem = true;
                                form.Pinned = hollyGrid.Pinned;
                                form.AddControl(BrokerManagerWidget.Holly, hollyGrid);

                                roboForm.HollyAIInstantiated = true;

                                // The provisional form is parked on the robot form as
                                // WaitingHollyWindow, with zero opacity and no taskbar entry.
                                if (!GuiEnvironment.ReceivedGlobalSettings)
                                {
                                    //Hide the form till we get the license..
                                    roboForm.WaitingHollyWindow = form;
                                    form.Opacity = 0;
                                    form.ShowInTaskbar = false;
                                }
                            }
                            else if (roboForm != null && roboForm.HollyAIInstantiated)
                            {
                                form.Close();
                                return;
                            }
                        }
                    }
                    else if (widgetType == BrokerManagerWidget.DailyProfitLossSummaryChart || widgetType == BrokerManagerWidget.DailyProfitLossDetailChart)
                    {
                        // The same widget type picks both the SUMMARY or DETAIL chart and the type
                        // passed to AddControl, so SaveLayout writes back the type that was read.
                        ChromiumProfitLossControl pandl;
                        if (widgetType == BrokerManagerWidget.DailyProfitLossSummaryChart)
                        {
                            pandl = new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.SUMMARY, true)
                            {
                                Dock = DockStyle.Fill
                            };
                        }
                        else
                        {
                            pandl = new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.DETAIL, true)
                            {
                                Dock = DockStyle.Fill
                            };
                        }
                        
                        pandl.Restore(control);
                        pandl.UsingPinnedMenuItem = true;
                        form.Pinned = pandl.Pinned;
                        if (widgetType == BrokerManagerWidget.DailyProfitLossSummaryChart)
                        {
                            form.AddControl(BrokerManagerWidget.DailyProfitLossSummaryChart, pandl);
                        }
                        else
                        {
                            form.AddControl(BrokerManagerWidget.DailyProfitLossDetailChart, pandl);
                        }
                    }
                    if(form != null)
                    {
                        // RestoreBase applies the saved window state; the status handling after it
                        // is done here because the parameterless constructor does not check the
                        // account.
                        LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);

                        // SendToBack puts the marketing panel behind the docked widget;
                        // BringToFront covers the widget. A connected demo account sees the demo
                        // notice and any other status sees "No Connection", with the link hidden
                        // in both.
                        if (cm.LoginManager.AccountStatus == AccountStatus.CONNECTED)
                        {
                            if (!cm.LoginManager.IsDemo)
                            {
                                form.pnlMarketing.SendToBack();
                            }
                            else
                            {
                                form.pnlMarketing.BringToFront();
                                form.lblMessage.Text = "This feature is not available with Demo accounts.";
                                form.linkLabel.Visible = false;
                            }
                        }
                        else
                        {
                            form.pnlMarketing.BringToFront();
                            form.lblMessage.Text = "No Connection";
                            form.linkLabel.Visible = false;
                        }
                    }
                }
            }
            );
        }

        /// <summary>
        /// Used by the restore rule: TheControl stays null so the following AddControl call can set
        /// it, and the account status is left to the caller.
        /// </summary>
        public FormWithSingleControl()
        {
            InitializeComponent();
            lblMessage.Text = _message;
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new System.Windows.Forms.LinkLabel.Link
            {
                LinkData = GuiEnvironment.BrokeragePlusMarketingLink + GuiEnvironment.UserMarketingData + "product=bp"
            };
            // LinkData joins the marketing base link, the user's marketing data and a fixed
            // product query suffix.
            linkLabel.Links.Add(_link);
            WindowIconCache.SetIcon(this, false);
            selectTheFont();
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
        }

        /// <summary>
        /// Hosts a given control at once; because TheControl is set here, any later AddControl call
        /// returns without changes.
        /// </summary>
        public FormWithSingleControl(BrokerManagerWidget widgetType, Control control)
        {
            InitializeComponent();
            lblMessage.Text = _message;
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new System.Windows.Forms.LinkLabel.Link
            {
                LinkData = GuiEnvironment.BrokeragePlusMarketingLink + GuiEnvironment.UserMarketingData + "product=bp"
            };
            linkLabel.Links.Add(_link);
            WidgetType = widgetType;
            TheControl = control;
            TheControl.Dock = DockStyle.Fill;
            Controls.Add(control);
            // The form's title is taken from the hosted control's Text.
            Text = TheControl.Text;
            WindowIconCache.SetIcon(this, false);
            selectTheFont();
            SetSnapToGrid(GuiEnvironment.SnapToGrid);

            // Same layering choice as the restore rule, plus ApplyHollyAuthorization for real
            // connected accounts.
            if(_connectionMaster.LoginManager.AccountStatus == CyleNia.TIProData.AccountStatus.CONNECTED)
            {
                if (!_connectionMaster.LoginManager.IsDemo)
                {
                    pnlMarketing.SendToBack();
                    ApplyHollyAuthorization();
                }
                else
                {
                    pnlMarketing.BringToFront();
                    lblMessage.Text = "This feature is not available with Demo accounts.";
                    linkLabel.Visible = false;
                }
            }
            else
            {
                pnlMarketing.BringToFront();
                lblMessage.Text = "No Connection";
                linkLabel.Visible = false;
            }
        }

        /// <summary>
        /// Sealing the override means assignments to Text in the constructors and AddControl cannot
        /// reach a derived override.
        /// </summary>
        public sealed override string Text
        {
            get => base.Text;
            set => base.Text = value;
        }

        public BrokerManagerWidget WidgetType { get; set; }

        public Control TheControl { get; private set; }

        /// <summary>
        /// Explicit ISaveLayout member exposing the shared static cache.
        /// </summary>
        WindowIconCache ISaveLayout.WindowIconCache => WindowIconCache;

        /// <summary>
        /// Empty, so the culture-specific marketing text read at construction does not change after
        /// a culture switch.
        /// </summary>
        public void CultureChanged()
        {
        }

        // Update the font setting
        public void selectTheFont()
        {
            // Only the first child in Controls at the time of the call gets the cascaded call;
            // when that child is not IFont, nothing cascades.
            Font = GuiEnvironment.FontSettings;
            if (Controls.Count <= 0)
                return;
            IFont iF = Controls[0] as IFont;

            //Some objects don't update directly when the font is adjusts, so let's cascade it to them if possible.
            iF?.selectTheFont();
        }

        /// <summary>
        /// The hosted control can be set only once; later calls return early and leave WidgetType
        /// and TheControl unchanged.
        /// </summary>
        public void AddControl(BrokerManagerWidget widgetType, Control control)
        {
            if (TheControl != null)
                return;
            WidgetType = widgetType;
            TheControl = control;
            TheControl.Dock = DockStyle.Fill;
            for (int i = Controls.Count - 1; i == 0; --i)
            {
                if (!(Controls[i] is CustomPanel))
                    Controls.RemoveAt(i);
            }
            // The control is added after pnlMarketing, so which of the two shows on top is decided
            // by the later SendToBack or BringToFront calls.
            Controls.Add(control);
            Text = TheControl.Text;
        }

        public bool Pinned { get; set; }

        /// <summary>
        /// WIDGET_TYPE is always written, but control state is saved only when the hosted control
        /// implements IRobotSaveable; otherwise the CONTROL node carries just the type for the
        /// restore rule.
        /// </summary>
        public void SaveLayout(XmlNode destination)
        {
            XmlNode thisLayoutNode = XmlHelper.NewNode(LayoutManager.SaveBase(destination, this, FORM_TYPE), "CONTROL");
            XmlHelper.SetProperty(thisLayoutNode, "WIDGET_TYPE", WidgetType);
            switch (TheControl)
            {
                case IRobotSaveable irs:
                    irs.Save(thisLayoutNode);
                    break;
            }
        }

        /// <summary>
        /// Any HollyGrid among the direct children clears the robot form's HollyAIInstantiated
        /// flag, so a later restore can create a Holly grid again. TheControl is disposed last.
        /// </summary>
        private void FormWithSingleControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (var thisControl in this.Controls)
            {
                if (thisControl is HollyGrid)
                {
                    Robot robot = RobotUtils.FindExistingRobotForm();
                    if (robot != null)
                    {
                        if (robot.HollyAIInstantiated)
                        {
                            robot.HollyAIInstantiated = false;
                        }
                    }
                }
                switch (TheControl)
                {
                    case ICleanup ic:
                        ic.Cleanup();
                        break;
                    default:
                        break;
                }
            }
            TheControl?.Dispose();
        }

        /// <summary>
        /// The Win10 size adjustments are set only when snapping is enabled on Windows 10;
        /// disabling snapping leaves whatever adjustments were set before.
        /// </summary>
        public void SetSnapToGrid(bool enabled)
        {
            formSnapper1.Enabled = enabled;
            if (GuiEnvironment.RunningWin10 & enabled)
            {
                formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData is rebuilt on each click so the URL uses the current marketing data. The
            // URL opened comes from the clicked link in the event args, and a null or non-string
            // LinkData becomes an empty string.
            _link.LinkData = GuiEnvironment.BrokeragePlusMarketingLink + GuiEnvironment.UserMarketingData + "product=bp";
            
            System.Diagnostics.Process.Start(e.Link.LinkData as string ?? string.Empty);
        }

        /// <summary>
        /// InvokeIfRequired runs the check on the UI thread, since status changes may be raised
        /// elsewhere. Only a CONNECTED status changes anything here: the panel is hidden for real
        /// accounts and the demo notice is shown for demo accounts.
        /// </summary>
        public void onAccountStatusChanged()
        {
            this.InvokeIfRequired(() => {
                if(_connectionMaster.LoginManager.AccountStatus == CyleNia.TIProData.AccountStatus.CONNECTED)
                {
                    if (!_connectionMaster.LoginManager.IsDemo)
                    {
                        pnlMarketing.SendToBack();
                        ApplyHollyAuthorization();
                    } 
                    else
                    {
                        pnlMarketing.BringToFront();
                        lblMessage.Text = "This feature is not available with Demo accounts.";
                        linkLabel.Visible = false;
                    }
                }
           });
        }

        /// <summary>
        /// Only direct children are checked; each HollyGrid found has its own
        /// onAccountStatusChanged called so it can reapply authorization.
        /// </summary>
        private void ApplyHollyAuthorization()
        {
            foreach (var control in Controls)
            {
                HollyGrid grid = control as HollyGrid;
                if (grid != null)
                {
                    grid.onAccountStatusChanged();
                }
            }
        }
    }
}
