/*
 * Maps a bound bool to an orange glow effect for use in bindings; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Gives a glow for a highlighted item and no effect otherwise.
    /// </summary>
    public class BoolToHighlightEffectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed false, null or any non-bool value gives null, which leaves the element with
            // no effect.
            if (!(value is bool) || !(bool)value)
                return null;

            // A new effect is made on every call. A zero shadow depth centres the shadow, so it
            // glows evenly all round.
            return new DropShadowEffect { Color = Colors.Orange, ShadowDepth = 0, BlurRadius = 8 };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
