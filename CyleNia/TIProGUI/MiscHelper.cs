using System;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Runs code on a control's UI thread from any thread.
    /// </summary>
    public static class MiscHelper
    {
        /// <summary>
        /// Runs code at once when called on the control's thread; otherwise runs it on that
        /// thread and waits until it has finished.
        /// </summary>
        public static void InvokeIfRequired(this Control control, MethodInvoker code)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(code);
            }
            else
            {
                code();
            }
        }

        /// <summary>
        /// Runs code at once when called on the control's thread; otherwise queues it on that
        /// thread and waits for it no longer than timeout. True when it has finished.
        /// </summary>
        public static bool InvokeIfRequired(this Control control, MethodInvoker code, TimeSpan timeout)
        {
            if (!control.InvokeRequired)
            {
                code();
                return true;
            }
            return control.BeginInvoke(code).AsyncWaitHandle.WaitOne(timeout);
        }

        /// <summary>
        /// Runs code at once when called on the control's thread; otherwise queues it on that
        /// thread and returns without waiting.
        /// </summary>
        public static void BeginInvokeIfRequired(this Control control, MethodInvoker code)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(code);
            }
            else
            {
                code();
            }
        }
    }
}
