// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp.DevTools.Page
{
    /// <summary>The image format of a screenshot.</summary>
    public enum CaptureScreenshotFormat
    {
        Jpeg,
        Png,
    }
}
