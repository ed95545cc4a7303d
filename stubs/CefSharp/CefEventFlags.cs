// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

using System;

namespace CefSharp
{
    /// <summary>The keys and buttons held when a context menu command was chosen.</summary>
    [Flags]
    public enum CefEventFlags
    {
        None = 0,
    }
}
