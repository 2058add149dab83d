using System.Windows.Controls;

namespace Elvedex.Common.Controls.FilteredDataGrid
{
    /// <summary>
    /// A column given by hand in FilteredDataGrid.CustomColumns: the property it shows, and its
    /// header, format, width and filter.
    /// </summary>
    public class FiltredColumn
    {
        public string Property { get; set; }

        /// <summary>
        /// Without a header the property's display name is shown.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Without a format numbers are shown with two decimals.
        /// </summary>
        public string FormatString { get; set; }

        public DataGridLength Width { get; set; } = DataGridLength.Auto;

        public bool UseFilter { get; set; }
    }
}
