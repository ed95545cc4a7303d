using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Twitter requests.
    /// </summary>
    public static class TwitterRequest
    {
    }
}
