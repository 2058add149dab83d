/*
 * Shows a double source property as editable text through a MultiBinding. With a path, the binding
 * has three children in a fixed order: a private holder's UnmodifiedValue, the source path, and
 * the holder's OriginalValue. DoubleMultiConverter rounds to three decimals. It shows the last
 * typed text again while its rounded value still equals the stored value, so text such as "2.50"
 * is not rewritten as "2.5" during typing. The parameterless constructor uses
 * CustomDoubleMultiConverter and adds no child bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.Common.WpfTools.Converters;
using Elvedex.Common.WpfTools.ValidationRules;

namespace Elvedex.Common.WpfTools.Bindings
{
  /// <summary>
  /// Per-binding holder for the last number written back (UnmodifiedValue) and the raw text it was
  /// parsed from (OriginalValue).
  /// </summary>
  internal class DoubleDependencyObject : DependencyObject
  {
    public static readonly DependencyProperty OriginalValueProperty =
      DependencyProperty.Register("OriginalValue", typeof (string), typeof (DoubleDependencyObject), new PropertyMetadata(null));

    public static readonly DependencyProperty UnmodifiedValueProperty =
      DependencyProperty.Register("UnmodifiedValue", typeof (double), typeof (DoubleDependencyObject), new PropertyMetadata(0d));

    public string OriginalValue
    {
      get { return (string) GetValue(OriginalValueProperty); }
      set { SetValue(OriginalValueProperty, value); }
    }

    public double UnmodifiedValue
    {
      get { return (double) GetValue(UnmodifiedValueProperty); }
      set { SetValue(UnmodifiedValueProperty, value); }
    }
  }

  public class ADoubleBinding : MultiBinding
  {
    private static readonly DoubleMultiConverter DoubleConverter;
    private static readonly CustomDoubleMultiConverter CustomDoubleConverter;
    /// <summary>
    /// Set only by the path constructor; it is the Source of the first and third child bindings.
    /// </summary>
    private DoubleDependencyObject _internalValuesObject;

    static ADoubleBinding()
    {
      DoubleConverter = new DoubleMultiConverter();
      CustomDoubleConverter = new CustomDoubleMultiConverter();
    }

    public ADoubleBinding()
    {
      InternalInitialize();
      Converter = CustomDoubleConverter;
    }

    public ADoubleBinding(string path)
    {
      InternalInitialize();
      Converter = DoubleConverter;
      // Number of decimal places DoubleMultiConverter rounds to before comparing and displaying.
      ConverterParameter = 3;
      _internalValuesObject = new DoubleDependencyObject();
      ValidationRules.Add(new ADoubleValidationRule());
      
      // Child order must match the converter's indexes: 0 is the stored number, 1 is the source
      // value and 2 is the stored text; reordering these Add calls breaks both directions.
      Bindings.Add(new Binding("UnmodifiedValue")
                     {
                       Source = _internalValuesObject,
                       UpdateSourceTrigger = UpdateSourceTrigger.Default
                     });

      Bindings.Add(new Binding(path)
                     {
                       ValidatesOnDataErrors = true,
                       UpdateSourceTrigger = UpdateSourceTrigger.Default,
                       NotifyOnSourceUpdated = true
                     });

      Bindings.Add(new Binding("OriginalValue")
                     {
                       Source = _internalValuesObject,
                       UpdateSourceTrigger = UpdateSourceTrigger.Default
                     });
    }

    /// <summary>
    /// PropertyChanged sends every keystroke through ConvertBack, which keeps the holder's text in
    /// step with what is typed.
    /// </summary>
    private void InternalInitialize()
    {
      ValidatesOnDataErrors = true;
      NotifyOnValidationError = true;
      UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    }
  }
}
