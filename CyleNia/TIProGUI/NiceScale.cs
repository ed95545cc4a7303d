using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Round ("nice") axis bounds and tick spacing for a range of values: the spacing is 1, 2, 5 or 10
    /// times a power of ten, chosen so that about MaxTicks ticks cover the range.
    /// </summary>
    public class NiceScale
    {
        private readonly double _minPoint;
        private readonly double _maxPoint;
        private double _maxTicks = 10;
        private double _tickSpacing;
        private double _niceMin;
        private double _niceMax;

        public NiceScale(double min, double max)
        {
            _minPoint = Math.Min(min, max);
            _maxPoint = Math.Max(min, max);
            Calculate();
        }

        /// <summary>Sets the most ticks wanted and works the scale out again.</summary>
        public void SetMaxTicks(double maxTicks)
        {
            _maxTicks = Math.Max(2, maxTicks);
            Calculate();
        }

        public double GetTickSpacing()
        {
            return _tickSpacing;
        }

        /// <summary>The first tick at or below the minimum.</summary>
        public double GetNiceMin()
        {
            return _niceMin;
        }

        /// <summary>The last tick at or above the maximum.</summary>
        public double GetNiceMax()
        {
            return _niceMax;
        }

        private void Calculate()
        {
            double range = NiceNum(_maxPoint - _minPoint, false);
            _tickSpacing = NiceNum(range / (_maxTicks - 1), true);
            if (_tickSpacing <= 0)
            {
                _niceMin = _minPoint;
                _niceMax = _maxPoint;
                return;
            }
            _niceMin = Math.Floor(_minPoint / _tickSpacing) * _tickSpacing;
            _niceMax = Math.Ceiling(_maxPoint / _tickSpacing) * _tickSpacing;
        }

        /// <summary>
        /// A nice number near range: rounded to the nearest of 1, 2, 5, 10 when round, else the
        /// smallest of them not below it, times the power of ten of range.
        /// </summary>
        private static double NiceNum(double range, bool round)
        {
            if (range <= 0 || double.IsNaN(range) || double.IsInfinity(range))
                return 0;
            double exponent = Math.Floor(Math.Log10(range));
            double fraction = range / Math.Pow(10, exponent);
            double niceFraction;
            if (round)
                niceFraction = fraction < 1.5 ? 1 : fraction < 3 ? 2 : fraction < 7 ? 5 : 10;
            else
                niceFraction = fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10;
            return niceFraction * Math.Pow(10, exponent);
        }
    }
}
