using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Hashtag helpers.
    /// </summary>
    public static class TwitterHelper
    {
    }
}
