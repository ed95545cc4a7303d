// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>
    /// Handles the requests of a page (set as ChromiumWebBrowser.RequestHandler). The stand-in makes
    /// no requests, so it calls nothing on it.
    /// </summary>
    public interface IRequestHandler
    {
    }
}
