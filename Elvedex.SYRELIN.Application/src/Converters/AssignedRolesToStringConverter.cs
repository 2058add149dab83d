/*
 * Shows a list of roles as their names joined by comma and space, so roles named A and B become
 * "A, B" and an empty list becomes an empty string. The conversion is one-way: ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;

namespace Elvedex.SYRELIN.Application.Converters
{
    [ValueConversion(typeof (IEnumerable<RoleViewModel>), typeof (string))]
    public class AssignedRolesToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var roles = (IEnumerable<RoleViewModel>) value;
            return string.Join(", ", roles.Select(role => role.Name));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
