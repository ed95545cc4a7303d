/*
 * Alerts is 0, so an unset SourceKind reads as Alerts.
 */
namespace EvvoTia.MoneyMachine
{
    internal enum SourceKind
    {
        Alerts = 0,
        TopList = 1,
        Race = 2,
    }
}
