using System.Windows.Forms;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia
{
    /// <summary>
    /// A tab page of the classic tab control that holds one widget (grid or chart) filling the
    /// page.
    /// </summary>
    public class TabPageWithSingleControl : TabPage
    {
        private readonly IConnectionMaster _connectionMaster;

        public TabPageWithSingleControl(BrokerManagerWidget widgetType, Control control, IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            WidgetType = widgetType;
            TheControl = control;
            if (control != null)
            {
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
                Text = control.Text;
            }
        }

        public BrokerManagerWidget WidgetType { get; }

        public Control TheControl { get; }

        /// <summary>
        /// The "Close Tab" menu of a widget: closes the tab (or dock document) that holds the
        /// widget. Any other parent, such as a window of its own, is left alone.
        /// </summary>
        public static void RemoveTabFromParent(Control parent)
        {
            if (parent is TabPageWithSingleControl tabPage)
            {
                tabPage.Parent?.Controls.Remove(tabPage);
                if (tabPage.TheControl is CyleNia.TIProGUI.ICleanup cleanup)
                {
                    cleanup.Cleanup();
                }
                tabPage.Dispose();
            }
            else if (parent is TITabPageWithSingleControl tiTabPage && tiTabPage.Parent is WindowDocumentDock document)
            {
                // The document's closing handler cleans up and disposes the widget.
                document.Close();
            }
        }
    }
}
