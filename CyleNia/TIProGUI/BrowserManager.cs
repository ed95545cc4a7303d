using System;
using System.Collections.Generic;
using System.IO;
using CefSharp.WinForms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The embedded browsers of the program. The main window sets the options from the command
    /// line (CefSharpDisabled, CefSharpDisableGPU, CefSharpCleanOnStartup), calls
    /// InitializeChromium once before the first browser and CloseChromium when the program
    /// ends. Windows ask RequestChromiumWebBrowser for a browser and hand it back with
    /// RequestBrowserDisposal. With browsers disabled, or when initializing failed, no browser
    /// is given (null), and the windows fall back to their own drawing.
    /// </summary>
    public static class BrowserManager
    {
        private const string CACHE_FOLDER = "BrowserCache";

        private static readonly object _lock = new object();
        private static readonly List<ChromiumWebBrowser> _browsers = new List<ChromiumWebBrowser>();
        private static bool _initialized;
        private static bool _initializationFailed;

        public static bool CefSharpDisabled { get; set; }
        public static bool CefSharpDisableGPU { get; set; }
        public static bool CefSharpCleanOnStartup { get; set; }

        /// <summary>
        /// Prepares the browsers: with CefSharpCleanOnStartup the browser cache in the data
        /// directory is deleted first. Does nothing when browsers are disabled or already
        /// initialized.
        /// </summary>
        public static void InitializeChromium()
        {
            lock (_lock)
            {
                if (_initialized || CefSharpDisabled)
                {
                    return;
                }
                try
                {
                    string cache = CachePath();
                    if (CefSharpCleanOnStartup && cache != null && Directory.Exists(cache))
                    {
                        Directory.Delete(cache, true);
                    }
                    _initialized = true;
                }
                catch (IOException ex)
                {
                    _initializationFailed = true;
                    SupportUploadLogger.LogError("BrowserManager.InitializeChromium failed", ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    _initializationFailed = true;
                    SupportUploadLogger.LogError("BrowserManager.InitializeChromium failed", ex);
                }
            }
        }

        private static string CachePath()
        {
            return string.IsNullOrEmpty(GuiEnvironment.DataDirectory) ? null : Path.Combine(GuiEnvironment.DataDirectory, CACHE_FOLDER);
        }

        /// <summary>
        /// A new browser on address; null when browsers are disabled or could not be
        /// initialized.
        /// </summary>
        public static ChromiumWebBrowser RequestChromiumWebBrowser(string address)
        {
            lock (_lock)
            {
                if (CefSharpDisabled || _initializationFailed)
                {
                    return null;
                }
                if (!_initialized)
                {
                    InitializeChromium();
                }
                ChromiumWebBrowser browser = new ChromiumWebBrowser(address);
                _browsers.Add(browser);
                return browser;
            }
        }

        /// <summary>
        /// A window is done with its browser: it is taken off its parent and disposed.
        /// </summary>
        public static void RequestBrowserDisposal(ChromiumWebBrowser browser)
        {
            if (browser == null)
            {
                return;
            }
            lock (_lock)
            {
                _browsers.Remove(browser);
            }
            if (browser.IsDisposed)
            {
                return;
            }
            browser.Parent = null;
            browser.Dispose();
        }

        /// <summary>
        /// Closes every browser still open; the program is ending.
        /// </summary>
        public static void CloseChromium()
        {
            List<ChromiumWebBrowser> browsers;
            lock (_lock)
            {
                browsers = new List<ChromiumWebBrowser>(_browsers);
                _browsers.Clear();
                _initialized = false;
            }
            foreach (ChromiumWebBrowser browser in browsers)
            {
                if (!browser.IsDisposed)
                {
                    browser.Dispose();
                }
            }
        }
    }
}
