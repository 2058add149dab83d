/*
 * Code-behind for a print panel that feeds a PrintControlViewModel taken from DataContext. Key and
 * text filters keep the range box to digits, commas and hyphens, each text change re-parses it
 * into PageRange, and a resize handler lays the two date pickers out on one row or wraps them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.ViewModel.Printing;

namespace Elvedex.SYRELIN.Application.Controls
{
	/// <summary>
	/// Interaction logic for SyrelinPrintControl.xaml
	/// </summary>
	public partial class SyrelinPrintControl : UserControl
	{
        /// <summary>
        /// Replaced on every DataContext change; null while the context isn't a
        /// PrintControlViewModel.
        /// </summary>
        PrintControlViewModel _model;
	    private bool _flag;

		public SyrelinPrintControl()
		{
			this.InitializeComponent();
            _flag = false;
		}

	    private void ExecutePrintCommand(object sender, ExecutedRoutedEventArgs e)
	    {
	        _model.PrintCommand.Execute(null);
	        // Clearing raises TextChanged, which resets PageRange to an empty list.
	        rangeTextBox.Clear();
        }
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	    {
	        _model = this.DataContext as PrintControlViewModel;
	    }
        private void PageRangeOnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int value;
            // Digits, commas and hyphens pass; any other typed text is swallowed.
            if (e.Text != "," && e.Text != "-" && !int.TryParse(e.Text, out value))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// "1-3,5" gives pages 1, 2, 3 and 5; an empty line prints every page.
        /// </summary>
        private void PageRangeOnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_model == null)
            {
                return;
            }

            var pages = new List<int>();
            foreach (string part in rangeTextBox.Text.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] bounds = part.Split('-');
                // Only the first and last pieces count: "7" gives 7, "1-2-4" gives 1 to 4, and
                // "2-" is skipped because its empty end doesn't parse.
                if (int.TryParse(bounds[0], out int first) && int.TryParse(bounds[bounds.Length - 1], out int last))
                {
                    // "5-3" adds nothing, as the loop starts past its end.
                    for (int page = first; page <= last; page++)
                    {
                        pages.Add(page);
                    }
                }
            }
            _model.PageRange = pages;
        }

        private void PageRangeOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void DatesWrapPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RegulateDates();
        }

        private void RegulateDates()
        {
            // Both pickers share one width, and a pair's length is label plus picker plus 5. With
            // a 300 wide panel and pairs of 160 and 150, 315 exceeds 300, so the first picker's
            // right margin becomes 140 and the second pair wraps.
            DateFromDatePicker.Width = DateToDatePicker.ActualWidth;
            var lengthFrom = MainDateLabel.ActualWidth + DateFromDatePicker.ActualWidth + 5;
            var lengthTo = DateToLabel.ActualWidth + DateToDatePicker.ActualWidth + 5;
            if (lengthFrom + lengthTo + 5 > DatesWrapPanel.ActualWidth)
            {
                DateFromDatePicker.Margin = new Thickness(0, 4, DatesWrapPanel.ActualWidth - lengthFrom,4);
                DateToLabel.Margin = new Thickness(11, 0, 5, 5);
            }
            else
            {
                DateFromDatePicker.Margin = new Thickness(0, 4, 0, 4);
                DateToLabel.Margin = new Thickness(5, 0, 5, 5);
            }
        }
    }
}
