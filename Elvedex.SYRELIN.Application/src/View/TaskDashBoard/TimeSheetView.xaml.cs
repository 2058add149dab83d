/*
 * Code-behind for a time-sheet page. Whenever DataContext changes or the page loads, it hands its
 * range calendar and report grid to the view model. It forwards select-all checkbox clicks to the
 * view model and opens the calendar popup beside a toggle button. It stores the report grid's
 * column widths and order in application settings, restoring them on load and saving them on
 * unload or window close.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.WpfTools.Extensions;
using Telerik.Windows.Controls.GridView;
using CheckBox = System.Windows.Controls.CheckBox;

namespace Elvedex.SYRELIN.Application.View.TaskDashBoard
{
    public partial class TimeSheetView : ContentControl, IClosablePage
    {
        public TimeSheetView()
        {
            this.InitializeComponent();
        }

        public TimeSheetViewModel ViewModel => (TimeSheetViewModel) this.DataContext;

        private void SelectAllPlans_OnCheck(object sender, RoutedEventArgs e)
        {
            // The checkbox only triggers the update; the view model decides which plans become
            // selected.
            this.ViewModel.UpdateSelectedPlans();
        }

        private void SelectAllUsers_OnCheck(object sender, RoutedEventArgs e)
        {
            this.ViewModel.UpdateSelectedUsers();
        }

        private void InitCalendar()
        {
            // Runs on both DataContext change and Loaded, so the view model gets the calendar
            // whichever happens last. With no view model it does nothing.
            if (this.ViewModel != null)
                this.ViewModel.RangeCalendar = this.CalendarRange;
        }

        /// <summary>
        /// The grid reference is pushed on every DataContext change so a new view model also gets
        /// it; like InitCalendar, this line is skipped when there is no view model.
        /// </summary>
        private void TimeSheetView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.InitCalendar();
            if (this.ViewModel != null)
                this.ViewModel.RadGridView = this.TimeReportingGrid;
        }

        private void TimeSheetView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Setting Language from the current culture makes the grid's bound dates and numbers
            // format for the user's locale instead of WPF's default en-US.
            this.TimeReportingGrid.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            this.InitCalendar();
            // Tree items are expanded before settings are restored. Restore errors are caught and
            // logged inside RestoreUiSettings, so they never stop this handler.
            this.ResourceTree.ExpandAllHierarchyItems();
            this.RestoreUiSettings();
        }

        private void TimeSheetView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.SaveUiSettings();
        }

        private void CalendarButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A sender that is not a ToggleButton becomes null here, and ShowRangeCalendarPopup
            // ignores null.
            this.ShowRangeCalendarPopup(sender as System.Windows.Controls.Primitives.ToggleButton);
        }

        public void ShowRangeCalendarPopup(System.Windows.Controls.Primitives.ToggleButton button)
        {
            if (button == null)
                return;

            // The popup is anchored to the clicked button and shifted one unit down and one unit
            // left from its default placement.
            this.RangeCalendarPopup.PlacementTarget = button;
            this.RangeCalendarPopup.VerticalOffset = 1;
            this.RangeCalendarPopup.HorizontalOffset = -1;
            this.RangeCalendarPopup.IsOpen = true;
        }

        public void OnParentWindowClosing()
        {
            this.SaveUiSettings();
        }

        private void RestoreUiSettings()
        {
            try
            {
                // Widths are restored before order inside one try, so a width failure also skips
                // the order restore.
                this.TimeReportingGrid?.RestoreColumnWidths(Properties.Settings.Default.EffortTimeSheetReportGridColumnWidth);
                this.TimeReportingGrid?.RestoreColumnOrder(Properties.Settings.Default.EffortTimeSheetReportGridColumnOrder);
            }
            catch (Exception ex)
            {
                FileLogger.Log("Ошибка при загрузке пользовательских настроек отчетов МУТа: " + ex);
            }
        }

        private void SaveUiSettings()
        {
            try
            {
                // Unlike the dashboard grids, widths here are stored in pixels. A null grid stores
                // null in both settings.
                Properties.Settings.Default.EffortTimeSheetReportGridColumnWidth = this.TimeReportingGrid?.GetColumnWidth(Telerik.Windows.Controls.GridViewLengthUnitType.Pixel);
                Properties.Settings.Default.EffortTimeSheetReportGridColumnOrder = this.TimeReportingGrid?.GetColumnOrder();
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                FileLogger.Log("Ошибка при сохранении пользовательских настроек отчетов МУТа: " + ex);
            }
        }

        private void OnFilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs e)
        {
            // Makes Contains the preselected first operator in the column filter instead of the
            // grid's default.
            e.DefaultOperator1 = Telerik.Windows.Data.FilterOperator.Contains;
        }
    }
}
