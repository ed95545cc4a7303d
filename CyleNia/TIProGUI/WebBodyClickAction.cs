using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// What to do when the user clicks the page body of the browser control whose window handle
    /// is Handle (close its context menu ...).
    /// </summary>
    public class WebBodyClickAction
    {
        public IntPtr Handle { get; set; }
        public Action ClickAction { get; set; }
    }
}
