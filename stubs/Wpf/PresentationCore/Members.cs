// Stand-in for WPF's PresentationCore (see PresentationCore.cs): the members that the program's start path
// calls, doing their plain work on data; nothing is drawn.
namespace System.Windows.Media
{
    public partial struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }
    }
}

namespace System.Windows.Media.Effects
{
    public partial class BlurEffect
    {
        public double Radius { get; set; }
        public KernelType KernelType { get; set; }
    }
}

namespace System.Windows.Input
{
    public partial class Keyboard
    {
        /// <summary>No WPF keyboard here (a device, not rebuilt): no key is reported held.</summary>
        public static bool IsKeyDown(Key key)
        {
            return false;
        }
    }
}
