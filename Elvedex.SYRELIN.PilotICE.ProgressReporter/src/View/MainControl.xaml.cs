/*
 * A navigation frame that hosts the task execution pages. The constructor is private and
 * CreateAsync awaits InitializeAsync, so callers receive only a control whose resource cache is
 * loaded and whose first page has been navigated to. The control registers the shared
 * task-execution navigation manager against its own NavigationService and records the current
 * page's model after each navigation. On Dispose it clears its bindings and disposes that
 * navigation manager.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools;
using Elvedex.SYRELIN.WpfTools.ValidationRules;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotIce.ProgressReporter.View
{
    public partial class MainControl : Frame, IDisposable
    {
        private readonly IServiceProvider _serviceProvider;

        private MainControl(IServiceProvider serviceProvider)
        {
            InitializeComponent();

            _serviceProvider = serviceProvider;

            new StringNotEmptyOrNullValidationRule();
            InitLocalization();
        }

        private async Task InitializeAsync()
        {
            // The cache gets its services before either refresh runs, and the current user info is
            // refreshed before the resources.
            ResourceCache.SetServices(_serviceProvider);

            await ResourceCache.RefreshCurrentUserInfoAsync();
            await ResourceCache.RefreshResourcesAsync();

            // The manager has to exist before TaskExecutionInstance is used below. It is bound to
            // this frame, so the view model's page is shown here.
            NavigationManager.CreateTaskExecutionNavigationManager(NavigationService, this, _serviceProvider);
            var viewModel = await TaskMainWindowViewModel.CreateAsync(NavigationType.TaskExecution, _serviceProvider);
            
            await NavigationManager.TaskExecutionInstance.NavigateAsync(viewModel, false);
        }

        public static async Task<MainControl> CreateAsync(IServiceProvider serviceProvider)
        {
            var mainControl = new MainControl(serviceProvider);
            await mainControl.InitializeAsync();

            return mainControl;
        }

        private static void InitLocalization()
        {
            // Replaces the process-wide Telerik localization manager each time a control is
            // constructed.
            LocalizationManager.Manager = new CustomLocalizationManager();
        }

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register(
            "HeaderContent",
            typeof(object),
            typeof(MainControl),
            new PropertyMetadata());

        public static readonly DependencyProperty IsBlockProperty = DependencyProperty.Register(
            nameof(IsBlock),
            typeof(bool),
            typeof(MainControl),
            new PropertyMetadata(false));

        public bool IsBlock
        {
            get { return (bool)GetValue(IsBlockProperty); }
            set { SetValue(IsBlockProperty, value); }
        }

        /// <summary>
        /// A plain CLR property, so bindings are not notified when OnNavigated changes it.
        /// </summary>
        public object Model { get; set; }

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            Model = GetPageModel(e.Content);
        }

        /// <summary>
        /// A Page yields its DataContext. Any other content, including null, is returned as is.
        /// </summary>
        private object GetPageModel(object obj)
        {
            return obj is Page page
                ? page.DataContext
                : obj;
        }

        public void Dispose()
        {
            FileLogger.Log($"Закрытие MainControl - начало", "ProgressReporter");

            BindingOperations.ClearAllBindings(this);
            // Disposes the shared TaskExecution manager created in InitializeAsync; the next log
            // line records its disposed state.
            NavigationManager.Dispose(NavigationType.TaskExecution);
            FileLogger.Log($"Навигация удалена: {NavigationManager.InstanceDisposed}", "ProgressReporter");

            FileLogger.Log($"Закрытие MainControl - окончание", "ProgressReporter");
        }
    }
}
