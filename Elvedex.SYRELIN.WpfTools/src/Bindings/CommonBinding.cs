/*
 * Binding preset that validates through IDataErrorInfo and exceptions, pushes to the source on
 * every property change and raises SourceUpdated.
 */
using System.Windows.Data;


namespace Elvedex.SYRELIN.WpfTools.Bindings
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
