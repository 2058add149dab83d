/*
 * Code-behind for a control that lists exception periods (TemporaryPeriodViewModel items) in the
 * Telerik grid ExceptionsGrid. The constructor sorts the grid by start time. Enabling or disabling
 * the control turns row insertion on or off. A per-row delete image removes its row: the click
 * handler selects that row and calls the deleting handler directly, and that handler does the
 * removal itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Controls.Controls;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Логика взаимодействия для ExceptionsScheduleControl.xaml
    /// </summary>
    public partial class ExceptionsScheduleControl
    {
        #region ExceptionsPeriods

        /// <summary>
        /// Bindable collection of periods; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty ExceptionsPeriodsProperty = DependencyProperty.Register(
            "ExceptionsPeriods", typeof(ObservableCollection<TemporaryPeriodViewModel>), typeof(ExceptionsScheduleControl),
            new PropertyMetadata(null, OnPropertyChangedCallback));

        public ExceptionsScheduleControl()
        {
            InitializeComponent();
            SetStartTimeSorting();
        }

        /// <summary>
        /// Установка сортировки по дате на старте контрола
        /// </summary>
        private void SetStartTimeSorting()
        {
            // Looks up the column whose unique name matches the StartTime property and sorts it
            // ascending once, at construction, so periods open earliest first.
            var timeSorting = new ColumnSortDescriptor
            {
                Column = ExceptionsGrid.Columns[nameof(TemporaryPeriodViewModel.StartTime)],
                SortDirection = ListSortDirection.Ascending
            };
            ExceptionsGrid.SortDescriptors.Add(timeSorting);
        }

        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ObservableCollection<TemporaryPeriodViewModel> ExceptionsPeriods
        {
            get { return (ObservableCollection<TemporaryPeriodViewModel>)GetValue(ExceptionsPeriodsProperty); }
            set { SetValue(ExceptionsPeriodsProperty, value); }
        }

        #endregion

        private void ExceptionsScheduleControl_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When enabled, inserting is allowed and the new-row placeholder sits at the top. When
            // disabled, inserting is off and the placeholder moves to the bottom.
            ExceptionsGrid.NewRowPosition = IsEnabled ? GridViewNewRowPosition.Top : GridViewNewRowPosition.Bottom;
            ExceptionsGrid.CanUserInsertRows = IsEnabled;
        }

        #region DELETING

        /// <summary>
        /// Hover swaps the delete image to its highlighted icon and MouseLeave restores the plain
        /// one; a sender that is not a DpiImage is ignored.
        /// </summary>
        private void DelButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var dpi = sender as DpiImage;
            if (dpi != null)
            {
                dpi.IconName = @"DeleteGrayHover";
            }
        }

        private void DelButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var dpi = sender as DpiImage;
            if (dpi != null)
            {
                dpi.IconName = @"DeleteGray";
            }
        }

        private bool _deletePressed = false;

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            var row = (sender as DpiImage).ParentOfType<GridViewRow>();
            if (row != null)
            {
                _deletePressed = true;
                // The grid is read-only from here until the removal has run, and is made editable
                // again at the end.
                ExceptionsGrid.IsReadOnly = true;
                // Making the clicked row current and selected is what picks the item to delete,
                // because the deleting handler removes ExceptionsGrid.SelectedItem rather than the
                // items passed in its arguments.
                row.IsCurrent = true;
                row.IsSelected = true;
                // Drops any uncommitted edit before the row is removed.
                ExceptionsGrid.CancelEdit();
                RecordsDataGrid_OnDeleting(sender, new GridViewDeletingEventArgs(ExceptionsGrid, ExceptionsGrid.SelectedItems));
                ExceptionsGrid.IsReadOnly = false;
            }
        }

        private void RecordsDataGrid_OnDeleting(object sender, GridViewDeletingEventArgs e)
        {
            var vm = (TemporaryPeriodViewModel)ExceptionsGrid.SelectedItem;

            // Cancelling stops the grid's built-in deletion; the next line removes the item from
            // the grid's Items instead.
            e.Cancel = true;

            ExceptionsGrid.Items.Remove(vm);
        }

        #endregion
        
    }
}
