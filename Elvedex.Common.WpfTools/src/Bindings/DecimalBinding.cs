/*
 * Binding preset for decimal properties: the shared converter shows the value rounded to three
 * decimals as text and parses text back, setter exceptions become validation errors, and each
 * change is written at once.
 */
using System.Windows.Data;
using Elvedex.Common.WpfTools.Converters;

namespace Elvedex.Common.WpfTools.Bindings
{
  public class DecimalBinding : Binding
  {
    private static readonly InvariantDecimalToStringConverter InvariantDecimalToStringConverter;

    static DecimalBinding()
    {
      InvariantDecimalToStringConverter = new InvariantDecimalToStringConverter();
    }

    public DecimalBinding()
    {
      Initialize();
    }

    public DecimalBinding(string path)
        : base(path)
    {
      Initialize();
    }

    private void Initialize()
    {
      ValidatesOnExceptions = true;
      Converter = InvariantDecimalToStringConverter;
      // Decimal places Convert rounds to, so 1.23456m displays as 1.235.
      ConverterParameter = 3;
      UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    }
  }
}
