/*
 * Value converter that yields true when a TreeViewItem's container is the last one in its parent
 * ItemsControl.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Конвертер позволяющий узнать является ли данный TreeViewItem последним в коллекции или нет.
    /// </summary>
    public class TreeViewItemIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            var item = (TreeViewItem)value;
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
            // Compares the generator index with Items.Count - 1; for example, with 4 items only
            // index 3 gives true.
            return itemsControl.ItemContainerGenerator.IndexFromContainer(item) == itemsControl.Items.Count - 1;
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotImplementedException();
        }
    }
}
