/*
 * Code-behind for a content page with two grids, ProjectGrid and TaskGrid. Their column widths are
 * read from application settings when the page loads. They are written back when the page unloads
 * or its parent window closes. Failures while reading or writing settings are logged rather than
 * thrown. Dispose passes disposal on to the view model taken from DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.WpfTools.Extensions;

namespace Elvedex.SYRELIN.Application.View.TaskDashBoard
{
    public partial class TaskDashBoardView : ContentControl, IClosablePage, IDisposable
    {
        public TaskDashBoardView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This is a direct cast, not an as-cast: it throws InvalidCastException if DataContext
        /// holds another type, and it yields null when DataContext is null.
        /// </summary>
        public TaskDashBoardViewModel ViewModel => (TaskDashBoardViewModel) this.DataContext;

        /// <summary>
        /// Saves on parent window close as well as on Unloaded, so whichever path runs stores the
        /// current widths.
        /// </summary>
        public void OnParentWindowClosing()
        {
            this.SaveUiSettings();
        }

        private void TaskDashBoardView_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.RestoreUiSettings();
        }

        private void TaskDashBoardView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.SaveUiSettings();
        }

        private void RestoreUiSettings()
        {
            // Both restores share one try, so an exception from the project grid skips the task
            // grid as well. The error is only logged, and the grids keep their current widths.
            try
            {
                this.ProjectGrid?.RestoreColumnWidths(Properties.Settings.Default.EffortDashBoardProjectGridColumnWidth);
                this.TaskGrid?.RestoreColumnWidths(Properties.Settings.Default.EffortDashBoardTaskGridColumnWidth);
            }
            catch (Exception ex)
            {
                FileLogger.Log("Ошибка при загрузке пользовательских настроек рабочего стола МУТа: " + ex);
            }
        }

        private void SaveUiSettings()
        {
            try
            {
                // Widths are captured as star (proportional) values. If a grid is null, the
                // null-conditional stores null in the setting.
                Properties.Settings.Default.EffortDashBoardProjectGridColumnWidth = this.ProjectGrid?.GetColumnWidth(Telerik.Windows.Controls.GridViewLengthUnitType.Star);
                Properties.Settings.Default.EffortDashBoardTaskGridColumnWidth = this.TaskGrid?.GetColumnWidth(Telerik.Windows.Controls.GridViewLengthUnitType.Star);
                // If either width getter throws, Save is never reached, so nothing from this call
                // is persisted.
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                FileLogger.Log("Ошибка при сохранении пользовательских настроек рабочего стола МУТа: " + ex);
            }
        }

        public void Dispose()
        {
            this.ViewModel.Dispose();
        }
    }
}
