using System;

namespace CyleNia.TIProGUI.EndOfDayV2
{
    /// <summary>
    /// Where a day's mover started its move: when and at what price.
    /// </summary>
    public class EodMoverStart
    {
        public DateTime At { get; set; }

        public double Price { get; set; }
    }
}
