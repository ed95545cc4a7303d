using System;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// Runs dialog code on the user interface thread from any thread (the broker connections work
    /// on their own threads). The owner handed to the code is the program's main window, so a
    /// dialog shown with it stays on top of the program.
    /// </summary>
    public static class UiThread
    {
        /// <summary>
        /// Runs <paramref name="ask"/> on the user interface thread, waits for it and returns its
        /// answer.
        /// </summary>
        public static T Ask<T>(Func<IWin32Window, T> ask)
        {
            Form owner = MainWindow();
            if (owner != null && owner.InvokeRequired)
                return (T)owner.Invoke(new Func<T>(() => ask(owner)));
            return ask(owner);
        }

        /// <summary>
        /// Has <paramref name="tell"/> run on the user interface thread and returns at once.
        /// </summary>
        public static void Tell(Action<IWin32Window> tell)
        {
            Form owner = MainWindow();
            if (owner != null && owner.InvokeRequired)
                owner.BeginInvoke(new Action(() => tell(owner)));
            else
                tell(owner);
        }

        /// <summary>
        /// The window at the top of the owners of the first open window that is still alive: the
        /// main window once the program runs (the main window's hidden window, which comes first,
        /// and the dialogs are owned by it). Null before any window exists (the code then runs on
        /// the calling thread without an owner).
        /// </summary>
        private static Form MainWindow()
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(open => !open.IsDisposed && open.IsHandleCreated);
            while (form?.Owner != null && !form.Owner.IsDisposed && form.Owner.IsHandleCreated)
            {
                form = form.Owner;
            }
            return form;
        }
    }
}
