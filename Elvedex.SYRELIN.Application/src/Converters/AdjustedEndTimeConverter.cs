using System;
using System.Globalization;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// Класс предназначен для корректировки времени окончания
    /// в строках начала и окончания на вкладках общее и расписание окна свойств работы
    /// </summary>
    public class AdjustedEndTimeConverter : IValueConverter
    {
        /// <summary>
        /// Holds the last bound view model, so that ConvertBack can write the edited time back to
        /// it.
        /// </summary>
        private EndTimeViewModel _converterStruct;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var conv = value as EndTimeViewModel;
            if (conv != null)
            {
                _converterStruct = conv;
                var end = conv.Time;
                // A midnight end with positive effort is moved back by one tick, so the end shows
                // as the previous day. Zero effort keeps midnight.
                if (end.TimeOfDay.Ticks==0 && end!=DateTime.MinValue && conv.Effort>0)
                {
                    end -= TimeSpan.FromTicks(1);
                }
                return end;
            }
            else return DateTime.MinValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_converterStruct != null && value is DateTime)
            {
                var end = (DateTime) value;
                // A selected day with positive effort ends at midnight of the following day.
                if (end.TimeOfDay.Ticks==0 && end!=DateTime.MinValue && _converterStruct.Effort>0)
                {
                    end = end.AddDays(1);
                }
                _converterStruct.Time = end;
            }
                // Returns null if Convert has never seen an EndTimeViewModel.
                return _converterStruct;
        }
    }
}
