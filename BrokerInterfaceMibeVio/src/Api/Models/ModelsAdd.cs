/*
 * Data holders for disclosure flags, portfolio margin figures, order cancellation, quote lists and
 * error details. Wrapper classes nest one request or response object under a property named after
 * its type. Nullable value properties let each field stay unset rather than default to false or
 * zero.
 */
using System.Collections.Generic;
using System.Security.Policy;
namespace BrokerInterfaceMibeVio.Api.Models
{
	public class Disclosure
	{
		public bool? ehFlag { get; set; }
		public bool? ahFlag { get; set; }
		public bool? conditionalFlag { get; set; }
		public bool? aoFlag { get; set; }
		public bool? mfFlConsent { get; set; }
		public bool? mfEoConsent { get; set; }
	}

	public class PortfolioMargin
	{
		public decimal? houseExcessEquityNew { get; set; }
		public bool? pmEligible { get; set; }
		public decimal? houseExcessEquityCurr { get; set; }
		public decimal? houseExcessEquityChange { get; set; }
	}
	public class CancelOrderRequest
	{
		// Constructor to initialize orderId
		public CancelOrderRequest(long orderId)
		{
			this.orderId = orderId;
		}
		/// <summary>
		/// Declared nullable, but the only constructor always assigns it, so a new request starts
		/// with an order id.
		/// </summary>
		public long? orderId { get; set; }
	}



	public class CancelOrderResponse
	{
		public string accountId { get; set; }
		public long? orderId { get; set; }
	}
	public class CancelOrderResponseWrapper
	{
		public CancelOrderResponse CancelOrderResponse { get; set; }
	}
	public class CancelOrderRequestWrapper
	{
		/// <summary>
		/// No parameterless constructor exists, so every wrapper is built from a request passed in.
		/// </summary>
		public CancelOrderRequest CancelOrderRequest { get; set; }

		// Constructor to initialize CancelOrderRequest
		public CancelOrderRequestWrapper(CancelOrderRequest request)
		{
			this.CancelOrderRequest = request;
		}
	}
	public class QuoteResponseWrapper
	{
		public QuoteResponse QuoteResponse { get; set; }
	}
	public class QuoteResponse
	{
		public List<QuoteData> QuoteData { get; set; }
	}


	public class Error
	{
		public string code { get; set; }
		public string message { get; set; }
	}
}
