using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A numeric, time or whole-number entry box with up and down arrows at the side. WPF has
    /// no NumericUpDown, so this composes a TextBox where the value is typed and a vertical
    /// stack of RepeatButtons at its right edge.
    ///
    /// MODES
    ///   numeric   Decimals and Step decide rounding and each press's change. Out of range values
    ///             are clamped, not rejected - a stop spinner pressed past zero settles on zero.
    ///   time      HH:MM, stepped in minutes, wrapping past midnight rather than hitting a wall.
    ///
    /// The control never parses into a number of its own: it exposes Text and raises
    /// ValueChanged, so callers keep their existing parsing.
    /// </summary>
    public partial class SpinnerBox : UserControl
    {
        public SpinnerBox()
        {
            InitializeComponent();
        }

        /// <summary>How far a press steps. 0.01 for a dollar stop, 1 for a count of matches.</summary>
        public double Step { get; set; } = 1;

        /// <summary>Lower clamp, for numeric mode.</summary>
        public double Minimum { get; set; } = double.MinValue;

        /// <summary>Upper clamp, for numeric mode.</summary>
        public double Maximum { get; set; } = double.MaxValue;

        /// <summary>Decimal places the displayed value is rounded to. 0 for a whole number.</summary>
        public int Decimals { get; set; }

        /// <summary>Time mode - the value reads and steps as HH:MM rather than a number.</summary>
        public bool TimeMode { get; set; }

        /// <summary>
        /// Whether the displayed value carries the current culture's thousands separator.
        /// Off by default.
        /// </summary>
        public bool Thousands { get; set; }

        /// <summary>The displayed text. Set this from code to show a value read from the registry.</summary>
        public string Text
        {
            get { return box.Text; }
            set { if (box.Text != value) box.Text = value ?? ""; }
        }

        /// <summary>
        /// Fires when the value changes, whether typed or pressed. Callers hang their Changed
        /// handler here exactly as they already hang one off a TextBox.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Formats a value for display in the current culture - rounded to Decimals, carrying the
        /// thousands separator only when Thousands is set.
        /// </summary>
        private string Format(double value)
        {
            // The format uses the current culture, and the group separator is then removed unless
            // Thousands is set. For example, 1234.5 with two decimals gives "1234.50".
            var raw = value.ToString("N" + Decimals);

            return Thousands ? raw : raw.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
        }

        private void Nudge(double by)
        {
            if (TimeMode)
            {
                // Minutes in, minutes out, wrapped around the 1440 minutes of a day.
                TimeSpan current = TryTime(box.Text, out TimeSpan parsed) ? parsed : TimeSpan.Zero;
                // Text that does not read as a time is treated as 00:00, so the first press from
                // an empty box gives 00:00 plus Step.
                int minutes = (int)Math.Round(current.TotalMinutes + by);
                // The double modulo keeps negative results in range. For example, 00:05 stepped by
                // -10 gives -5, which wraps to 1435, or 23:55.
                minutes = (minutes % 1440 + 1440) % 1440;
                box.Text = TimeSpan.FromMinutes(minutes).ToString(@"hh\:mm", CultureInfo.InvariantCulture);
            }
            else
            {
                // Text that does not parse leaves current at 0, so a press starts from zero,
                // clamped into range.
                double.TryParse(box.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out double current);
                current = Math.Max(Minimum, Math.Min(Maximum, current + by));
                box.Text = Format(current);
            }

            // The caret is moved to the end so that typing after a press appends instead of
            // inserting at the start.
            box.CaretIndex = box.Text.Length;
        }

        /// <summary>
        /// Reads "H:MM", "HH:MM", "HH.MM" or "HHMM" into a time. Returns whether the text
        /// was a valid time of day.
        /// </summary>
        public static bool TryTime(string text, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            var trimmed = (text ?? "").Trim();
            if (trimmed.Length == 0)
                return false;

            // 4:30 and 0430 both mean 04:30.
            trimmed = trimmed.Replace('.', ':');
            // Only four bare digits are split, so "930" reads as 930 hours and is rejected rather
            // than read as 09:30.
            if (!trimmed.Contains(":") && trimmed.Length == 4 && int.TryParse(trimmed, out _))
                trimmed = trimmed.Substring(0, 2) + ":" + trimmed.Substring(2);

            var hm = trimmed.Split(':');
            if (!int.TryParse(hm[0], out int hours) || hours < 0 || hours > 23)
                return false;

            int minutes = 0;
            // A trailing colon with no minutes, as in "9:", reads as 09:00. Any part after a
            // second colon is ignored.
            if (hm.Length > 1 && hm[1].Length > 0)
            {
                if (!int.TryParse(hm[1], out minutes) || minutes < 0 || minutes > 59)
                    return false;
            }

            time = new TimeSpan(hours, minutes, 0);
            return true;
        }

        private void Up_Click(object sender, RoutedEventArgs e)    => Nudge(Step);
        private void Down_Click(object sender, RoutedEventArgs e)  => Nudge(-Step);

        private void Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)   { Nudge(Step);  e.Handled = true; }
            else if (e.Key == Key.Down) { Nudge(-Step); e.Handled = true; }
        }

        /// <summary>
        /// Tidies the box on leaving it - a typed 0930 becomes 09:30, a number is clamped and
        /// rounded - so what the operator reads afterwards is what gets saved.
        /// </summary>
        private void Box_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TimeMode && TryTime(box.Text, out TimeSpan time))
                box.Text = time.ToString(@"hh\:mm");
            else if (!TimeMode && double.TryParse(box.Text, NumberStyles.Number,
                                                  CultureInfo.CurrentCulture, out double n))
                box.Text = Format(Math.Max(Minimum, Math.Min(Maximum, n)));
        }
    }
}
