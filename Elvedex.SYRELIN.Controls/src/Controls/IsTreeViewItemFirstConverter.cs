/*
 * Value converter for bindings on a TreeViewItem that yields true when its container holds index 0
 * among its parent's generated containers.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Конвертер позволяющий узнать является ли данный TreeViewItem первым в коллекции или нет.
    /// </summary>
    public class IsTreeViewItemFirstConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            // The bound value must be a TreeViewItem; anything else makes the cast throw.
            var item = (TreeViewItem)value;
            return ItemsControl.ItemsControlFromItemContainer(item).ItemContainerGenerator.
                        IndexFromContainer(item) == 0;
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
