using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// The date label of one day in the journal calendar; it remembers its day so a double click
    /// can open that day's journal. Days outside the shown month are grey unless the calendar
    /// sets another colour.
    /// </summary>
    public class DayOfWeekLabel : Label
    {
        public DayOfWeekLabel(DateTime day)
        {
            Day = day;
            AutoSize = true;
            ForeColor = Color.Gray;
        }

        public DateTime Day { get; }
    }
}
