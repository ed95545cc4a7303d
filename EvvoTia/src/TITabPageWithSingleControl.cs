using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace EvvoTia
{
    /// <summary>
    /// One widget (grid, calendar or chart) as a document of the Robot's dock panel. It saves the
    /// widget's type and settings under WIDGET_TABS and builds the widget again from them.
    /// </summary>
    public class TITabPageWithSingleControl : Panel
    {
        private readonly IConnectionMaster _connectionMaster;

        /// <summary>
        /// A page whose widget comes from a saved layout: Restore builds it.
        /// </summary>
        public TITabPageWithSingleControl(BrokerManagerWidget widgetType, IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            WidgetType = widgetType;
        }

        public TITabPageWithSingleControl(BrokerManagerWidget widgetType, Control control, IConnectionMaster connectionMaster)
            : this(widgetType, connectionMaster)
        {
            SetControl(control);
        }

        public BrokerManagerWidget WidgetType { get; private set; }

        public Control TheControl { get; private set; }

        private void SetControl(Control control)
        {
            TheControl = control;
            if (control == null)
            {
                return;
            }
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            Text = control.Text;
        }

        /// <summary>
        /// Builds the widget named by WIDGET_TYPE (the type given to the constructor when the node
        /// has none) and gives it the saved settings.
        /// </summary>
        public void Restore(XmlNode description)
        {
            WidgetType = XmlHelper.PropertyEnum(description, "WIDGET_TYPE", WidgetType);
            Control control = CreateWidget(WidgetType, _connectionMaster);
            if (control is IRobotSaveable saveable)
            {
                saveable.Restore(description);
            }
            SetControl(control);
        }

        /// <summary>
        /// Writes one TAB node with the widget type and the widget's own settings.
        /// </summary>
        public void Save(XmlNode parent)
        {
            XmlNode node = XmlHelper.NewNode(parent, "TAB");
            XmlHelper.SetProperty(node, "WIDGET_TYPE", WidgetType);
            if (TheControl is IRobotSaveable saveable)
            {
                saveable.Save(node);
            }
        }

        /// <summary>
        /// A new, empty widget of the given type; the Robot attaches its lists afterwards.
        /// </summary>
        public static Control CreateWidget(BrokerManagerWidget widgetType, IConnectionMaster connectionMaster)
        {
            switch (widgetType)
            {
                case BrokerManagerWidget.Strategies:
                    return new StrategyGrid(connectionMaster);
                case BrokerManagerWidget.Positions:
                    return new PositionsGrid(connectionMaster);
                case BrokerManagerWidget.Orders:
                    return new OrdersGrid(connectionMaster);
                case BrokerManagerWidget.Executions:
                    return new ExecutionsGrid(connectionMaster);
                case BrokerManagerWidget.Messages:
                    return new MessagesGrid(connectionMaster);
                case BrokerManagerWidget.Accounts:
                    return new AccountsGrid(connectionMaster);
                case BrokerManagerWidget.Summary:
                    return new TradingSummary(connectionMaster);
                case BrokerManagerWidget.Holly:
                    return new HollyGrid(connectionMaster);
                case BrokerManagerWidget.Calendar:
                    return new Calendar();
                case BrokerManagerWidget.Performance:
                    return new PerformanceForm();
                case BrokerManagerWidget.DailyProfitLossSummaryChart:
                    return new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.SUMMARY, true);
                case BrokerManagerWidget.DailyProfitLossDetailChart:
                    return new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.DETAIL, true);
                case BrokerManagerWidget.MoneyMachineMessages:
                    return new MoneyMachineMessagesGrid(connectionMaster);
                case BrokerManagerWidget.MoneyMachineTreemapChart:
                    return new MoneyMachineTreemapControl();
                default:
                    return null;
            }
        }
    }
}
