/*
 * Shows the dropdown of a ComboBox as a DataGrid taken from the template part "Part_DataGrid",
 * filled with the columns held in Columns each time the template is applied. Double-clicking in
 * the grid copies the grid's selected item to SelectedItem and closes the dropdown. Columns added
 * to Columns later reach the grid only when OnApplyTemplate runs again.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elvedex.Common.Controls.ComboBoxs
{
    public class ExtendedComboBox : ComboBox
    {
        private const string ElementDataGrid = "Part_DataGrid";
        
        private DataGrid _dataGrid;

        private ObservableCollection<DataGridColumn> _columns = new ObservableCollection<DataGridColumn>();
        
        static ExtendedComboBox()
        {
            var type = typeof(ExtendedComboBox);
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
            ItemsSourceProperty.OverrideMetadata(typeof(ExtendedComboBox), new FrameworkPropertyMetadata(OnItemsSourceChange));
        }

        private static void OnItemsSourceChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ObservableCollection<DataGridColumn> Columns
        {
            get { return _columns; }
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_dataGrid != null)
            {
                // A DataGridColumn can belong to only one DataGrid, so the old grid must release
                // these columns before they are added to the new one.
                _dataGrid.Columns.Clear();
            }

            _dataGrid = GetTemplateChild(ElementDataGrid) as DataGrid;

            if (_dataGrid != null)
            {
                _dataGrid.PreviewMouseDoubleClick += dataGrid_MouseDoubleClick;

                _dataGrid.Columns.Clear();
                foreach (var column in Columns)
                {
                    _dataGrid.Columns.Add(column);
                }
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectedItem = _dataGrid.SelectedItem;

            IsDropDownOpen = false;

            // Marked handled so no later handler acts on this double-click.
            e.Handled = true;
        }
    }
}
