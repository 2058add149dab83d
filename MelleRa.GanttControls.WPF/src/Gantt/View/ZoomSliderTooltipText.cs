/*
 * Ignores the bound value and reads the slider passed to the constructor instead, showing its
 * position within Minimum..Maximum as a whole percent in the given culture. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Shows the zoom slider's value as a percent of its range.
    /// </summary>
    public class ZoomSliderTooltipText : IValueConverter
    {
        private readonly Slider _slider;

        public ZoomSliderTooltipText(Slider slider)
        {
            _slider = slider;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double range = _slider.Maximum - _slider.Minimum;
            // For example, Minimum 10, Maximum 110 and Value 60 give 0.5, which is shown as 50
            // percent. An empty or inverted range gives 0.
            double fraction = range > 0 ? (_slider.Value - _slider.Minimum) / range : 0.0;
            return fraction.ToString("P0", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
