using System.Linq;
using System.Windows;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The view following its own size (BPlusLayoutRules): the layout (Compact, Medium or Wide,
    /// or picked by width when the setting is Auto), the docked ticket's width, and the tight
    /// momentum card on a compact or short view. Also closing a pane and a chart pane's title.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private BPlusLayout? _layout;

        private void InitializeLayoutMode()
        {
            SizeChanged += (s, e) => ApplyLayoutMode();
            ApplyLayoutMode();
        }

        private void ApplyLayoutMode()
        {
            double width = ActualWidth, height = ActualHeight;
            if (width <= 0)
                return;
            _layout = BPlusLayoutRules.Resolve(BrokeragePlusV2Settings.Instance.LayoutMode, width, _layout);
            ticketDockSlot.Width = BPlusLayoutRules.TicketDockWidth(width);
            bool tight = _layout == BPlusLayout.Compact || BPlusLayoutRules.IsShort(height);
            if (tight != TightTitle)
            {
                TightTitle = tight;
                BuildMomentum();
            }
        }

        /// <summary>Closes a pane's tab; the last pane left in the view stays.</summary>
        private void ClosePanel(PaneInstance instance, PaneGroup group)
        {
            if (instance == null || group == null || !group.Tabs.Contains(instance))
                return;
            if (AllGroups().Sum(g => g.Tabs.Count) <= 1)
                return;
            int index = group.Tabs.IndexOf(instance);
            group.Tabs.Remove(instance);
            if (group.Active == instance)
                group.Active = group.Tabs.ElementAtOrDefault(System.Math.Min(index, group.Tabs.Count - 1));
            NormalizeGroups();
            RebuildDockLayout();
        }

        /// <summary>A chart pane's title names the symbol it shows.</summary>
        private string FocusChartTitleSuffix(PaneInstance instance)
        {
            FocusChartPane pane;
            return _focusCharts.TryGetValue(instance.InstanceId, out pane) && !string.IsNullOrEmpty(pane.Symbol)
                ? " · " + pane.Symbol : "";
        }
    }
}
