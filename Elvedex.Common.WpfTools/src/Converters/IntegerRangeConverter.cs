/*
 * Type converter for int properties edited through a type-descriptor context. It parses text with
 * three cultures in turn, then checks the result against the property's MinMaxValueAttribute.
 * Failure at either step throws an ApplicationException with a user-facing Russian message.
 * GetErrorValidDescription builds the range message from the property's display name, description
 * and bounds.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Elvedex.Common.WpfTools.Attributes;

namespace Elvedex.Common.WpfTools.Converters
{
  public class IntegerRangeConverter : Int32Converter
  {
    public static string GetErrorValidDescription(PropertyInfo prop)
    {
      // Needs at least one MinMaxValueAttribute on the property and uses only the first; without
      // one, range[0] throws.
      var range = (MinMaxValueAttribute[]) prop.GetCustomAttributes(typeof (MinMaxValueAttribute), true);
      var dispalyName = (DisplayNameAttribute[]) prop.GetCustomAttributes(typeof (DisplayNameAttribute), true);
      var description = (DescriptionAttribute[]) prop.GetCustomAttributes(typeof (DescriptionAttribute), true);
      // Falls back to the property's own name when it has no DisplayName; the description, if any,
      // is appended in parentheses.
      string dispalyNameValue = dispalyName.Length > 0 ? dispalyName[0].DisplayName : prop.Name;
      string addDescription = description.Length > 0 ? " (" + description[0].Description + ")" : string.Empty;
      return string.Format("Значение поля \"{0}\"{1} должно лежать в диапазоне от {2} до {3}", dispalyNameValue, addDescription, range[0].Min, range[0].Max);
    }


    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
                                       object value)
    {
      int tmp;
      var strValue = (string) value;

      // Float style allows surrounding spaces, a sign, a decimal point and an exponent. Cultures
      // are tried in order: current, then invariant, then Russian, and the first success wins.
      if (!int.TryParse(strValue, NumberStyles.Float, CultureInfo.CurrentCulture, out tmp)
          && !int.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmp)
          && !int.TryParse(strValue, NumberStyles.Float, CultureInfo.CreateSpecificCulture("ru-Ru"), out tmp))
      {
        throw new ApplicationException("Введенное значение не может быть преобразовано к формату целого числа");
      }

      // Requires a context with Instance and PropertyDescriptor; the property is looked up by name
      // on the instance's runtime type.
      PropertyInfo prop = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name);
      var range = (MinMaxValueAttribute[]) prop.GetCustomAttributes(typeof (MinMaxValueAttribute), true);

      // Bounds are inclusive: with Min 1 and Max 10, 10 passes and 11 throws. With no attribute,
      // any int is accepted.
      if (range.Length > 0 && (tmp < range[0].Min || tmp > range[0].Max))
      {
        throw new ApplicationException(string.Format(GetErrorValidDescription(prop)));
      }
      return tmp;
    }
  }
}
