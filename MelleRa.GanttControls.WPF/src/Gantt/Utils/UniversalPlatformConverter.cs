/*
 * One-way converter that ignores the bound value and returns an element of the converter
 * parameter, typed by the binding's target type. Convert finds the private generic GetParameter by
 * reflection, closes it over targetType and invokes it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class UniversalPlatformConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetType().GetMethod("GetParameter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(object) }, null)
                .MakeGenericMethod(targetType)
                .Invoke(this, new object[] { parameter });
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When parameter is an array of T it returns the element at index 1, so a two-element
        /// array yields its second item. Any other parameter, including null, gives default(T).
        /// </summary>
        private T GetParameter<T>(object parameter)
        {
            T[] parameters = parameter as T[];
            if (parameters != null)
            {
                return parameters[1];
            }
            return default(T);
        }
    }
}
