/*
 * Binding preset that validates through IDataErrorInfo and exceptions but pushes to the source
 * only on LostFocus, not on every change.
 */
using System.Windows.Data;


namespace Elvedex.SYRELIN.WpfTools.Bindings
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
