using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The object a browser page calls back (registered as "winformObj"): a click on the page
    /// body runs the WebBodyClickActions of the controls that hold the browser.
    /// </summary>
    public class JavaScriptInteractionObj
    {
        private readonly ChromiumWebBrowser _browser;

        public JavaScriptInteractionObj(ChromiumWebBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// The page body was clicked.
        /// </summary>
        public void bodyClicked()
        {
            Control control = _browser;
            if (control == null || control.IsDisposed)
            {
                return;
            }
            control.BeginInvokeIfRequired(() =>
            {
                HashSet<IntPtr> handles = new HashSet<IntPtr>();
                for (Control parent = control; parent != null; parent = parent.Parent)
                {
                    if (parent.IsHandleCreated)
                    {
                        handles.Add(parent.Handle);
                    }
                }
                List<WebBodyClickAction> actions = GuiEnvironment.PositionsWebBodyMouseClickActions
                    .Concat(GuiEnvironment.ProfitLossWebBodyMouseClickActions)
                    .Where(action => handles.Contains(action.Handle)).ToList();
                foreach (WebBodyClickAction action in actions)
                {
                    action.ClickAction?.Invoke();
                }
            });
        }
    }
}
