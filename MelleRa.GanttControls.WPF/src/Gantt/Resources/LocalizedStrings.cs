/*
 * Looks up display strings by name, letting values registered at run time take precedence over the
 * resource entries for StringLibrary.Culture, and exposes the same lookup to WPF bindings through
 * a converter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;

namespace MelleRa.Windows.Controls.Gantt.Resources
{
  public class LocalizedStrings
  {
      static private Dictionary<string, string> _userDict;
      static private StringLibrary resource1;
      static LocalizedStrings()
      {
          resource1 = new StringLibrary();
          _userDict = new Dictionary<string, string>(); 
      }

      public static string GetLocalizedString(string name)
      {
          // A run-time override always wins; when there is none, the resource manager returns null
          // for a name it does not know.
          if (LocalizedStrings._userDict.ContainsKey(name))
          {
              return LocalizedStrings._userDict[name];
          }
          else
          {
              return StringLibrary.ResourceManager.GetString(name, StringLibrary.Culture);
          }
      }

      public static void OverrideLocalizedString(string name, string value)
      {
          // A null value deletes the override, so the resource text is used again.
          if (value == null)
          {
              _userDict.Remove(name);
          }
          else
          {
              _userDict[name] = value;
          }
      }
  }

  public class LocalizedStringProvider : IValueConverter
  {
      #region IValueConverter Members
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
          // The bound value is ignored; the resource key comes from ConverterParameter.
          return LocalizedStrings.GetLocalizedString((string)parameter);
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
          throw new NotImplementedException();
      }
      #endregion  

  }
}
