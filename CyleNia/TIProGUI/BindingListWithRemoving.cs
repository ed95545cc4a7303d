using System.ComponentModel;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A BindingList that also tells its listeners about a removal before it happens, while the
    /// item is still at its index: BeforeRemove gets an ItemDeleted event whose NewIndex is the
    /// index of the item about to go (ListChanged only reports the index after it has gone).
    /// </summary>
    public class BindingListWithRemoving<T> : BindingList<T>
    {
        /// <summary>
        /// Raised before an item is removed; the item is still this[e.NewIndex].
        /// </summary>
        public event ListChangedEventHandler BeforeRemove;

        protected override void RemoveItem(int index)
        {
            BeforeRemove?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            base.RemoveItem(index);
        }
    }
}
