// Stand-in for CefSharp's WinForms browser control (embedded Chromium, cannot run here): written from
// the callers in 007 and 010. It renders no page and runs no script: it shows the address it was
// given and how many scripts were sent to it, and raises the browser events in the order a browser
// does (initialized once its window exists, then a load start and a load end for every load).

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.DevTools.Page;

namespace CefSharp.WinForms
{
    /// <summary>A browser control that stands in for an embedded Chromium browser.</summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private const int MaxScriptsKept = 500;

        private readonly List<string> _scripts = new List<string>();
        private readonly Font _textFont = new Font(FontFamily.GenericSansSerif, 9f);
        private readonly Browser _browser = new Browser();
        private string _address;
        private int _scriptCount;
        private int _loadNumber;
        private bool _isLoading;
        private Form _devTools;

        /// <summary>A browser that loads <paramref name="address"/> once it is initialized.</summary>
        public ChromiumWebBrowser(string address)
        {
            _address = address;
            JavascriptObjectRepository = new JavascriptObjectRepository();
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>The address last loaded or asked for.</summary>
        public string Address
        {
            get { return _address; }
        }

        /// <summary>True once the browser's window exists; loads before then wait for it.</summary>
        public bool IsBrowserInitialized { get; private set; }

        /// <summary>The .NET objects offered to the page's scripts.</summary>
        public JavascriptObjectRepository JavascriptObjectRepository { get; private set; }

        /// <summary>Decides the context menu; asked on a right click.</summary>
        public IContextMenuHandler MenuHandler { get; set; }

        /// <summary>Handles the page's requests (the stand-in makes none).</summary>
        public IRequestHandler RequestHandler { get; set; }

        /// <summary>Sees the page's key events (the stand-in has no page).</summary>
        public IKeyboardHandler KeyboardHandler { get; set; }

        /// <summary>Raised once, after the browser's window has been created.</summary>
        public event EventHandler IsBrowserInitializedChanged;

        /// <summary>Raised when a load starts and when it ends.</summary>
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>Loads <paramref name="url"/>; before initialization the load waits for it.</summary>
        public void Load(string url)
        {
            _address = url;
            Invalidate();
            if (IsBrowserInitialized)
            {
                BeginLoad();
            }
        }

        /// <summary>Stops the load in progress; the load ends at once.</summary>
        public void Stop()
        {
            if (!_isLoading)
            {
                return;
            }
            _isLoading = false;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        /// <summary>Sends a script to the page. The stand-in runs none: it keeps the script for the developer tools window.</summary>
        public void ExecuteScriptAsync(string script)
        {
            lock (_scripts)
            {
                _scriptCount++;
                _scripts.Add(script);
                if (_scripts.Count > MaxScriptsKept)
                {
                    _scripts.RemoveAt(0);
                }
            }
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke((MethodInvoker)Invalidate);
            }
        }

        /// <summary>Shows a window with the address, the registered objects and the scripts sent so far.</summary>
        public void ShowDevTools()
        {
            if (_devTools == null || _devTools.IsDisposed)
            {
                _devTools = new Form { Text = "Developer tools", Size = new Size(700, 450), ShowInTaskbar = false };
                _devTools.Controls.Add(new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Both,
                    WordWrap = false,
                    Dock = DockStyle.Fill,
                });
            }
            List<string> lines = new List<string> { "Address: " + _address, "", "Registered objects:" };
            lines.AddRange(JavascriptObjectRepository.Describe());
            lines.Add("");
            lines.Add("Scripts sent (not run by the stand-in browser):");
            lock (_scripts)
            {
                lines.AddRange(_scripts);
            }
            _devTools.Controls[0].Text = string.Join(Environment.NewLine, lines);
            _devTools.Show();
            _devTools.BringToFront();
        }

        /// <summary>An image of what the control shows, encoded in <paramref name="format"/>.</summary>
        public Task<byte[]> CaptureScreenshotAsync(CaptureScreenshotFormat format)
        {
            // Drawn without the control's window, so that a caller may wait for it on any thread.
            using (Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    DrawContent(graphics, bitmap.Size);
                }
                bitmap.Save(stream, format == CaptureScreenshotFormat.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                return Task.FromResult(stream.ToArray());
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!IsBrowserInitialized)
            {
                // A browser reports its start from its own thread, after the caller has attached
                // its handlers; posting it gives the same order.
                BeginInvoke((MethodInvoker)Initialize);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawContent(e.Graphics, ClientSize);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            IContextMenuHandler handler = MenuHandler;
            if (e.Button != MouseButtons.Right || handler == null)
            {
                return;
            }
            // The stand-in's own menu has no entries, so when the handler leaves the menu to the
            // browser nothing is shown.
            Frame frame = new Frame();
            ContextMenuParams parameters = new ContextMenuParams();
            MenuModel model = new MenuModel();
            handler.OnBeforeContextMenu(this, _browser, frame, parameters, model);
            handler.RunContextMenu(this, _browser, frame, parameters, model, new RunContextMenuCallback());
            handler.OnContextMenuDismissed(this, _browser, frame);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadNumber++;
                _isLoading = false;
                if (_devTools != null && !_devTools.IsDisposed)
                {
                    _devTools.Dispose();
                }
                _textFont.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Initialize()
        {
            if (IsDisposed || IsBrowserInitialized)
            {
                return;
            }
            IsBrowserInitialized = true;
            IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
            if (!string.IsNullOrEmpty(_address) && !_isLoading)
            {
                BeginLoad();
            }
        }

        /// <summary>Starts a load; it ends on a later turn of the message loop unless another load or Stop comes first.</summary>
        private void BeginLoad()
        {
            int load = ++_loadNumber;
            _isLoading = true;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke((MethodInvoker)(() => EndLoad(load)));
            }
            else
            {
                EndLoad(load);
            }
        }

        private void EndLoad(int load)
        {
            if (load != _loadNumber || !_isLoading || IsDisposed)
            {
                return;
            }
            _isLoading = false;
            Invalidate();
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        private void DrawContent(Graphics graphics, Size size)
        {
            int scriptCount;
            lock (_scripts)
            {
                scriptCount = _scriptCount;
            }
            graphics.Clear(Color.White);
            string text = (_address ?? string.Empty) + Environment.NewLine
                + "(page not shown: stand-in browser; " + scriptCount + " script(s) received)";
            graphics.DrawString(text, _textFont, Brushes.DimGray, new RectangleF(4, 4, Math.Max(1, size.Width - 8), Math.Max(1, size.Height - 8)));
        }

        private sealed class Browser : IBrowser
        {
        }

        private sealed class Frame : IFrame
        {
        }

        private sealed class ContextMenuParams : IContextMenuParams
        {
        }

        private sealed class RunContextMenuCallback : IRunContextMenuCallback
        {
        }

        private sealed class MenuModel : IMenuModel
        {
            public bool Clear()
            {
                return true;
            }
        }
    }
}
