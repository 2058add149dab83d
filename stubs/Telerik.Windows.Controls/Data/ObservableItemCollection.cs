// Stand-in for Telerik UI for WPF: Telerik.Windows.Data.ObservableItemCollection<T>, an ObservableCollection with AddRange.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Data
{
    public class ObservableItemCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
