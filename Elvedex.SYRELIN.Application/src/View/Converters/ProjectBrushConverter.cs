/*
 * Returns the same work-completion brush for any bound value, so the value has no effect on the
 * color; converting back returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Elvedex.SYRELIN.Application.Settings;

// ReSharper disable once CheckNamespace
namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class ProjectBrushConverter : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			return TaskColorSettings.WorkComplitionBrush; //Подсветить в любом случае
		}

		public object ConvertBack(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
