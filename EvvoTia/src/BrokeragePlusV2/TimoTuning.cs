using System;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The numbers TIGmo's rules are tuned with. TimoTuningStore loads the saved values into
    /// Current; the review suggests new ones by these property names. A value of 0 turns its
    /// rule off.
    /// </summary>
    public sealed class TimoTuning
    {
        private static TimoTuning _current = Defaults();

        /// <summary>The tuning in force.</summary>
        public static TimoTuning Current
        {
            get { return _current; }
            set { _current = value ?? Defaults(); }
        }

        /// <summary>The widest spread acted on, in percent of the quote's mid.</summary>
        public double MaxSpreadPercent { get; set; }

        /// <summary>Names under this price are not shorted.</summary>
        public double ShortMinPrice { get; set; }

        /// <summary>In the first EarlyShortMinutes, names under this price are not shorted.</summary>
        public double EarlyShortMinPrice { get; set; }

        public double EarlyShortMinutes { get; set; }

        /// <summary>A move from the close this large, either way, makes a name extended.</summary>
        public double ExtendedPercent { get; set; }

        /// <summary>Entries against the market's tide go in at half size when set.</summary>
        public double HalfSizeAgainstTide { get; set; }

        /// <summary>Entries under this price go in at half size.</summary>
        public double HalfSizeUnderPrice { get; set; }

        /// <summary>The gain, in percent, at which a winner's stop is locked.</summary>
        public double LockAtPercent { get; set; }

        /// <summary>The tuning TIGmo starts with.</summary>
        public static TimoTuning Defaults()
        {
            return new TimoTuning
            {
                MaxSpreadPercent = TimoMatrix.MaxSpreadPercent,
                ShortMinPrice = 5,
                EarlyShortMinPrice = 0,
                EarlyShortMinutes = 0,
                ExtendedPercent = 30,
                HalfSizeAgainstTide = 0,
                HalfSizeUnderPrice = 0,
                LockAtPercent = 1.5
            };
        }

        /// <summary>A price as the lines print it: "$5" or "$2.50".</summary>
        public static string Dollars(double value)
        {
            return "$" + (value == Math.Floor(value)
                ? value.ToString("0", CultureInfo.InvariantCulture)
                : value.ToString("0.00", CultureInfo.InvariantCulture));
        }

        /// <summary>A number as the lines print it: whole numbers plain, others to one decimal.</summary>
        public static string Num(double value)
        {
            return value == Math.Floor(value)
                ? value.ToString("0", CultureInfo.InvariantCulture)
                : value.ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
