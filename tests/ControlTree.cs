using System.Collections.Generic;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>The controls of a window or control, all the way down.</summary>
    public static class ControlTree
    {
        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
