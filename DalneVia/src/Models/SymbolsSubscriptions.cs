/*
 * Binding list of subscriptions; each item's PropertyChanged surfaces as a ListChanged ItemChanged
 * event.
 */
using System.ComponentModel;

namespace DalneVia.Models
{
    internal class SymbolsSubscriptions : BindingList<SymbolSubscription>
    {
    }
}
