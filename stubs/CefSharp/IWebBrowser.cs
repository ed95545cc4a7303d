// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>A browser control, as the handlers are given it.</summary>
    public interface IWebBrowser
    {
        /// <summary>Starts loading <paramref name="url"/>.</summary>
        void Load(string url);

        /// <summary>Stops the load in progress, if any.</summary>
        void Stop();
    }
}
