using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>The two colours of a rising and a falling value (or a buy and a sell).</summary>
    public sealed class UpDownPair
    {
        public UpDownPair(Color up, Color down)
        {
            Up = up;
            Down = down;
        }

        public Color Up { get; }

        public Color Down { get; }

        public override string ToString()
        {
            return Up + "/" + Down;
        }
    }
}
