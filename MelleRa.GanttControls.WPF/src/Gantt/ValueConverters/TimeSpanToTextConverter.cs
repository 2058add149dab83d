using MelleRa.Windows.Controls.Gantt.Utils;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
	/// <summary>
	///Formats a TimeSpan as hour minute and seconds. 
	///Values of less than a minute are formated using milliseconds
	///Setting the 'ZeroAsEmpty' true will result in replacing any zero span values with
	///an empty string.
	/// </summary>
	public class TimeSpanToTextConverter : IValueConverter
	{
		/// <summary>
		/// When true, a zero span shows as an empty string instead of a zero duration.
		/// </summary>
		public bool ZeroAsEmpty
		{
			get;
			set;
		}

		public bool UseRoundToOptions
		{
			get;
			set;
		}

		public TimeSpanToTextConverter()
		{
			this.ZeroAsEmpty = false;
			this.UseRoundToOptions = true;
		}

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			TimeSpan ts = (TimeSpan)value;
			// Unboxing throws if the bound value is not a TimeSpan.
			if (ts.Ticks == 0 && this.ZeroAsEmpty)
			{
				return string.Empty;
			}
			if (this.UseRoundToOptions)
			{
                return ToStringType.FromTimeSpan(ts, RoundToOptions.None);
			}
			else
			{
				return ts.ToString();
			}
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
