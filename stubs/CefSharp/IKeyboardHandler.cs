// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>
    /// Sees the key events of a page (set as ChromiumWebBrowser.KeyboardHandler). The stand-in has
    /// no page, so it calls nothing on it.
    /// </summary>
    public interface IKeyboardHandler
    {
    }
}
