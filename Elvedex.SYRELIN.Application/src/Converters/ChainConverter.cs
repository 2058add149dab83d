/*
 * Base for converters that can be placed in XAML as markup extensions and wrap an inner Converter.
 * Toward the target, the inner converter runs first and its output feeds the subclass's Convert.
 * On the way back, the subclass's ConvertBack runs first and its result goes to the inner
 * ConvertBack. ThisType lets a subclass name the intermediate type that is passed between the two
 * steps.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using JetBrains.Annotations;

namespace Elvedex.SYRELIN.Application.Converters
{
    [ContentProperty("Converter")]
    public abstract class ChainConverter : MarkupExtension, IValueConverter
    {
        [NotNull]
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        [NotNull]
        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

        [CanBeNull]
        public virtual Type ThisType { get { return null; } }

        [CanBeNull]
        public IValueConverter Converter { get; set; }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Converter != null)
            {
                // The inner converter is asked for ThisType when the subclass declares one,
                // otherwise for the binding's target type.
                value = Converter.Convert(value, ThisType ?? targetType, parameter, culture);
            }
            return Convert(value, targetType, parameter, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Converter == null)
            {
                return ConvertBack(value, targetType, parameter, culture);
            }

            // Only an inner ChainConverter can declare an intermediate type; with any other inner
            // converter, targetType is passed on unchanged.
            Type underlyingType = null;
            var chainConverter = Converter as ChainConverter;
            if (chainConverter != null)
            {
                underlyingType = chainConverter.ThisType;
            }

            var result = ConvertBack(value, underlyingType ?? targetType, parameter, culture);
            return Converter.ConvertBack(result, targetType, parameter, culture);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets XAML use the converter directly as the value of
            // the markup extension.
            return this;
        }
    }
}
