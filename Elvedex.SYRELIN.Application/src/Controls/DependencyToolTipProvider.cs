/*
 * Builds a tool tip for a Gantt dependency link, ignoring the bound value and reading the
 * dependency model from the view passed as converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;

namespace Elvedex.SYRELIN.Application.Controls
{
    public class DependencyToolTipProvider : IValueConverter
    {
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            // Null when the parameter isn't an IDependencyView or its data source isn't an
            // IActivityDependency.
            var model = (param as IDependencyView)?.DataSource as IActivityDependency;
            if (model == null)
            {
                return null;
            }

            return new DependencyToolTip { Model = model };
        }

        public object ConvertBack(object value, Type targetType, object param, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
