/*
 * Fixed set of named order types held as shared static instances; the protected constructor keeps
 * creation within this class and subclasses, and ToString returns the stored name.
 */
namespace EvvoTia
{
    public class TradeType
    {
        public override string ToString()
        {
            return Value;
        }
        public static readonly TradeType Market = new TradeType("Market");
        public static readonly TradeType Limit = new TradeType("Limit");
        public static readonly TradeType Stop = new TradeType("Stop");
        public static readonly TradeType StopLimit = new TradeType("StopLimit");

        public static readonly TradeType TrailingStop = new TradeType("TrailingStop");
        public static readonly TradeType Unknown = new TradeType("Unknown");

        protected TradeType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
