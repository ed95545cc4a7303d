using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// A page of a TITabControl.
    /// </summary>
    public class TITab : TabPage
    {
    }
}
