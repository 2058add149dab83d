/*
 * Wraps the ShiftAndConnectionTracker passed as converter parameter in a new WorkMovingPopup,
 * ignoring the bound value; conversion back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;
using Elvedex.SYRELIN.Application.Controls;


namespace Elvedex.SYRELIN.Application.Controls
{
    public class WorkMovingPopupProvider : IValueConverter
    {
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            var model = param as ShiftAndConnectionTracker;
            // A parameter of any other type, or null, gives null, so no popup is built.
            if (model == null)
            {
                return null;
            }

            return new WorkMovingPopup { Model = model };
        }

        public object ConvertBack(object value, Type targetType, object param, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
