/*
 * Two field-only data holders with no methods: RiskMark puts text and two flags at a bar and
 * price, and RiskLine describes one keyed line with a tooltip.
 */
namespace EvvoTia.BrokeragePlusV2
{
	internal sealed class RiskMark
	{
		public int Bar;
		public double Price;
		public string Text;
		public bool Good;
		public bool Final;
	}

	internal sealed class RiskLine
	{
		public string Key;
		public RiskLineKind Kind;
		public double Price;
		public double Price2;
		public double Minutes;
		public string Label;
		public bool Draggable;
		public bool? Auto;
		public string Dimmed;
		public string TipTitle;
		public string TipBody;
	}
}
