/*
 * Binding preset for double properties that shows the value rounded to three decimals as text and
 * writes each change at once. ValidatesOnDoubleTypeError adds or removes a set of three rules:
 * exception, data-error and DoubleValidationRule. The constructors switch it on, so the rules are
 * present by default.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.Common.WpfTools.Converters;
using Elvedex.Common.WpfTools.ValidationRules;

namespace Elvedex.Common.WpfTools.Bindings
{
  public class DoubleBinding : Binding
  {
    private static readonly InvariantDoubleToStringConverter InvariantDoubleToStringConverter;
    private bool _validatesOnDoubleTypeError;


    static DoubleBinding()
    {
      InvariantDoubleToStringConverter = new InvariantDoubleToStringConverter();
    }

    public DoubleBinding()
    {
      InternalInitialize();
    }

    public DoubleBinding(string path)
        : base(path)
    {
      InternalInitialize();
    }

    /// <summary>
    /// Each true assignment appends new instances of the three rules; false removes every rule of
    /// those three types, including ones added from XAML.
    /// </summary>
    public bool ValidatesOnDoubleTypeError
    {
      get { return _validatesOnDoubleTypeError; }
      set
      {
        _validatesOnDoubleTypeError = value;

        if (value)
        {
          AddValidationRules();
        }
        else
        {
          RemoveValidationRules();
        }
      }
    }

    private void AddValidationRules()
    {
      // ValidatesOnTargetUpdated also runs the rule when the source value reaches the control, so
      // an invalid value is flagged when it is first shown.
      ValidationRules.Add(new ExceptionValidationRule {ValidatesOnTargetUpdated = true});
      ValidationRules.Add(new DataErrorValidationRule {ValidatesOnTargetUpdated = true});
      ValidationRules.Add(new DoubleValidationRule {ValidatesOnTargetUpdated = true});
    }

    private void RemoveValidationRules()
    {
      // ToArray takes a snapshot first, because removing items from ValidationRules while
      // enumerating it directly would throw.
      foreach (ValidationRule rule in ValidationRules
        .Where(rule => rule is ExceptionValidationRule || rule is DataErrorValidationRule || rule is DoubleValidationRule)
        .ToArray())
      {
        ValidationRules.Remove(rule);
      }
    }

    private void InternalInitialize()
    {
      NotifyOnValidationError = true;
      Converter = InvariantDoubleToStringConverter;
      ConverterParameter = 3;
      UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      // Set through the property rather than the field, so that its setter adds the three rules.
      ValidatesOnDoubleTypeError = true;
    }
  }
}
