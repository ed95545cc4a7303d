// Stand-in for the DockPanelSuite VS2015 theme (not served by NuGet): the brushes and pens the theme paints with.

using System.Collections.Generic;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;

namespace WinFormsUI.ThemeVS2015
{
    /// <summary>Keeps one brush a color and one pen a color and thickness, until CleanUp.</summary>
    internal class VS2015PaintingService : IPaintingService
    {
        private readonly Dictionary<Color, SolidBrush> _brushes = new Dictionary<Color, SolidBrush>();
        private readonly Dictionary<KeyValuePair<Color, int>, Pen> _pens = new Dictionary<KeyValuePair<Color, int>, Pen>();

        public SolidBrush GetBrush(Color color)
        {
            SolidBrush brush;
            if (!_brushes.TryGetValue(color, out brush))
            {
                brush = new SolidBrush(color);
                _brushes.Add(color, brush);
            }
            return brush;
        }

        public Pen GetPen(Color color, int thickness)
        {
            KeyValuePair<Color, int> key = new KeyValuePair<Color, int>(color, thickness);
            Pen pen;
            if (!_pens.TryGetValue(key, out pen))
            {
                pen = new Pen(color, thickness);
                _pens.Add(key, pen);
            }
            return pen;
        }

        public void CleanUp()
        {
            foreach (SolidBrush brush in _brushes.Values)
            {
                brush.Dispose();
            }
            foreach (Pen pen in _pens.Values)
            {
                pen.Dispose();
            }
            _brushes.Clear();
            _pens.Clear();
        }
    }
}
