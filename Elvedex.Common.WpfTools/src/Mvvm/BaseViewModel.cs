using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Elvedex.Common.WpfTools.Attributes;

namespace Elvedex.Common.WpfTools.Mvvm
{
  /// <summary>
  /// Base of the view models: change notification, and validation by the InvalidValue,
  /// NotEmptyString and MinMaxValue attributes of the properties, which subclasses extend by
  /// overriding the indexer.
  /// </summary>
  public abstract class BaseViewModel : INotifyPropertyChanged, IDataErrorInfo
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The first broken attribute rule of the property, or an empty string when it is valid or
    /// has no such property.
    /// </summary>
    public virtual string this[string propertyName]
    {
      get
      {
        var property = string.IsNullOrEmpty(propertyName) ? null : GetType().GetProperty(propertyName);
        if (property == null || property.GetIndexParameters().Length > 0)
        {
          return string.Empty;
        }

        var value = property.GetValue(this, null);

        var invalidValue = property.GetCustomAttributes<InvalidValueAttribute>(true).FirstOrDefault(attribute => Equals(attribute.InvalidValue, value));
        if (invalidValue != null)
        {
          return invalidValue.ErrorMessage;
        }

        var notEmptyString = property.GetCustomAttribute<NotEmptyStringAttribute>(true);
        if (notEmptyString != null && string.IsNullOrEmpty(value as string))
        {
          return notEmptyString.ErrorMessage;
        }

        var minMaxValue = property.GetCustomAttribute<MinMaxValueAttribute>(true);
        if (minMaxValue != null && value != null)
        {
          var number = Convert.ToDouble(value);
          if (number < minMaxValue.Min || number > minMaxValue.Max)
          {
            return string.Format("Значение должно быть от {0} до {1}", minMaxValue.Min, minMaxValue.Max);
          }
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// The errors of all properties, one a line.
    /// </summary>
    public virtual string Error
    {
      get
      {
        return string.Join(Environment.NewLine, GetType()
          .GetProperties(BindingFlags.Public | BindingFlags.Instance)
          .Where(property => property.GetIndexParameters().Length == 0 && property.Name != nameof(Error))
          .Select(property => this[property.Name])
          .Where(error => !string.IsNullOrEmpty(error)));
      }
    }
  }
}
