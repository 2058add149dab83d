using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
	/// <summary>
	/// Converts the task item (header or bar) height to the margin used in header presenter and bar.
	/// Do not use independently
	/// </summary>
	/// <seealso cref="System.Windows.Data.IValueConverter" />
	internal class TaskItemHeightToResolvedBarMarginConverter : IValueConverter
	{
		private GanttTaskItemBar _bar;

		/// <summary>
		/// Computes the vertical margin that centres an item of the bound height inside the bar.
		/// </summary>
		public TaskItemHeightToResolvedBarMarginConverter(GanttTaskItemBar bar)
		{
			_bar = bar;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double h = (double)value;
			// Items taller than the bar minus both fixed margins get equal margins from the
			// remaining space, e.g. bar 30, item 28 gives 1 each. Items taller than the bar get
			// negative margins.
			if (_bar.Height - (GanttTaskItemBar.MarginForBars * 2) < h)
			{
				double diff = _bar.Height - (h);
				return new Thickness(0.0, diff/2.0, 0.0, diff/2.0);
			}
			else
			{
				return new Thickness(0.0, GanttTaskItemBar.MarginForBars, 0.0, GanttTaskItemBar.MarginForBars);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
