/*
 * Keeps one DateTime in step, in both directions, with a DatePicker for the day and a TextBox for
 * the time. The _updating flag stops each direction from feeding back into the other. The parts
 * are written only when the property changes, so the default DateTime.MinValue leaves them empty
 * until a value arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// Edits a date and a time of day: the date in a DatePicker, the time as text.
    /// </summary>
    public class DateTimePicker : StackPanel
    {
        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register("SelectedDateTime", typeof(DateTime), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedDateTimeChanged));

        private readonly DatePicker _datePicker = new DatePicker();
        private readonly TextBox _timeBox = new TextBox { MinWidth = 40 };
        private bool _updating;

        public DateTimePicker()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(_datePicker);
            Children.Add(_timeBox);
            _datePicker.SelectedDateChanged += (s, e) => UpdateFromParts();
            _timeBox.LostFocus += (s, e) => UpdateFromParts();
        }

        public DateTime SelectedDateTime
        {
            get { return (DateTime)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        private static void SelectedDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            if (picker._updating)
                return;

            picker._updating = true;
            var value = (DateTime)e.NewValue;
            picker._datePicker.SelectedDate = value.Date;
            // Shows the time as hh:mm, so 14:05:30 appears as 14:05, and a later write back from
            // this text has zero seconds.
            picker._timeBox.Text = value.TimeOfDay.ToString(@"hh\:mm");
            picker._updating = false;
        }

        private void UpdateFromParts()
        {
            if (_updating || !_datePicker.SelectedDate.HasValue)
                return;

            TimeSpan time;
            // Text that does not parse, such as abc, keeps the current time of day. The text box
            // is not rewritten here, because the change callback returns early while _updating is
            // set.
            if (!TimeSpan.TryParse(_timeBox.Text, out time))
                time = SelectedDateTime.TimeOfDay;

            _updating = true;
            SelectedDateTime = _datePicker.SelectedDate.Value.Date + time;
            _updating = false;
        }
    }
}
