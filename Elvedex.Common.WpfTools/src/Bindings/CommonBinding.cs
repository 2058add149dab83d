/*
 * Binding preset that writes each target change to the source, reports IDataErrorInfo errors and
 * setter exceptions as validation errors, and raises SourceUpdated.
 */
using System.Windows.Data;

namespace Elvedex.Common.WpfTools.Bindings
{
  public class CommonBinding : Binding
  {
    public CommonBinding()
    {
      Initialize();
    }

    public CommonBinding(string path)
        : base(path)
    {
      Initialize();
    }

    private void Initialize()
    {
      NotifyOnSourceUpdated = true;
      ValidatesOnDataErrors = true;
      ValidatesOnExceptions = true;
      UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    }
  }
}
