// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>What a handler that shows its own menu reports back through.</summary>
    public interface IRunContextMenuCallback
    {
    }
}
