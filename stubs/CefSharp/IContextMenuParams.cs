// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>Where and on what a context menu was asked for, as the menu handler is given it.</summary>
    public interface IContextMenuParams
    {
    }
}
