/*
 * Picks one of two border brushes supplied by the binding. values[0] is used only for an
 * uncompleted task whose GetOldValue check on the current column is false. values[1] is used in
 * every other case once both brushes exist. If either brush is null or unset, it returns
 * DependencyProperty.UnsetValue, so WPF falls back to the binding's fallback value.
 */
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using MelleRa.Windows.Controls.Gantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class DataGridTaskBorderBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == null || values[0] == DependencyProperty.UnsetValue
                || values[1] == null || values[1] == DependencyProperty.UnsetValue)
                return DependencyProperty.UnsetValue;
            // The next three slots hold the GanttTable, the completed flag and the WorkViewModel,
            // in the same order as the other task converters. Any of them missing yields
            // values[1], the same result as a completed task.
            if (values[2] == null || values[2] == DependencyProperty.UnsetValue 
                || values[3] == null || values[3] == DependencyProperty.UnsetValue
                || values[4] == null || values[4] == DependencyProperty.UnsetValue)
                return values[1];
            
            var currentCell = ((GanttTable)values[2]).CurrentCell;

            if (currentCell.IsValid == false) return values[1];

            if((bool)values[3]) 
                return values[1];

            var activity = (WorkViewModel)values[4];

            // The plan state comes from the activity's parent plan.
            if (Helper.GetOldValue(activity, currentCell.Column, activity.ParentPlan.State))
                return values[1];

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
