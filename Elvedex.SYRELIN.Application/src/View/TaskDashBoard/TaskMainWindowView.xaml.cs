/*
 * Code-behind for a page that receives its view model through the constructor, sets it as
 * DataContext and registers itself as the view model's progress bar. Progress requests are handed
 * on to an IGlobalProgressBarService resolved from the view model's service provider. Dispose
 * forwards to the view model.
 */
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Data.Interfaces;
using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace Elvedex.SYRELIN.Application.View.TaskDashBoard
{
    public partial class TaskMainWindowView : ISyrelinPage, IProgressBar, IDisposable
    {
        private TaskMainWindowViewModel ViewModel => (TaskMainWindowViewModel) this.DataContext;
        public TaskMainWindowView(TaskMainWindowViewModel viewModel)
        {
            this.InitializeComponent();

            // DataContext must be assigned first because ViewModel reads it; otherwise
            // SetProgressBar would be called on null.
            this.DataContext = viewModel;
            this.ViewModel.SetProgressBar(this);
            // This sets the Telerik theme application-wide, not just for this page.
            StyleManager.ApplicationTheme = new Windows8Theme();
        }
        private void TaskMainWindowView_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.InitializeTelerikSettings();
        }
        private void InitializeTelerikSettings()
        {
            object retval = ColorConverter.ConvertFromString("#EAEAEA");
            // The palette's base color changes only when the string converts. The boxed result is
            // then unboxed to Color.
            if (retval != null) Windows8Palette.Palette.BasicColor = (Color)retval;
        }

        public NavigationTargetViewModel GetViewModel()
        {
            return ViewModel;
        }

        public void ShowProgressBar(string caption = null)
        {
            // Both null-conditionals make this a silent no-op when there is no view model or no
            // registered service, since GetService returns null in that case. HideProgressBar
            // behaves the same way.
            ViewModel?.Services.GetService<IGlobalProgressBarService>()?.Start(caption);
        }

        public void HideProgressBar()
        {
            ViewModel?.Services.GetService<IGlobalProgressBarService>()?.Stop();
        }

        public void Dispose()
        {
            this.ViewModel.Dispose();
        }
    }
}
