/*
 * Chooses the foreground brush of a description text box from an enabled flag and a work view
 * model. Missing inputs or a false flag give gray. A read-only approval state also gives gray, and
 * every other case gives black.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class DescriptionTextBoxForeGroundConverter : IMultiValueConverter
	{
		#region Implementation of IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var blackBrush = new SolidColorBrush(Colors.Black);
			var grayBrush = new SolidColorBrush(Colors.DarkGray);

			if (values[0] == DependencyProperty.UnsetValue || values[0] == null ||
				values[1] == DependencyProperty.UnsetValue || values[1] == null)
			{
				return grayBrush;
			}

			if (!(bool)values[0]) { return grayBrush; }

			var workViewModel = values[1] as WorkViewModel;

			// This check must come before the read-only check, so that a project activity stays
			// black even when IsReadOnlyApproveNoMatter is set.
			if (workViewModel.IsProjectActivity) 
				return blackBrush; //кейс одобрения просьбы о совместной работе - администратор одобряет просьбу

			if (workViewModel.IsReadOnlyApproveNoMatter) { return grayBrush; }

			return blackBrush;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
