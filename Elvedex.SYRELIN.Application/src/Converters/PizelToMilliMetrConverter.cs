using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class PizelToMilliMetrConverter : IValueConverter
    {
        /// <summary>
        /// 96 pixels per inch divided by 25.4 mm per inch.
        /// </summary>
        public const double PixelsPerMilliMetr = 3.77952755905512;
        public const double GanttMinViewWidth = 80.0;

        public static double ConvertMmToPx(double millimetrs)
        {
            return millimetrs * PixelsPerMilliMetr;
        }

        public static double ConvertPxToMm(double pixels)
        {
            return pixels / PixelsPerMilliMetr;
        }

        /// <summary>
        /// Turns a pixel width into whole millimetres, with a lower limit of GanttMinViewWidth.
        /// Example: 400 px is 105.83 mm, which floors to 105; 200 px is 52.9 mm, which becomes 80.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an int 0 here but a double elsewhere.
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return 0;
            }

            // ширину вью-порта необходимо округлять до целых миллиметров, 
            // если этого не делать, то на ровном месте получается плавающий 0.01-0.05 px в RQ.Gantt (код в ChartControl.SizeChanged) -- от этого пляшет UI -- панель задач прокручается
            var result = Math.Floor(ConvertPxToMm((double)value));

            return result > GanttMinViewWidth ? result : GanttMinViewWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || value == null)
            {
                return 0;
            }

            // The value must be a boxed double or the cast throws.
            return ConvertMmToPx((double)value);
        }
    }
}
