/*
 * Binding preset for int properties that updates the source on each change and validates through
 * exceptions, IDataErrorInfo and an IntValidationRule.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.WpfTools.ValidationRules;


namespace Elvedex.SYRELIN.WpfTools.Bindings
{
	/// <summary>
	/// Биндинг для int, конвертирует тип данных в строку или же обратно.
	/// </summary>
	public class IntBinding : Binding
	{
		/// <summary>
		/// One rule instance is shared by every IntBinding, so it must hold no per-binding state.
		/// </summary>
		private static readonly IntValidationRule IntValidationRule = new IntValidationRule();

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
			ValidationRules.Add(new ExceptionValidationRule { ValidatesOnTargetUpdated = true });
			ValidationRules.Add(new DataErrorValidationRule { ValidatesOnTargetUpdated = true });
			ValidationRules.Add(IntValidationRule);
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
		}
	}
}
