/*
 * Identifies the IB platform, TWS or Gateway, and live or paper mode.
 */
namespace BrokerInterfaceIB
{
    public enum TwsConnectionType
    {
        NotSet=0,
        TwsProduction=1,
        TwsPaperTrading=2,
        IBGatewayProduction=3,
        IBGatewayPaperTrading=4
    }
}
