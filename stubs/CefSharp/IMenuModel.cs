// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>The entries of the browser's own context menu.</summary>
    public interface IMenuModel
    {
        /// <summary>Removes every entry, so that the browser shows no menu of its own.</summary>
        bool Clear();
    }
}
