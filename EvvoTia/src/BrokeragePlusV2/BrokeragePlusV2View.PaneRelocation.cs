using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// "Move Panel" from a pane's menu: the drop of a tab drag, done by pointing instead. While
    /// it is on, the pane group under the pointer lights the zone it would take (a side splits,
    /// the middle joins the stack); a click drops the pane there, Escape or a right click gives
    /// up.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        private PaneDragPayload _relocating;
        private GroupDragState _relocatingOver;

        private void BeginPaneRelocation(PaneInstance instance, PaneGroup group)
        {
            if (instance == null || group == null) return;
            EndPaneRelocation();
            _relocating = new PaneDragPayload { Instance = instance, Source = group };
            Cursor = Cursors.SizeAll;
            PreviewMouseMove += Relocation_MouseMove;
            PreviewMouseLeftButtonDown += Relocation_MouseDown;
            PreviewMouseRightButtonDown += Relocation_Cancel;
            PreviewKeyDown += Relocation_KeyDown;
            Focus();
        }

        private void EndPaneRelocation()
        {
            if (_relocating == null) return;
            _relocating = null;
            HideRelocationOverlay();
            ClearValue(CursorProperty);
            PreviewMouseMove -= Relocation_MouseMove;
            PreviewMouseLeftButtonDown -= Relocation_MouseDown;
            PreviewMouseRightButtonDown -= Relocation_Cancel;
            PreviewKeyDown -= Relocation_KeyDown;
        }

        private void HideRelocationOverlay()
        {
            if (_relocatingOver != null) _relocatingOver.Overlay.Visibility = Visibility.Collapsed;
            _relocatingOver = null;
        }

        /// <summary>The group whose root holds the element under the pointer, or null.</summary>
        private static GroupDragState GroupUnder(object source)
        {
            var element = source as DependencyObject;
            while (element != null)
            {
                var state = (element as FrameworkElement)?.Tag as GroupDragState;
                if (state != null) return state;
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>The zone of the content host the point is in: the outer quarters split to a
        /// side (left and right first), the rest joins the stack.</summary>
        private static DockZone RelocationZone(FrameworkElement host, Point pos)
        {
            double w = host.ActualWidth, h = host.ActualHeight;
            if (pos.Y < 0 || w <= 0 || h <= 0) return DockZone.Center;
            if (pos.X < w * 0.25) return DockZone.Left;
            if (pos.X > w * 0.75) return DockZone.Right;
            if (pos.Y < h * 0.25) return DockZone.Top;
            if (pos.Y > h * 0.75) return DockZone.Bottom;
            return DockZone.Center;
        }

        private void Relocation_MouseMove(object sender, MouseEventArgs e)
        {
            GroupDragState over = GroupUnder(e.OriginalSource);
            if (over != _relocatingOver) HideRelocationOverlay();
            _relocatingOver = over;
            if (over == null) return;
            UpdateOverlay(over.Overlay, over.ContentHost, RelocationZone(over.ContentHost, e.GetPosition(over.ContentHost)));
        }

        private void Relocation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PaneDragPayload payload = _relocating;
            GroupDragState over = GroupUnder(e.OriginalSource);
            e.Handled = true;
            EndPaneRelocation();
            if (payload == null || over == null) return;
            HandleDrop(payload, over.Group, RelocationZone(over.ContentHost, e.GetPosition(over.ContentHost)), false, 0);
        }

        private void Relocation_Cancel(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            EndPaneRelocation();
        }

        private void Relocation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            e.Handled = true;
            EndPaneRelocation();
        }
    }
}
