/*
 * Returns the border thickness of a task cell: either Thickness(1) on all sides or a narrow
 * border. It follows the same branches as the background converter. Missing inputs or an invalid
 * current cell give narrow, and a completed task gives the full border. Otherwise
 * Helper.GetOldValue decides, with true giving narrow.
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
    class DataGridTaskBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var thick = new Thickness(1.0);
            // The narrow border has 0 on left and top and 1 on right and bottom, so only the right
            // and bottom edges are drawn.
            var narrow = new Thickness(0 ,0 , 1.0, 1.0);

            if (values[0] == DependencyProperty.UnsetValue || values[0] == null ||
                values[1] == DependencyProperty.UnsetValue || values[1] == null ||
                values[2] == DependencyProperty.UnsetValue || values[2] == null)
                return narrow;
            
            var currentCell = ((GanttTable)values[0]).CurrentCell;

            if (currentCell.IsValid == false) return narrow;

            var completed = (bool)values[1];
            var activity = (WorkViewModel)values[2];
            var state = activity.ParentPlan.State;
            

            if (completed) return thick;

            // The column comes from the table's current cell, and the state from the activity's
            // parent plan.
            if (Helper.GetOldValue(activity, currentCell.Column, state)) return narrow;
            return thick;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
