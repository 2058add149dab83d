/*
 * Subclass of the framework ObservableCollection that adds AddRange. Each item goes through Add,
 * so one change event is raised per item rather than one for the whole batch.
 */
using System.Collections.Generic;

namespace Elvedex.Common.Collection
{
    /// <summary>
    /// ObservableCollection, в которую можно добавить сразу несколько элементов.
    /// </summary>
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// An empty sequence adds nothing and raises no event; a null sequence throws when the
        /// foreach starts.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }
    }
}
