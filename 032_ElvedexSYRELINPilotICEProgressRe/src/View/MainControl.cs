/*
 * A Frame that hosts the task-execution navigation. Instances come only from CreateAsync, which
 * runs the private constructor (XAML components and a custom Telerik localization manager) and
 * then InitializeAsync. InitializeAsync refreshes the cached user info and resources, registers a
 * task-execution navigation manager on this frame's NavigationService, creates the main task view
 * model and navigates to it. OnNavigated keeps Model in step with the shown page, and Dispose
 * clears bindings and disposes the task-execution navigation.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.WpfTools.ValidationRules;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotIce.ProgressReporter.View
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : Frame, IDisposable
    {
        /// <summary>
        /// HeaderContent and IsBlock are dependency properties so XAML can bind to them. IsBlock
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(object), typeof(MainControl), new PropertyMetadata());
        public static readonly DependencyProperty IsBlockProperty = DependencyProperty.Register("IsBlock", typeof(bool), typeof(MainControl), new PropertyMetadata(false));

        public bool IsBlock
        {
            get { return (bool)GetValue(IsBlockProperty); }
            set { SetValue(IsBlockProperty, value); }
        }

        /// <summary>
        /// Model is a plain CLR property, so changing it raises no change notification for
        /// bindings.
        /// </summary>
        public object Model { get; set; }

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        /// <summary>
        /// The constructor is private, so callers must go through CreateAsync and never get a
        /// control whose navigation is not yet set up.
        /// </summary>
        private MainControl() : base()
        {
            InitializeComponent();
            new StringNotEmptyOrNullValidationRule();

            InitLocalization();
        }
        
        private async Task InitializeAsync()
        {
            // Both caches are refreshed, one after the other, before the navigation manager and
            // the view model are created.
            await ResourceCache.RefreshCurrentUserInfoAsync();
            await ResourceCache.RefreshResourcesAsync();

            // The manager must be registered before the next lines use
            // NavigationManager.TaskExecutionInstance.
            NavigationManager.CreateTaskExecutionNavigationManager(NavigationService, this);
            var mainViewModel = await TaskMainWindowViewModel.CreateAsync(NavigationType.TaskExecution);
            await NavigationManager.TaskExecutionInstance.NavigateAsync(mainViewModel, false);
        }


        public static async Task<MainControl> CreateAsync()
        {
            var newInstance = new MainControl();
            await newInstance.InitializeAsync();

            return newInstance;
        }

        private static void InitLocalization()
        {
            // Each constructed control replaces the process-wide Telerik localization manager with
            // a new CustomLocalizationManager.
            LocalizationManager.Manager = new CustomLocalizationManager();
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            // Model receives the page's DataContext when the navigated content is a Page, and the
            // content itself otherwise.
            Model = GetPageModel(e.Content);
        }

        private object GetPageModel(object obj)
        {
            if (obj is Page page)
                return page.DataContext;

            return obj;
        }

        public void Dispose()
        {
            FileLogger.Log("Закрытие MainControl - начало", "ProgressReporter");
            BindingOperations.ClearAllBindings(this);
            // This disposes the task-execution navigation, the same type that InitializeAsync
            // registers.
            NavigationManager.Dispose(NavigationType.TaskExecution);
            FileLogger.Log("Навигация удалена: " + NavigationManager.InstanceDisposed, "ProgressReporter");
            FileLogger.Log("Закрытие MainControl - окончание", "ProgressReporter");
        }

    }
}
