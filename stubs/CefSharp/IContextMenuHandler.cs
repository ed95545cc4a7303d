// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>Decides what the browser's context menu shows (set as ChromiumWebBrowser.MenuHandler).</summary>
    public interface IContextMenuHandler
    {
        /// <summary>Called before the menu is shown; the handler may change or clear the model.</summary>
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        /// <summary>Called when an entry of the menu was chosen; true when the handler dealt with it.</summary>
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        /// <summary>Called when the menu closes.</summary>
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

        /// <summary>True when the handler shows the menu itself; false lets the browser show the model.</summary>
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }
}
