/*
 * Builds the tool tip for a Gantt activity from the data source behind the IActivityView passed as
 * converter parameter, ignoring the bound value.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.Controls
{
    public class WorkToolTipProvider : IValueConverter
    {
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            var model = (param as IActivityView)?.Activity?.GetDataSource();
            if (model == null)
            {
                // When the parameter, its activity or the data source is missing, an empty 100 by
                // 100 Grid is returned rather than null.
                return new Grid { Width = 100, Height = 100 };
            }

            return new WorkToolTip { Model = model };
        }

        public object ConvertBack(object value, Type targetType, object param, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
