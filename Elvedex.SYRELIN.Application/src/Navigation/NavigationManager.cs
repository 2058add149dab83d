/*
 * Drives page navigation in a WPF frame for three separate windows (launcher, configurator and
 * task execution), each with one static NavigationManager set by its Create method and cleared by
 * Dispose. NavigateAsync maps a view model to a page, cancels or disposes the page being left, and
 * calls NavigationService.Navigate. The Navigated handler then trims the journal, notifies the
 * page and its DataContext, and completes _navigationCompleted with a task that the frame's next
 * ContentRendered finishes. Callers can await the outer task to know navigation happened and the
 * inner one to know the page was drawn. A static cancellation token source is shared by all
 * instances and is cancelled whenever an existing instance is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Application.View.TaskDashBoard;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.Application.ViewModel.DashBoard;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.Navigation
{
    public class NavigationManager
    {
        /// <summary>
        /// Journal of the frame; its back stack is trimmed after each Navigated according to the
        /// two flags below.
        /// </summary>
        private readonly NavigationService _navigationService;
        /// <summary>
        /// Shared by every instance and created lazily by GetOnCloseCancellationToken; disposing
        /// any existing instance cancels it.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Only the launcher factory passes a view here, so it is null in the configurator and task
        /// execution instances; the same view object is reused for every plan list navigation and
        /// disposed only in Dispose.
        /// </summary>
        private PlansListView _planListView;
        private readonly Frame _frame;
        private readonly NavigationType _navigationType;
        /// <summary>
        /// Set before a navigation, then consumed and reset by ActualizeNavigationHistory in the
        /// next Navigated handler; a full clear wins over removing a single entry.
        /// </summary>
        private bool _needRemoveBackEntry;
        private bool _needClearNavigationHistory;
        private ChatNotificationsViewModel _chatNotificationsViewModel;

        /// <summary>
        /// Replaced on every Navigated and completed by the frame's next ContentRendered, so it
        /// signals that the newly navigated page has been rendered.
        /// </summary>
        private TaskCompletionSource<bool> _contentRendered;
        /// <summary>
        /// Replaced before each navigation starts and completed in OnNavigatedAsync with the
        /// current _contentRendered task; the initializer lets NavigationCompletedTask complete on
        /// the first Navigated even without a prior navigation call.
        /// </summary>
        private TaskCompletionSource<Task> _navigationCompleted = new TaskCompletionSource<Task>();

        private NavigationTargetViewModel _currentPageViewModel;
        private IServiceProvider _services;
        /// <summary>
        /// One instance per NavigationType, each set by its Create method and nulled by Dispose;
        /// the matching static getters throw InvalidOperationException while the field is null.
        /// </summary>
        private static NavigationManager _instance;
        private static NavigationManager _configuratorInstance;
        private static NavigationManager _taskExecutionInstance;

        public PlanListViewModel PlanList
        {
            get
            {
                // Null when there is no plan list view or its DataContext is not a
                // PlanListViewModel.
                return _planListView?.DataContext as PlanListViewModel;
            }
        }

        public PlansListView PlanListView => _planListView;

        public NavigationType NavigationType => _navigationType;

        public ChatNotificationsViewModel ChatNotificationsViewModel => _chatNotificationsViewModel;

        private NavigationManager(NavigationService navigationService, Frame frame, IServiceProvider serviceProvider, NavigationType navigationType) : this(navigationService, null, frame, serviceProvider, navigationType)
        {
            
        }

        private NavigationManager(NavigationService navigationService, PlansListView planListView,Frame frame, IServiceProvider serviceProvider, NavigationType navigationType = NavigationType.Launcher)
        {
            _navigationService = navigationService;
            // These two handlers complete the task completion sources above; Dispose detaches
            // both.
            _navigationService.Navigated += OnNavigatedAsync;

            frame.ContentRendered += OnFrameContentRendered;

            _planListView = planListView;
            _frame = frame;
            _navigationType = navigationType;

            Services = serviceProvider;

            // Called once per instance created, so creating all three managers calls it three
            // times.
            HotKeysHelper.RegisterAllHotKeys();
        }

        private void OnFrameContentRendered(object sender, EventArgs e)
        {
            _contentRendered.TrySetResult(true);
        }

        public static NavigationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new InvalidOperationException(Resources.InvalidOperationExceptionInstanse);
                }
                return _instance;
            }
        }

        public static NavigationManager ConfiguratorInstance
        {
            get
            {
                if (_configuratorInstance == null)
                {
                    throw new InvalidOperationException(Resources.InvalidOperationExceptionInstanse);
                }
                return _configuratorInstance;
            }
        }

        public static NavigationManager TaskExecutionInstance
        {
            get
            {
                if (_taskExecutionInstance == null)
                {
                    throw new InvalidOperationException(Resources.InvalidOperationExceptionInstanse);
                }
                return _taskExecutionInstance;
            }
        }

        public IServiceProvider Services
        {
            get
            {
                return _services;
            }
            private set
            {
                _services = value;
                // Every assignment, including the null set in Dispose, is pushed to the static
                // ResourceCache, so the most recently created or updated instance decides the
                // provider seen there.
                ResourceCache.SetServices(_services);
            }
        }

        public void UpdateServices(IServiceCollection collection)
        {
            // Goes through the Services setter, so ResourceCache receives the new provider too.
            Services = collection.BuildServiceProvider();
        }

        public void SubscribeNavigating(NavigatingCancelEventHandler s)
        {
            _navigationService.Navigating += s;
        }

        public void UnSubscribeNavigating(NavigatingCancelEventHandler s)
        {
            _navigationService.Navigating -= s;
        }

        public static bool InstanceDisposed => _instance == null;

        public Task NavigationCompletedTask
        {
            get
            {
                if (_navigationCompleted == null)
                {
                    return Task.FromResult(true);
                }
                return _navigationCompleted.Task;
            }
        }

        public static void CreateLauncherNavigationManager(NavigationService mainFrameService, PlansListView planListView, Frame frame, IServiceProvider serviceProvider)
        {
            _instance = new NavigationManager(mainFrameService, planListView, frame, serviceProvider);
        }

        public static void CreateConfiguratorNavigationManager(NavigationService mainFrameService, Frame frame, IServiceProvider serviceProvider)
        {
            _configuratorInstance = new NavigationManager(mainFrameService, frame, serviceProvider, NavigationType.Configurator);
        }

        public static void CreateTaskExecutionNavigationManager(NavigationService mainFrameService, Frame frame, IServiceProvider serviceProvider)
        {
            _taskExecutionInstance = new NavigationManager(mainFrameService, frame, serviceProvider, NavigationType.TaskExecution);
        }

        private async void OnNavigatedAsync(object sender, NavigationEventArgs e)
        {
            try
            {
                // A fresh render source is created before completing the navigation task, so
                // awaiters get the task for this page's ContentRendered and not an earlier one.
                _contentRendered = new TaskCompletionSource<bool>();
                // TrySetResult ignores a source that was already completed, as when Navigated
                // fires again with no new navigation call in between.
                _navigationCompleted.TrySetResult(_contentRendered.Task);

                ActualizeNavigationHistory();

                // Exceptions from the page or view model OnNavigatedAsync land in the catch below
                // and go to ErrorHandler, since an async void handler cannot pass them to a
                // caller.
                await RaiseTargeOnNavigatedAsync(e.Content);
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }

        private void ActualizeNavigationHistory()
        {
            // Example: navigating from Plan to a DashBoardViewModel sets the clear flag, so after
            // Navigated every back entry, Plan included, is removed; navigating to a PlanViewModel
            // leaves the flag false, so the previous page stays unless needRemoveBackEntry drops
            // the newest entry.
            if (_needClearNavigationHistory)
            {
                ClearNavigationHistory();
            }
            else if(_needRemoveBackEntry)
            {
                RemoveBackEntry();
            }

            // Both flags are reset on every navigation, so a request applies to one navigation
            // only.
            _needClearNavigationHistory = false;
            _needRemoveBackEntry = false;
        }

        private static async Task RaiseTargeOnNavigatedAsync(object target)
        {
            // When both the page and its DataContext implement INavigationTarget, both are
            // notified, page first; a null target notifies nothing.
            if (target is INavigationTarget)
            {
                await (target as INavigationTarget)?.OnNavigatedAsync();
            }

            if ((target as Page)?.DataContext is INavigationTarget)
            {
                await ((target as Page)?.DataContext as INavigationTarget)?.OnNavigatedAsync();
            }
        }

        private void RemoveBackEntry()
        {
            if (_navigationService.CanGoBack)
            {
                _navigationService.RemoveBackEntry();
            }
        }

        private void ClearNavigationHistory()
        {
            // Each pass pops the newest entry until CanGoBack turns false.
            while (_navigationService.CanGoBack)
            {
                _navigationService.RemoveBackEntry();
            }
        }

        private ISyrelinPage GetNavigateObject(NavigationTargetViewModel viewModel)
        {
            // Every target except PlanViewModel requests a full history clear, so only a PlanView
            // keeps a back entry to the page it came from.
            _needClearNavigationHistory = true;

            if (viewModel is PlanViewModel)
            {
                _needClearNavigationHistory = false;
                return new PlanView { DataContext = viewModel };
            }

            if (viewModel is DashBoardViewModel)
            {
                return new DashBoardView { DataContext = viewModel };
            }

            if (viewModel is TasksViewModel)
            {
                return new TasksView { DataContext = viewModel };
            }

            if (viewModel is NavigationResourcesLoadViewModel)
            {
                return new LoadResourcesView {DataContext = viewModel};
            }

            if (viewModel is ResourcesRolesViewModel)
            {
                _needClearNavigationHistory = true;
                return new ResourcesRolesView { DataContext = viewModel };
            }

            if (viewModel is TaskMainWindowViewModel taskMainWindowViewModel)
            {
                return new TaskMainWindowView(taskMainWindowViewModel);
            }
            
            if (viewModel is PermissionsRolesViewModel)
            {
                return new PermissionsRolesView { DataContext = viewModel };
            }
            
            // The plan list page is not built here; it is reached through NavigatePlanListAsync.
            throw new ArgumentException("Не корректный параметр навигации");
        }
            
        /// <summary>
        /// The outer task completes when Navigated fires and its result completes when the frame
        /// renders the new content, so awaiting both results waits for the page to be drawn.
        /// </summary>
        public async Task<Task> NavigateAsync(NavigationTargetViewModel target, bool needRemoveBackEntry = false)
        {
            SubscribeToNotificationEvents(target);

            // Runs before the new page is built, so the page being left can stop its work and, for
            // plan list or task window targets, be disposed first.
            await CancelCurrentActivitiesIfNeedsAsync(target); 
            var page = GetNavigateObject(target);

            // A new source per call makes the await below wait for this navigation's Navigated
            // instead of an already completed earlier one.
            _navigationCompleted = new TaskCompletionSource<Task>();
            _navigationService.Navigate(page);
            _currentPageViewModel = target;
            // Read by ActualizeNavigationHistory when Navigated fires; it removes one entry only
            // and has no effect when the target also requested a full clear.
            _needRemoveBackEntry = needRemoveBackEntry;

            return await _navigationCompleted.Task;
        }

        private void SubscribeToNotificationEvents(NavigationTargetViewModel target)
        {
        }

        public NavigationTargetViewModel GetCurrentPageViewModel()
        {
            if (_currentPageViewModel == null)
            {
                throw new Exception("Internal error. Current page view model shouldn't be null.");
            }

            return _currentPageViewModel;
        }

        public ISyrelinPage GetCurrentPageView()
        {
            if (_navigationService.Content == null)
            {
                throw new Exception("Internal error. Current page view shouldn't be null.");
            }

            return (ISyrelinPage)_navigationService.Content;
        }

        internal async Task CancelCurrentActivitiesIfNeedsAsync(NavigationTargetViewModel target)
        {
            // Nothing is cancelled unless the current content is a Page whose DataContext
            // implements IHaveCancellableActivities.
            if (!(_navigationService.Content is Page _))
            {
                return;
            }

            object vm = (_navigationService.Content as Page)?.DataContext;
            if (!(vm is IHaveCancellableActivities))
            {
                return;
            }

            await ((IHaveCancellableActivities)vm).CancelActivitiesAsync();

            // The plan list view is kept for reuse, so it is never disposed here.
            if (_navigationService.Content is PlansListView)
            {
                return;
            }

            // Content is disposed only when heading to the plan list or a task main window; a null
            // target, as NavigationStateViewModel passes, only cancels.
            if (target is PlanListViewModel || target is TaskMainWindowViewModel)
            {
                (_navigationService.Content as IDisposable)?.Dispose();
            }
        }

        public async Task NavigatePlanListAsync()
        {
            // Set by hand because this path skips GetNavigateObject; the plan list always ends up
            // with an empty back stack.
            _needClearNavigationHistory = true;

            try
            {
                // PlanList is a PlanListViewModel target, so a current page whose DataContext has
                // cancellable activities is also disposed if it implements IDisposable.
                await CancelCurrentActivitiesIfNeedsAsync(PlanList);
                SubscribeToNotificationEvents(_planListView.ViewModel);

                _navigationCompleted = new TaskCompletionSource<Task>();
                _navigationService.Navigate(_planListView);
                _currentPageViewModel = _planListView.ViewModel;

                // Only the outer task is awaited, so this returns after Navigated, not after
                // rendering; errors go to ErrorHandler instead of the caller.
                await _navigationCompleted.Task;
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }

        public async Task NavigatePlanListAsync(PlanListNavigationState navigationState, ShortPlanViewModel selectedPlan = null)
        {
            if (_planListView.DataContext is PlanListViewModel)
            {
                (_planListView.DataContext as PlanListViewModel).NavigationState = navigationState;
            }

            // The selection is applied on the frame's next ContentRendered, after the plan list is
            // shown, and the handler removes itself so it runs once.
            if (selectedPlan != null)
            {
                EventHandler onContentRendered = null;
                onContentRendered = (sender, args) =>
                {
                    PlanList?.UpdateChangePlanStateCommand(selectedPlan);
                    PlanList?.RaiseNeedSelectPlan(selectedPlan);
                    PlanList?.RaiseNeedSelectPlan(null);
                    _frame.ContentRendered -= onContentRendered;
                };
                _frame.ContentRendered += onContentRendered;
            }

            await NavigatePlanListAsync();
        }

        public Task  NavigatePlanListAsync(FilteredPlanState filteredState, TimePeriodType periodState)
        {
            // Without a PlanListViewModel the filters are skipped and a plain plan list navigation
            // runs.
            if (!(_planListView.DataContext is PlanListViewModel planListViewModel))
            {
                return NavigatePlanListAsync();
            }

            // Filters are set before navigating, so the list opens in the Plans state with the
            // given status and period and the my-plans filter off.
            planListViewModel.NavigationState = PlanListNavigationState.Plans;
            planListViewModel.SetStatusFilterState(filteredState);
            planListViewModel.SetPeriodFilterState(periodState);
            planListViewModel.SetShowMyPlansFilter(false);

            return NavigatePlanListAsync();
        }

        public async Task GoBackAsync()
        {
            // Without a back entry no navigation starts, so there is nothing to wait for.
            if (!_navigationService.CanGoBack)
            {
                return;
            }

            _navigationCompleted = new TaskCompletionSource<Task>();

            if (_navigationService.CanGoBack)
            {
                // After going back, the Navigated handler also removes the newest remaining back
                // entry; example: back stack A, B with C current lands on B and leaves the back
                // stack empty.
                _needRemoveBackEntry = true;
                _navigationService.GoBack();
            }

            await _navigationCompleted.Task;

            // The new content must implement ISyrelinPage; its view model becomes the current one
            // because no target was passed in.
            var page = (ISyrelinPage)_navigationService.Content;
            _currentPageViewModel = page.GetViewModel();
        }

        public static CancellationToken GetOnCloseCancellationToken()
        {
            if (_cancellationTokenSource == null)
            {
                // Created on first request and shared by all instances until
                // ResetCancellationToken drops it.
                _cancellationTokenSource = new CancellationTokenSource();
            }

            return _cancellationTokenSource.Token;
        }

        public static void ResetCancellationToken()
        {
            // Tokens already handed out keep their state; the next GetOnCloseCancellationToken
            // creates a new source.
            _cancellationTokenSource = null;
        }

        public static void CancelOnCloseCancellationToken()
        {
            _cancellationTokenSource?.Cancel();

            // Removing before adding keeps OnHideError subscribed only once, however often this
            // runs.
            ErrorHandler.DontShowEvent -= OnHideError;
            ErrorHandler.DontShowEvent += OnHideError;
        }

        public static void Dispose()
        {
            Dispose(ref _instance);
            Dispose(ref _configuratorInstance);
            Dispose(ref _taskExecutionInstance);
        }

        public static void Dispose(NavigationType navigationType)
        {
            switch (navigationType)
            {
                case NavigationType.Launcher:
                    Dispose(ref _instance);
                    break;
                case NavigationType.Configurator:
                    Dispose(ref _configuratorInstance);
                    break;
                case NavigationType.TaskExecution:
                    Dispose(ref _taskExecutionInstance);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(navigationType), navigationType, null);
            }
        }

        /// <summary>
        /// The static field is passed by ref, so nulling it at the end clears that instance slot
        /// and its getter throws from then on.
        /// </summary>
        private static void Dispose(ref NavigationManager navigationManager)
        {
            if (navigationManager == null)
            {
                return;
            }

            try
            {
                // Cancels the token shared by all instances, not only this one's.
                _cancellationTokenSource?.Cancel();
                navigationManager._navigationService.Navigated -= navigationManager.OnNavigatedAsync;
                navigationManager._frame.ContentRendered -= navigationManager.OnFrameContentRendered;
                (navigationManager._navigationService?.Content as IDisposable)?.Dispose();
                navigationManager._planListView?.Dispose();
                navigationManager._planListView = null;

                if (navigationManager._navigationService != null)
                {
                    // Only one back entry is removed here before content and source are cleared.
                    navigationManager._navigationService?.RemoveBackEntry();
                    navigationManager._navigationService.Content = null;
                    navigationManager._navigationService.Source = null;
                }               
            }
            finally
            {
                (navigationManager.Services as IDisposable)?.Dispose();
                // Going through the setter also passes null to ResourceCache; this runs even if
                // the cleanup above throws.
                navigationManager.Services = null;
                navigationManager = null;
            }
        }

        private static bool OnHideError()
        {
            // True once cancellation was requested, and also when no source exists, as after
            // ResetCancellationToken.
            return _cancellationTokenSource?.IsCancellationRequested ?? true;
        }
    }
}
