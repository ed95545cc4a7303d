using CefSharp.WinForms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Whether a window has a browser it may use (BrowserManager gives none when browsers are
    /// off).
    /// </summary>
    public static class ChromiumBrowserExtension
    {
        /// <summary>
        /// True for a browser that exists and is not disposed.
        /// </summary>
        public static bool IsValidWebBrowser(this ChromiumWebBrowser browser)
        {
            return browser != null && !browser.IsDisposed && !browser.Disposing;
        }

        /// <summary>
        /// The opposite of IsValidWebBrowser; with log, a missing browser is noted in the support
        /// log.
        /// </summary>
        public static bool IsNotValidWebBrowser(this ChromiumWebBrowser browser, bool log = true)
        {
            bool invalid = !IsValidWebBrowser(browser);
            if (invalid && log)
            {
                SupportUploadLogger.Log("ChromiumBrowserExtension — no usable browser" + (BrowserManager.CefSharpDisabled ? " (browsers are disabled)" : ""));
            }
            return invalid;
        }
    }
}
