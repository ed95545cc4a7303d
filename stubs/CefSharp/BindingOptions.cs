// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

namespace CefSharp
{
    /// <summary>How a .NET object registered for the page's scripts is bound.</summary>
    public class BindingOptions
    {
        /// <summary>The usual binding, which passes values between script and .NET as they are.</summary>
        public static BindingOptions DefaultBinder
        {
            get { return new BindingOptions(); }
        }
    }
}
