/*
 * Shows resource loads on a Gantt chart bound to a ResourceLoadsDialogViewModel, creating one when
 * none is passed. When the chart loads, the scale control is tied to it, the saved scale is
 * restored and all resource loads are switched on. When the chart unloads, DataContext is cleared
 * and the scale is saved to user settings. On Closed, the kept view model switches the loads off.
 */
using System;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using WinContainer = System.Windows.Controls.Grid;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    public partial class ResourceLoadsDialog
    {
        public ResourceLoadsDialog(ResourceLoadsDialogViewModel viewModel = null)
        {
            if (viewModel == null)
            {
                viewModel = new ResourceLoadsDialogViewModel();
            }

            InitializeComponent();
            
            _viewModel = viewModel;
            DataContext = viewModel;

            // ViewModel reads DataContext, so this line depends on the assignment just above.
            ViewModel.ResourcesLoadsIsCalculating = true;
        }

        private readonly ResourceLoadsDialogViewModel _viewModel;

        public ResourceLoadsDialogViewModel ViewModel => (ResourceLoadsDialogViewModel) DataContext;

        private void Fxgantt_OnLoaded(object sender, RoutedEventArgs e)
        {
            ScaleControl.Gantt = (MelleRa.Windows.Controls.Gantt.GanttBase)sender;
            RestoreUiSettings();
            ViewModel.ShowAllResourcesLoads.Value = true;
        }

        private void RestoreUiSettings()
        {
            // Errors reading or writing the setting are logged and swallowed, so they do not stop
            // the dialog.
            try
            {
                ScaleControl.ScaleValue = Properties.Settings.Default.ResourceLoadsGanttChartScale;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"Ошибка при загрузке пользовательских настроек списка загрузки ресурсов: {ex}");
            }
        }


        private void SaveUiSettings()
        {
            try
            {
                Properties.Settings.Default.ResourceLoadsGanttChartScale = ScaleControl.ScaleValue;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                FileLogger.Log($"Ошибка при сохранении пользовательских настроек списка загрузки ресурсов: {ex}");
            }
        }

        private void Fxgantt_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // SaveUiSettings reads only ScaleControl, so clearing DataContext first does not
            // affect it.
            DataContext = null;
            SaveUiSettings();
        }

        private void ResourceLoadsDialog_OnClosed(object sender, EventArgs e)
        {
            // Closed uses the view model kept from construction, so it does not depend on the
            // DataContext, which the chart's Unloaded handler may already have cleared.
            _viewModel.ShowAllResourcesLoads.Value = false;
        }
    }
}
