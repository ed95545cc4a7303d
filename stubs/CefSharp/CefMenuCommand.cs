// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>The command of a context menu entry.</summary>
    public enum CefMenuCommand
    {
        NotFound = -1,
    }
}
