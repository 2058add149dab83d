using System.Collections.ObjectModel;

namespace Elvedex.Common.Controls.FilteredDataGrid
{
    /// <summary>
    /// The columns given by hand in FilteredDataGrid.CustomColumns, in their order.
    /// </summary>
    public class FilterColumnsCollection : ObservableCollection<FiltredColumn>
    {
    }
}
