using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The saved sign-in settings.
    /// </summary>
    public class LoginSettings
    {
    }
}
