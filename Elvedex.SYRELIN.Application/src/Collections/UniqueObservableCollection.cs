/*
 * Blocks duplicates by overriding both insertion points of ObservableCollection. Contains and
 * IndexOf use the element's default equality.
 */
using System.Collections.ObjectModel;

namespace Elvedex.SYRELIN.Common.Collections
{
    /// <summary>
    /// ObservableCollection без повторов: элемент, равный уже имеющемуся, не добавляется.
    /// </summary>
    public class UniqueObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
            {
                return;
            }

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            int existing = IndexOf(item);
            // Putting an item back into its own slot is allowed; putting in an item held at
            // another index is silently ignored.
            if (existing >= 0 && existing != index)
            {
                return;
            }

            base.SetItem(index, item);
        }
    }
}
