using System.Windows.Forms.Integration;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>The WinForms control that holds a modern frame.</summary>
    public class ModernFrameHost : ElementHost
    {
        public ModernFrameHost(ModernFrame frame)
        {
            Frame = frame;
            Child = frame;
        }

        public ModernFrame Frame { get; }
    }
}
