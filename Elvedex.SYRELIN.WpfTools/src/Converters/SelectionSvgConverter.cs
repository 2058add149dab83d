using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	// отображение служебных Path в редакторе
	public class SelectionSvgConverter : IMultiValueConverter
	{
		/// <summary>
		/// Преобразование Path элемента в его строковое представление
		/// </summary>
		/// <param name="values">
		/// 0 параметр - IsActive - активный ли сейчас элемент
		/// 1 параметр - IsSelected - выделенный ли сейчас элемент.<para></para>
		/// 2 параметр - SvgPath - обычный Path элемента в системе.<para></para>
		/// 3 параметр - AnchorSvgPath - служебный Path с якорями элемента.<para></para>
		/// 4 параметр - IsLocked - если false, то привязка не работает. Передается параметром UniversalBinding(BreadCrumbViewModel.Items).<para></para>
		/// </param>
		/// <param name="targetType"></param>
		/// <param name="parameter">Дополнительный параметр конвертера</param>
		/// <param name="culture"></param>
		/// <returns>Возвращаемое string Path значение для элемента</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// All of the first four values must be present. A missing, null or unset one gives
			// null rather than a path.
			if (values.Length < 4
				|| values[0] == DependencyProperty.UnsetValue
				|| values[0] == null
				|| values[1] == DependencyProperty.UnsetValue
				|| values[1] == null
				|| values[2] == DependencyProperty.UnsetValue
				|| values[2] == null
				|| values[3] == DependencyProperty.UnsetValue
				|| values[3] == null) return null;

			// A missing, null or unset fifth value counts as locked, so the converter still works
			// with four bindings.
			var isLocked = values.Length < 5
				|| values[4] == DependencyProperty.UnsetValue
				|| values[4] == null
				|| (bool)values[4];

			// Values 0, 1 and 4 must be bools and 2 and 3 strings, or these casts throw.
			var isActive = (bool)values[0];
			var isSelected = (bool)values[1];
			var svgPath = (string)values[2];
			var anchorSvgPath = (string)values[3];
			// The ordinary path is shown only when locked and the element is active or selected.
			// Every other case shows the anchor path.
			return isLocked && (isActive || isSelected)
				? svgPath
				: anchorSvgPath;
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
