/*
 * Shows Child in a transparent, full-size layer added to the outermost Grid above the anchor, and
 * positions it just below the anchor or above it when there is no room. Open builds the layer and
 * places the child once layout has run, then raises Opened. Clicks outside the child or Escape
 * call Close, which detaches the child and removes the layer. When there is no Grid, a
 * self-closing Popup is used instead, and _open and the Closed event then follow the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using WpfControl = System.Windows.Controls.Control;
using WpfCanvas = System.Windows.Controls.Canvas;
using WpfGrid = System.Windows.Controls.Grid;
using WpfPopup = System.Windows.Controls.Primitives.Popup;

namespace EvvoTia.BrokeragePlusV2
{
    // Puts one element on top of the whole window and stops it clipping at its parent.
    //
    // The element sits on a transparent layer across the topmost grid. The layer closes it on
    // a click outside or on Escape, and places it again whenever the layer or the element
    // changes size. If no grid can be found the float falls back to a Popup at the anchor.
    //
    // Focus is claimed for the hosting HWND as well as for the control.
    public sealed class MmFloat
    {
        /// <summary>
        /// The element the float is placed against. It is fixed for the life of the float.
        /// </summary>
        private readonly FrameworkElement _anchor;
        /// <summary>
        /// The outermost Grid that holds the layer while the float is open.
        /// </summary>
        private WpfGrid _host;
        /// <summary>
        /// The layer and the canvas are set only while the float is open in the layer, and Close
        /// sets them back to null.
        /// </summary>
        private WpfGrid _layer;
        private WpfCanvas _canvas;
        /// <summary>
        /// Set only while the Popup route is in use.
        /// </summary>
        private WpfPopup _fallback;
        /// <summary>
        /// Guards Open and Close so that each one does nothing when the float is already in that
        /// state.
        /// </summary>
        private bool _open;

        public MmFloat(FrameworkElement anchor)
        {
            if (anchor == null) throw new ArgumentNullException("anchor");
            _anchor = anchor;
        }

        public UIElement Child { get; set; }

        public event EventHandler Opened;
        public event EventHandler Closed;

        /// <summary>
        /// False when the float is closed and also when it is showing through the Popup route.
        /// </summary>
        public bool InView { get { return _layer != null; } }
        public bool IsOpen { get { return _open; } set { if (value) Open(); else Close(); } }

        /// <summary>
        /// Walks all the way to the root and remembers the last Grid seen, so it returns the
        /// outermost Grid, or null when there is none.
        /// </summary>
        public static WpfGrid TopGrid(DependencyObject from)
        {
            WpfGrid top = null;
            DependencyObject n = from;
            while (n != null)
            {
                WpfGrid g = n as WpfGrid;
                if (g != null) top = g;
                // The logical parent is the fallback for nodes that have no visual parent.
                n = VisualTreeHelper.GetParent(n) ?? LogicalTreeHelper.GetParent(n);
            }
            return top;
        }

        private void Open()
        {
            // Without a Child nothing opens and _open stays false.
            if (_open || Child == null) return;
            _open = true;

            _host = TopGrid(_anchor);
            if (_host == null)
            {
                _fallback = new WpfPopup
                {
                    PlacementTarget = _anchor,
                    Placement = PlacementMode.Bottom,
                    StaysOpen = false,
                    AllowsTransparency = true,
                    Child = Child
                };
                // Detaches the child so that it can be given a new parent later. Closed is raised
                // only when _open is still true, which is the case when the popup closes itself on
                // an outside click.
                _fallback.Closed += delegate(object s, EventArgs e) { ((WpfPopup)s).Child = null; if (_open) { _open = false; if (Closed != null) Closed(this, EventArgs.Empty); } };
                _fallback.Opened += delegate { if (Opened != null) Opened(this, EventArgs.Empty); };
                _fallback.IsOpen = true;
                return;
            }

            _canvas = new WpfCanvas();
            // A transparent background, unlike a null one, makes the whole layer hit-testable, so
            // clicks on empty space reach PreviewMouseDown.
            _layer = new WpfGrid { Background = System.Windows.Media.Brushes.Transparent, Focusable = false };
            _layer.Children.Add(_canvas);
            WpfGrid.SetRow(_layer, 0);
            WpfGrid.SetColumn(_layer, 0);
            // A Grid with no row or column definitions reports a count of 0, so Math.Max keeps
            // each span at least 1.
            WpfGrid.SetRowSpan(_layer, Math.Max(1, _host.RowDefinitions.Count));
            WpfGrid.SetColumnSpan(_layer, Math.Max(1, _host.ColumnDefinitions.Count));
            Panel.SetZIndex(_layer, 100000);

            // WPF allows one parent per element, so Child must not have a parent when it is added
            // here.
            _canvas.Children.Add(Child);

            // Preview events tunnel from the root, so the layer sees a click before the child
            // does. Outside clicks are marked handled so that the control underneath never
            // receives them.
            _layer.PreviewMouseDown += delegate(object s, MouseButtonEventArgs e)
            {
                DependencyObject src = e.OriginalSource as DependencyObject;
                if (src != null && IsInside(src)) return;
                e.Handled = true;
                Close();
            };
            _layer.PreviewKeyDown += delegate(object s, KeyEventArgs e)
            {
                // The layer receives keys only while keyboard focus is inside it, which FocusBox
                // can arrange.
                if (Key.Escape == e.Key && !e.Handled) { e.Handled = true; Close(); }
            };
            _layer.SizeChanged += delegate { Place(); };
            FrameworkElement childFe = Child as FrameworkElement;
            if (childFe != null) childFe.SizeChanged += delegate { Place(); };
            _host.Children.Add(_layer);
            // Deferred to Loaded priority so that layout has given the layer and the child their
            // actual sizes before Place runs. It is skipped if Close ran in the meantime.
            _layer.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (!_open) return;
                Place();
                if (Opened != null) Opened(this, EventArgs.Empty);
            }), DispatcherPriority.Loaded);
        }

        // Walking up until we hit either the child or the layer decides whether a click
        // landed inside.
        private bool IsInside(DependencyObject source)
        {
            DependencyObject n = source;
            while (n != null)
            {
                if (ReferenceEquals(n, Child)) return true;
                if (ReferenceEquals(n, _layer)) return false;
                n = VisualTreeHelper.GetParent(n) ?? LogicalTreeHelper.GetParent(n);
            }
            return false;
        }

        private void Place()
        {
            if (_layer == null || !(Child is FrameworkElement) || !_anchor.IsVisible) return;
            Point at;
            try
            {
                // The point 4 below the anchor's bottom-left corner, in layer coordinates.
                // TranslatePoint throws when the two elements do not share a tree.
                at = _anchor.TranslatePoint(new Point(0, _anchor.ActualHeight + 4), _layer);
            }
            catch (InvalidOperationException)
            {
                return; // not attached yet
            }

            double w = ((FrameworkElement)Child).ActualWidth;
            double h = ((FrameworkElement)Child).ActualHeight;
            // Keeps a 4 margin on both sides, and the left margin wins when the child is wider
            // than the layer. For a layer 800 wide, a child 300 wide and an anchor at x 600, the
            // result is min(600, 496) = 496.
            double x = Math.Max(4, Math.Min(at.X, _layer.ActualWidth - w - 4));
            double y = at.Y;
            // Flips the child above the anchor, 4 above its top. With the anchor top at 500,
            // anchor height 20, child height 200 and layer height 600, at.Y is 524, and 724 > 596
            // gives above = 296. When even that does not fit, the child is pinned 4 from the
            // bottom.
            if (y + h > _layer.ActualHeight - 4)
            {
                double above = at.Y - _anchor.ActualHeight - 8 - h;
                y = above >= 4 ? above : Math.Max(4, _layer.ActualHeight - h - 4);
            }

            WpfCanvas.SetLeft(Child, x);
            WpfCanvas.SetTop(Child, y);
        }

        private void Close()
        {
            if (!_open) return;
            _open = false;

            if (_fallback != null) { _fallback.IsOpen = false; _fallback.Child = null; _fallback = null; return; }

            // Clearing the canvas detaches Child so that the next Open can add it again.
            if (_canvas != null) _canvas.Children.Clear();
            if (_host != null) _host.Children.Remove(_layer);
            _layer = null;
            _canvas = null;

            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Deferred to Input priority so that it runs after the layer is attached. SetFocus gives
        /// the hosting window Win32 focus before WPF keyboard focus moves to the box, and a TextBox
        /// has its text selected.
        /// </summary>
        public void FocusBox(WpfControl box)
        {
            if (box == null) return;
            box.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (!_open) return;
                HwndSource source = System.Windows.PresentationSource.FromVisual(box) as HwndSource;
                if (source != null) SetFocus(source.Handle);
                box.Focus();
                Keyboard.Focus(box);
                (box as TextBox)?.SelectAll();
            }), DispatcherPriority.Input);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
