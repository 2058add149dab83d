/*
 * Keeps seven weekday toggle switches and an IsValid flag in step with a list of WorkingDay
 * entries, and turns clicks on a switch into an hours value on its paired up-down control.
 * Assigning WorkingDays, clicking a switch or changing an hours value all end in UpdateState.
 * UpdateState reads the list, sets each switch and then runs Validate. The IsStateUpdating flag is
 * shared between UpdateState and the click handler, so switches set in code are not handled as
 * user clicks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Elvedex.SYRELIN.Controls.Controls;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Xceed.Wpf.Toolkit.Primitives;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Interaction logic for WorkingDayControl.xaml
    /// </summary>
    public partial class WorkingDayControl : UserControl
    {
        #region SYRELIN dependency property

        /// <summary>
        /// Only assigning a different list runs OnPropertyChangedCallback; adding, removing or
        /// editing entries inside the current list does not refresh the switches by itself.
        /// </summary>
        public static readonly DependencyProperty WorkingDaysProperty =
            DependencyProperty.Register("WorkingDays", typeof(List<WorkingDay>), typeof(WorkingDayControl), new PropertyMetadata(new List<WorkingDay>(), OnPropertyChangedCallback));

        public List<WorkingDay> WorkingDays
        {
            get { return (List<WorkingDay>)GetValue(WorkingDaysProperty); }
            set { SetValue(WorkingDaysProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so IsValid stays false until Validate first runs.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(WorkingDayControl));

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WorkingDayControl)?.UpdateState();
        }

        #endregion

        /// <summary>
        /// True only while UpdateState is assigning IsChecked values, so ToggleButtonChecked can
        /// tell them apart from real clicks.
        /// </summary>
        private bool IsStateUpdating;

        public WorkingDayControl()
        {
            InitializeComponent();

            MondayToggleButton.Checked += ToggleButtonChecked;
            MondayToggleButton.Unchecked += ToggleButtonChecked;

            TuesdayToggleButton.Checked += ToggleButtonChecked;
            TuesdayToggleButton.Unchecked += ToggleButtonChecked;

            WednesdayToggleButton.Checked += ToggleButtonChecked;
            WednesdayToggleButton.Unchecked += ToggleButtonChecked;
            
            ThursdayToggleButton.Checked += ToggleButtonChecked;
            ThursdayToggleButton.Unchecked += ToggleButtonChecked;

            FridayToggleButton.Checked += ToggleButtonChecked;
            FridayToggleButton.Unchecked += ToggleButtonChecked;

            SaturdayToggleButton.Checked += ToggleButtonChecked;
            SaturdayToggleButton.Unchecked += ToggleButtonChecked;

            SundayToggleButton.Checked += ToggleButtonChecked;
            SundayToggleButton.Unchecked += ToggleButtonChecked;
        }

        private void UpdateState()
        {
            // Without this flag, each IsChecked assignment below would raise Checked or Unchecked,
            // and ToggleButtonChecked would then overwrite the up-down values and call UpdateState
            // again from inside itself.
            IsStateUpdating = true;
            // A day counts as on only when its WorkTime is farther from zero than
            // SyrelinDurationAccurancy, so tiny leftovers show as off. A missing entry for a day
            // leaves its switch off.
            MondayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Monday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;
            TuesdayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Tuesday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;
            WednesdayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Wednesday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;
            ThursdayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Thursday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;
            FridayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Friday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;
            SaturdayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Saturday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;
            SundayToggleButton.IsChecked = WorkingDays.FirstOrDefault(d => d.Day == System.DayOfWeek.Sunday && System.Math.Abs(d.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) != null;            
            Validate();
            IsStateUpdating = false;
        }

        private void ToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            if (IsStateUpdating)
                return;
            // A switch whose Tag is empty or not an HoursMinutesUpDown gets no hours value written
            // and no UpdateState call.
            if (!(sender is ToggleButton button) || button.Tag == null)
                return;
            if (!(button.Tag is HoursMinutesUpDown updown))
                return;
            // For example, checking Tuesday writes 8 to its up-down and unchecking writes 0. An
            // indeterminate (null) IsChecked writes nothing.
            if (button.IsChecked == false)
                updown.Value = 0;
            else if (button.IsChecked == true)
                updown.Value = 8;

            // Re-reads WorkingDays after the write, so the clicked switch ends up in whatever
            // state the list gives it rather than the state of the click.
            UpdateState();
        }

        private void Validate()
        {
            // An empty list, or one whose WorkTime values are all zero or negative, makes IsValid
            // false.
            if (WorkingDays.Any(workingDay => workingDay.WorkTime > 0))
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }
        }

        /// <summary>
        /// Any change of an hours value recomputes the switches and IsValid from WorkingDays.
        /// </summary>
        private void HoursUpDownValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateState();
        }
    }
}
