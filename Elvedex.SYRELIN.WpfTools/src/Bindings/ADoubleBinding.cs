/*
 * Builds a MultiBinding that shows a double source property as text while keeping the text the
 * user typed. The path constructor gives each binding its own DoubleDependencyObject, which holds
 * the last parsed value and its text. The parameterless constructor only sets flags and a custom
 * converter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.Common;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.WpfTools.Converters;
using Elvedex.SYRELIN.WpfTools.ValidationRules;


namespace Elvedex.SYRELIN.WpfTools.Bindings
{
	public class ADoubleBinding : MultiBinding
	{
		private static readonly DoubleMultiConverter DoubleConverter = new DoubleMultiConverter();
		private static readonly CustomDoubleMultiConverter CustomDoubleConverter = new CustomDoubleMultiConverter();
		private DoubleDependencyObject _internalValuesObject;
		public ADoubleBinding()
		{
			InternalInitialize();
			Converter = CustomDoubleConverter;
		}
		public ADoubleBinding(string path)
		{
			InternalInitialize();
			Converter = DoubleConverter;
			// Number of rounding digits passed to DoubleMultiConverter.
			ConverterParameter = 3;
			_internalValuesObject = new DoubleDependencyObject();
			ValidationRules.Add(new ADoubleValidationRule());
			// The three children are added as the indices 0, 1 and 2 that the converter reads, so
			// their order must not change.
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

		private void InternalInitialize()
		{
			ValidatesOnDataErrors = true;
			NotifyOnValidationError = true;
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
		}
	}
}
