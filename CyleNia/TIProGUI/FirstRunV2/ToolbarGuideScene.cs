using System.Windows.Forms;
using CyleNia.TIProGUI.ToolbarV2;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>A scene of a guide on the toolbar: which menu to open and which row to point at.</summary>
    public class ToolbarGuideScene
    {
        public ToolbarGuideScene(ToolbarV2Host toolbar, Form owner, string menuName, ToolStripMenuItem row)
        {
            Toolbar = toolbar;
            Owner = owner;
            MenuName = menuName;
            Row = row;
        }

        public ToolbarV2Host Toolbar { get; }

        public Form Owner { get; }

        public string MenuName { get; }

        public ToolStripMenuItem Row { get; }
    }
}
