// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>Browser calls that callers make in their static form.</summary>
    public static class WebBrowserExtensions
    {
        /// <summary>Stops the load in progress, if any.</summary>
        public static void Stop(this IWebBrowser browser)
        {
            browser.Stop();
        }
    }
}
