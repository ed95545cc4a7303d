// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>Settings of a browser's object repository.</summary>
    public class JavascriptBindingSettings
    {
        /// <summary>
        /// True when registered objects are globals of the page from the start, without the page
        /// asking for them to be bound.
        /// </summary>
        public bool LegacyBindingEnabled { get; set; }
    }
}
