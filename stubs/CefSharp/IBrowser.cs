// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>The browser instance behind a browser control, as the handlers are given it.</summary>
    public interface IBrowser
    {
    }
}
