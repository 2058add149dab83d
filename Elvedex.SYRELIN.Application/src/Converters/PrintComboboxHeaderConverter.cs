/*
 * Joins the headers of the visible DataGrid columns into one comma-separated string. For example,
 * visible "Name" and "Date" columns plus a hidden third give "Name, Date". Null, unset or
 * non-column input gives null, and no visible columns give an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Converters
{
    internal class PrintComboboxHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return null;
            }

            var items = value as IEnumerable<DataGridColumn>;
            if (items == null)
            {
                return null;
            }

            var result = string.Empty;
            foreach (var item in items)
            {
                if (item.Visibility == Visibility.Visible)
                {
                    result += item.Header + ", ";
                }
            }

            // Removes the trailing ", " that was added after the last header.
            result = result.Length > 0 ? result.Remove(result.Length - 2) : result;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
