/*
 * Chooses the foreground brush for a task's real-time text. It uses the same missing-value and
 * flag checks as the initiator converter, but the lock is decided from plan and task conditions
 * instead of an initiator flag.
 */
using Elvedex.SYRELIN.Controls.Converters;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    internal class TextRealTimeForegroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var readWrite = TextBlockForegroundConverter.ReadWriteColor;
            var withAttention = TextBlockForegroundConverter.ReadColor;

            // The loop checks exactly the first three values; any later entries are not inspected.
            for (var i = 0; i < 3; i++)
            {
                if (values[i] == DependencyProperty.UnsetValue || values[i] == null)
                {
                    return readWrite;
                }
            }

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

            // Any one of three conditions gives the attention colour: the parent plan has not
            // started, the task has an outer task id, or it is read-only for approval regardless.
            var isLocked = !workVm.ParentPlan.IsStarted
                           || workVm.HasOuterTaskId
                           || workVm.IsReadOnlyApproveNoMatter;

            return isLocked ? withAttention : readWrite;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
