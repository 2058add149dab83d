/*
 * Chooses the foreground brush for a task's initiator field from three bound values: two flags and
 * a work view model. The read-write colour is returned when any value is missing, when the first
 * flag is true, for project activities, and when the initiator is not read-only. The attention
 * colour is returned when the second flag is false or when the initiator is read-only.
 */
using Elvedex.SYRELIN.Controls.Converters;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    internal class TaskIniciatorForegroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var readWrite = TextBlockForegroundConverter.ReadWriteColor;
            var withAttention = TextBlockForegroundConverter.ReadColor;

            // Unset or null inputs fall back to the read-write colour before any cast is
            // attempted.
            if (values[0] == DependencyProperty.UnsetValue || values[0] == null ||
                    values[1] == DependencyProperty.UnsetValue || values[1] == null ||
                        values[2] == DependencyProperty.UnsetValue || values[2] == null)
            {
                return readWrite;
            }

            // The first flag is checked before the second, so a true first flag wins even when the
            // second is false.
            if ((bool)values[0])
            {
                return readWrite;
            }

            if (!(bool)values[1])
            {
                return withAttention;
            }

            var workVm = values[2] as WorkViewModel;

            if (workVm.IsProjectActivity)
            {
                return readWrite;
            }

            if (workVm.IsIniciatorReadOnly)
            {
                return withAttention;                
            }

            //Пока так, если человека можно искать по возможной роли, то он может менять.
            return readWrite;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
