using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Elvedex.Common.WpfTools.Converters
{
  /// <summary>
  /// Lets XAML nest the inner converter as element content; the inner converter runs first on
  /// Convert and last on ConvertBack.
  /// </summary>
  [ContentProperty("Converter")]
  public abstract class ChainConverter : MarkupExtension, IValueConverter
  {
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

    public virtual Type ThisType => null;

    public IValueConverter Converter { get; set; }

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (Converter != null)
      {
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

      // When the inner converter is itself a chain, its ThisType is the type it consumes.
      var underlyingType = (Converter as ChainConverter)?.ThisType;
      var result = ConvertBack(value, underlyingType ?? targetType, parameter, culture);
      return Converter.ConvertBack(result, targetType, parameter, culture);
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
