using System.ComponentModel;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// A TableLayoutPanel that paints double-buffered, so grids and panels laid out in it do not
    /// flicker while they resize or refresh.
    /// </summary>
    public class DBLayoutPanel : TableLayoutPanel
    {
        public DBLayoutPanel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            DoubleBuffered = true;
        }

        /// <summary>
        /// The designer's form: the panel is added to the container so it is disposed with it.
        /// </summary>
        public DBLayoutPanel(IContainer container) : this()
        {
            container?.Add(this);
        }
    }
}
