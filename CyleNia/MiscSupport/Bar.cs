using System;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// One bar of a series: the open, high, low and close of a period that starts at
    /// <see cref="Date"/>. The positions keep their profit minute by minute in bars, and each such
    /// bar also remembers the position's figures at its last new high or low.
    /// </summary>
    public class Bar
    {
        public DateTime Date { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }

        /// <summary>The position's unrealized profit when the bar last made a new high or low.</summary>
        public decimal? UnrealizedPnL { get; set; }
        public decimal TodayRealizedPnL { get; set; }
        public decimal PreviousDayUnrealizedPnL { get; set; }
        public decimal AverageCost { get; set; }
        public decimal Shares { get; set; }
        public decimal Last { get; set; }
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }

        public Bar(DateTime date, double open, double high, double low, double close, long volume)
        {
            Date = date;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }

        /// <summary>
        /// A bar read back from the node that <see cref="Save"/> wrote.
        /// </summary>
        public Bar(XmlNode description)
        {
            Date = XmlHelper.Property(description, "DATE", DateTime.MinValue);
            Open = XmlHelper.Property(description, "OPEN", 0.0);
            High = XmlHelper.Property(description, "HIGH", 0.0);
            Low = XmlHelper.Property(description, "LOW", 0.0);
            Close = XmlHelper.Property(description, "CLOSE", 0.0);
            Volume = XmlHelper.Property(description, "VOLUME", 0L);
            if (XmlHelper.Property(description, "UNREALIZED", "") != "")
                UnrealizedPnL = XmlHelper.Property(description, "UNREALIZED", 0m);
            TodayRealizedPnL = XmlHelper.Property(description, "TODAY_REALIZED", 0m);
            PreviousDayUnrealizedPnL = XmlHelper.Property(description, "PREVIOUS_DAY_UNREALIZED", 0m);
            AverageCost = XmlHelper.Property(description, "AVERAGE_COST", 0m);
            Shares = XmlHelper.Property(description, "SHARES", 0m);
            Last = XmlHelper.Property(description, "LAST", 0m);
            Bid = XmlHelper.Property(description, "BID", 0m);
            Ask = XmlHelper.Property(description, "ASK", 0m);
        }

        /// <summary>
        /// Writes the bar as attributes of <paramref name="description"/>.
        /// </summary>
        public void Save(XmlNode description)
        {
            XmlHelper.SetProperty(description, "DATE", Date);
            XmlHelper.SetProperty(description, "OPEN", Open);
            XmlHelper.SetProperty(description, "HIGH", High);
            XmlHelper.SetProperty(description, "LOW", Low);
            XmlHelper.SetProperty(description, "CLOSE", Close);
            XmlHelper.SetProperty(description, "VOLUME", Volume);
            if (UnrealizedPnL.HasValue)
                XmlHelper.SetProperty(description, "UNREALIZED", UnrealizedPnL.Value);
            XmlHelper.SetProperty(description, "TODAY_REALIZED", TodayRealizedPnL);
            XmlHelper.SetProperty(description, "PREVIOUS_DAY_UNREALIZED", PreviousDayUnrealizedPnL);
            XmlHelper.SetProperty(description, "AVERAGE_COST", AverageCost);
            XmlHelper.SetProperty(description, "SHARES", Shares);
            XmlHelper.SetProperty(description, "LAST", Last);
            XmlHelper.SetProperty(description, "BID", Bid);
            XmlHelper.SetProperty(description, "ASK", Ask);
        }
    }
}
