using System;
using System.Globalization;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI.LimitAlerts
{
    /// <summary>
    /// One price alert kept on the server: a symbol, a price and a direction. A long alert goes off
    /// when the symbol's price rises to the price or above it, a short one when it falls to the price
    /// or below it. The server then marks it TRIGGERED, with the time and the price it saw.
    /// <para>On the wire: a LIMIT_ALERT element with id, symbol, price, long ("1" or "0"), status
    /// ("WORKING" or "TRIGGERED"), triggered (time_t, when triggered), current_price and strategy.</para>
    /// </summary>
    public class LimitAlert
    {
        public const string WORKING = "WORKING";
        public const string TRIGGERED = "TRIGGERED";

        /// <summary>The server's id of the alert.</summary>
        public string Id { get; set; } = "";

        public string Symbol { get; set; } = "";

        /// <summary>The price the alert waits for.</summary>
        public double Price { get; set; }

        /// <summary>True: the alert waits for the price to rise to Price; false: to fall to it.</summary>
        public bool IsLong { get; set; }

        /// <summary>WORKING while the alert waits, TRIGGERED once it went off.</summary>
        public string Status { get; set; } = WORKING;

        /// <summary>When the alert went off (local time); null while it waits.</summary>
        public DateTime? Triggered { get; set; }

        /// <summary>The price when the alert went off; null while it waits.</summary>
        public double? CurrentPrice { get; set; }

        /// <summary>
        /// The Money Machine strategy that may enter on this alert: a rule's name, ONLY_LONG or
        /// ONLY_SHORT; "" for none.
        /// </summary>
        public string MoneyMachineStrategy { get; set; } = "";

        /// <summary>An alert from its LIMIT_ALERT element.</summary>
        public static LimitAlert FromXml(XmlNode node)
        {
            LimitAlert alert = new LimitAlert
            {
                Id = node.Property("id", ""),
                Symbol = node.Property("symbol", ""),
                Price = node.Property("price", 0.0),
                IsLong = node.Property("long", "1") == "1",
                Status = node.Property("status", WORKING),
                MoneyMachineStrategy = node.Property("strategy", ""),
            };
            long triggered;
            if (long.TryParse(node.Property("triggered", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out triggered))
                alert.Triggered = DateTimeOffset.FromUnixTimeSeconds(triggered).LocalDateTime;
            double currentPrice;
            if (double.TryParse(node.Property("current_price", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out currentPrice))
                alert.CurrentPrice = currentPrice;
            return alert;
        }
    }
}
