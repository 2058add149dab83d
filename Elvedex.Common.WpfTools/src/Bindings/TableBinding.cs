/*
 * Binding preset that validates through IDataErrorInfo and setter exceptions, but writes to the
 * source only when the control loses focus.
 */
using System.Windows.Data;

namespace Elvedex.Common.WpfTools.Bindings
{
  public class TableBinding : Binding
  {
    public TableBinding()
    {
      Initialize();
    }

    public TableBinding(string path)
        : base(path)
    {
      Initialize();
    }

    private void Initialize()
    {
      ValidatesOnDataErrors = true;
      ValidatesOnExceptions = true;
      UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
    }
  }
}
