/*
 * Picks the localized tooltip text for a plan-state icon according to which flags are set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Ru.SYRELIN.Localization.Properties;

using Elvedex.SYRELIN.Application.ViewModel;

// ReSharper disable once CheckNamespace
namespace Elvedex.SYRELIN.Application.View.Converters
{
	internal class PlaneStateImageToolTipConverter : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			var plState = (FilteredPlanState)value;
			// Flags are checked in priority order: Finish, then Complite, then Start or
			// OutOfDateEnd. A value with several flags gets the header of the first match, and a
			// value with none of them gets the not-defined header.
			if (plState.HasFlag(FilteredPlanState.Finish)) { return Resources.FinishHeader; }

			return plState.HasFlag(FilteredPlanState.Complite) ?
				Resources.CompleteHeader :
				plState.HasFlag(FilteredPlanState.Start) ||
				plState.HasFlag(FilteredPlanState.OutOfDateEnd) ?
					Resources.StartHeader1 :
					Resources.NotDefinedHeader;
		}

		public object ConvertBack(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
