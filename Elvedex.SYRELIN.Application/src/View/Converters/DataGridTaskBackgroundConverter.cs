/*
 * Chooses the background brush of a task cell in a GanttTable. Any missing binding, or an invalid
 * current cell, gives transparent. A completed task always gets white. Otherwise
 * Helper.GetOldValue, checked for the current column and the parent plan's state, decides: true
 * gives transparent and false gives white.
 */
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.ViewModel;
using MelleRa.Windows.Controls.Gantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    class DataGridTaskBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var white = new SolidColorBrush(Colors.White);
            var transparent = new SolidColorBrush(Colors.Transparent);

            // The inputs are, in order, the GanttTable, a completed flag and the WorkViewModel.
            // Null or DependencyProperty.UnsetValue in any slot falls back to transparent before
            // any cast runs.
            if (values[0] == DependencyProperty.UnsetValue || values[0] == null ||
                values[1] == DependencyProperty.UnsetValue || values[1] == null ||
                values[2] == DependencyProperty.UnsetValue || values[2] == null)
                return transparent;
            // The column passed to GetOldValue comes from the table's current cell, not from the
            // cell that carries this binding.
            var currentCell = ((GanttTable)values[0]).CurrentCell;

            if (currentCell.IsValid == false) return transparent;

            var completed = (bool)values[1];
            var activity = (WorkViewModel)values[2];
            var state = activity.ParentPlan.State;
            

            if (completed) return white;

            if (Helper.GetOldValue(activity, currentCell.Column, state)) return transparent;
            return white;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
