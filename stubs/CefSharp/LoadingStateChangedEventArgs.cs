// Stand-in for CefSharp (embedded Chromium, cannot run here): written from the callers in 007 and 010.

using System;

namespace CefSharp
{
    /// <summary>Raised when a load starts (IsLoading true) and when it ends (IsLoading false).</summary>
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        /// <summary>True while the page is loading.</summary>
        public bool IsLoading { get; private set; }
    }
}
