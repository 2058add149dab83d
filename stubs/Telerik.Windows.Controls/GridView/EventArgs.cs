// Stand-in for Telerik UI for WPF: the event arguments of the grids (Telerik.Windows.Controls and Telerik.Windows.Controls.GridView)
// with the members that 015's handlers read and set.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public delegate void SelectionChangeEventHandler(object sender, SelectionChangeEventArgs e);

    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(RoutedEvent routedEvent, object source, IList<object> removedItems, IList<object> addedItems)
            : base(routedEvent, source)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    public class GridViewDeletingEventArgs : RadRoutedEventArgs
    {
        public GridViewDeletingEventArgs(GridViewDataControl dataControl, IEnumerable<object> items)
            : base(GridViewDataControl.DeletingEvent, dataControl)
        {
            Items = items?.ToList() ?? new List<object>();
        }

        public IEnumerable<object> Items { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Carries no data in this stub, unlike Telerik's, which gives the edited Cell with its OldData
    /// and NewData.
    /// </summary>
    public class GridViewCellEditEndedEventArgs : RadRoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Carries no data here, while Telerik's also gives the Cell and Row and a Cancel flag that
    /// stops the edit.
    /// </summary>
    public class GridViewBeginningEditRoutedEventArgs : RadRoutedEventArgs
    {
    }

    public class GridViewCellValidatingEventArgs : RadRoutedEventArgs
    {
        public GridViewCell Cell { get; set; }

        /// <summary>
        /// The editor of the cell (or its value).
        /// </summary>
        public object EditingElement { get; set; }

        public bool IsValid { get; set; } = true;

        public string ErrorMessage { get; set; }
    }

    public class GridViewRowEditEndedEventArgs : RadRoutedEventArgs
    {
        public GridViewRow Row { get; set; }

        public object NewData { get; set; }
    }

    public class GridViewAddingNewEventArgs : RadRoutedEventArgs
    {
        public GridViewDataControl OwnerGridViewItemsControl { get; set; }
    }

    public class GridViewDistinctValuesLoadingEventArgs : RadRoutedEventArgs
    {
        public GridViewColumn Column { get; set; }

        public IEnumerable ItemsSource { get; set; }
    }

    public class FilterOperatorsLoadingEventArgs : RadRoutedEventArgs
    {
        public FilterOperator DefaultOperator1 { get; set; }
    }

    public class RowLoadedEventArgs : RadRoutedEventArgs
    {
        public GridViewRowItem Row { get; set; }
    }
}
