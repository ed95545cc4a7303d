/*
 * Plain value type for one bar: a long T and five doubles, each set straight from its constructor
 * arguments.
 */
namespace EvvoTia.BrokeragePlusV2
{
    public struct TimoBar
    {
        public long T;
        public double O, H, L, C, V;
        public TimoBar(long t, double o, double h, double l, double c, double v) { T = t; O = o; H = h; L = l; C = c; V = v; }
    }
}
