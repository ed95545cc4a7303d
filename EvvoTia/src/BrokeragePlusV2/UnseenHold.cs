using System.Windows;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Whether an element is out of sight, so that per-frame work (tickers, animations) can hold
    /// while nobody can see it.
    /// </summary>
    internal static class UnseenHold
    {
        /// <summary>
        /// True when the element is not shown, has no size, or sits in a minimized window.
        /// </summary>
        public static bool IsUnseen(FrameworkElement element)
        {
            if (element == null || !element.IsVisible || element.ActualWidth <= 0 || element.ActualHeight <= 0)
                return true;
            Window window = Window.GetWindow(element);
            return window != null && WindowState.Minimized == window.WindowState;
        }
    }
}
