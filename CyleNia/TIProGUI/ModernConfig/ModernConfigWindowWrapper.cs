using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.ModernConfig
{
    /// <summary>
    /// The configuration window of the v2 windows. It lists every alert and filter, as the
    /// traditional window does; OpenOnStart tells that the window was asked for because a new
    /// window has no strategy yet.
    /// </summary>
    public class ModernConfigWindowWrapper : ConfigWindowWrapper
    {
        public ModernConfigWindowWrapper(ConfigurationType configurationType, IConnectionMaster connectionMaster)
            : base(configurationType, connectionMaster)
        {
        }

        /// <summary>Makes a modern wrapper (a ConfigWindowWrapper.Factory).</summary>
        public static ConfigWindowWrapper Factory(ConfigurationType configurationType, IConnectionMaster connectionMaster)
        {
            return new ModernConfigWindowWrapper(configurationType, connectionMaster);
        }

        /// <summary>The window opens because the new window has no strategy yet.</summary>
        public bool OpenOnStart { get; set; }

        protected override bool Advanced
        {
            get { return true; }
        }

        /// <summary>
        /// The owner for a modern dialog: the given form while it can own one, else the main
        /// window, else the active form; null when there is none.
        /// </summary>
        public static IWin32Window OwnerFor(Form form)
        {
            if (form != null && !form.IsDisposed && form.IsHandleCreated)
            {
                return form;
            }
            Form[] open = Application.OpenForms.Cast<Form>().Where(f => !f.IsDisposed && f.IsHandleCreated).ToArray();
            return open.FirstOrDefault(f => f.Name == "MainForm") ?? Form.ActiveForm ?? open.FirstOrDefault();
        }
    }
}
