/*
 * Maps a ReadWritePermissionValue or AccessDenyPermissionValue to an icon name for display. Deny
 * gives the same name in both enums, and Read has its own icon. The conversion is one-way:
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.SYRELIN.Data.Models.Permissions;

namespace Elvedex.SYRELIN.Application.Converters
{
    [ValueConversion(typeof(Enum), typeof(string))]
    public class PermissionValueToIconNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ReadWritePermissionValue)
            {
                switch ((ReadWritePermissionValue)value)
                {
                    case ReadWritePermissionValue.Deny:
                        // The full level of either enum (ReadWrite, Access) shows the Edit icon.
                        return "Deny";
                    case ReadWritePermissionValue.Read:
                        return "Read";
                    case ReadWritePermissionValue.ReadWrite:
                        return "Edit";
                }
            }

            if (value is AccessDenyPermissionValue)
            {
                switch ((AccessDenyPermissionValue)value)
                {
                    case AccessDenyPermissionValue.Deny:
                        return "Deny";
                    case AccessDenyPermissionValue.Access:
                        return "Edit";
                }
            }

            // Null, another type or an enum value not listed above returns
            // DependencyProperty.UnsetValue, so the binding uses its fallback value or the
            // property default instead of a name.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
