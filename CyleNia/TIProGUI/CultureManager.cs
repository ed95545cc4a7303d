using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The language the program shows its texts in (GuiEnvironment.CultureManager). Setting
    /// Current switches the UI thread's cultures, which XmlHelper.PropertyForCulture reads, and
    /// tells every open ICultureListener window to redraw its texts.
    /// </summary>
    public class CultureManager
    {
        /// <summary>
        /// The culture of the UI thread.
        /// </summary>
        public CultureInfo Current
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                Thread.CurrentThread.CurrentCulture = value;
                // A window closed by an earlier listener is skipped.
                foreach (Form form in GuiEnvironment.OpenForms())
                {
                    ICultureListener listener = form as ICultureListener;
                    if (listener != null && !form.IsDisposed)
                    {
                        listener.CultureChanged();
                    }
                }
            }
        }
    }
}
