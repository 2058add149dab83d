/*
 * Binding preset for int properties: it adds exception, data-error and IntValidationRule checks,
 * with the first two also run when the source updates the target, and it writes each change at
 * once.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.Common.WpfTools.ValidationRules;

namespace Elvedex.Common.WpfTools.Bindings
{
  public class IntBinding : Binding
  {
    /// <summary>
    /// One rule instance created in the static constructor and shared by every IntBinding.
    /// </summary>
    private static readonly IntValidationRule IntValidationRule;


    static IntBinding()
    {
      IntValidationRule = new IntValidationRule();
    }

    public IntBinding()
    {
      IntirnalInitialize();
    }

    public IntBinding(string path)
        : base(path)
    {
      IntirnalInitialize();
    }

    private void IntirnalInitialize()
    {
      ValidatesOnExceptions = true;
      ValidationRules.Add(new ExceptionValidationRule {ValidatesOnTargetUpdated = true});
      ValidationRules.Add(new DataErrorValidationRule {ValidatesOnTargetUpdated = true});
      ValidationRules.Add(IntValidationRule);
      UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    }
  }
}
