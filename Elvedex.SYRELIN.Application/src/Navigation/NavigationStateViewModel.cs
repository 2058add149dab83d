/*
 * Holds one navigation menu entry: its label, selected and unselected images, an enable predicate
 * and a notification badge counter. Setting IsCurrentState to true, through the
 * CancellableLongUpdatingValue built in the constructor, runs the entry's navigation action
 * alongside cancelling the current page's activities on the NavigationManager for the entry's
 * NavigationType. IsEnabled and the badge visibility are computed, so their change notifications
 * are raised by hand.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Navigation
{
    /// <summary>
    /// Модель представления главной менюшки
    /// </summary>
    public class NavigationStateViewModel : BaseViewModel, IFilterState
    {
        private int _notificationCounter;
        private readonly NavigationType _navigationType;

        public NavigationStateViewModel(Func<Task> navigationAction, Predicate<object> canExecute, string displayName, string selectImagePath, string unSelectImagePath,
            bool isCurrentState, int notificationCounter = 0, NavigationType navigationType = NavigationType.Launcher)
        {
            NavigationAction = navigationAction;
            CanExecute = canExecute;
            DisplayName = displayName;
            SelectedImagePath = selectImagePath;
            UnSelectedImagePath = unSelectImagePath;
            // SetIsCurrentStateAsync is the update callback of this value.
            IsCurrentState = new CancellableLongUpdatingValue<bool>(SetIsCurrentStateAsync);
            IsCurrentState.SetValue(isCurrentState);
            NotificationCounter = notificationCounter;
            _navigationType = navigationType;
        }

        private Func<Task> NavigationAction { get; }

        public Predicate<object> CanExecute { get; set; }

        public string DisplayName { get; private set; }

        public string SelectedImagePath { get; }

        public string UnSelectedImagePath { get; }

        public CancellableLongUpdatingValue<bool> IsCurrentState { get; }

        /// <summary>
        /// Можно ли выполнить данную навигацию
        /// </summary>
        public bool IsEnabled => CanExecute(null);

        /// <summary>
        /// Видимость или отобаржения рамки количества уведомлений
        /// </summary>
        public bool IsNotificationCounterVisible => NotificationCounter > 0;

        /// <summary>
        /// Счетчик уведомлений
        /// </summary>
        public int NotificationCounter
        {
            get { return _notificationCounter; }
            set
            {
                // Negative values clamp to zero, so decrementing past zero hides the badge;
                // example: setting -3 stores 0 and notifies only if the counter was not already 0.
                if (value < 0)
                {
                    value = 0;
                } 
                if (_notificationCounter == value)
                {
                    return;
                }
                _notificationCounter = value;
                OnPropertyChanged("NotificationCounter");
                OnPropertyChanged("IsNotificationCounterVisible");
            }
        }

        public void UpdateEnablingState()
        {
            // IsEnabled calls CanExecute on every read, so this notification makes bindings
            // evaluate it again.
            OnPropertyChanged("IsEnabled");
        }

        public void SetIsCurrentState(bool newState)
        {
            IsCurrentState.SetValueAndNotify(newState);
        }

        private async Task SetIsCurrentStateAsync(bool newValue, IValueSetter<bool> setter, CancellationToken token)
        {
            // A disabled entry ignores both true and false.
            if (!CanExecute(null))
            {
                return;
            }

            // Only selecting navigates; setting false does nothing here.
            if (newValue)
            {
                Func<NavigationTargetViewModel,Task> task;
                // The manager is read from its static getter while the switch runs, which throws
                // InvalidOperationException if that window's manager does not exist.
                switch (_navigationType)
                {
                    case NavigationType.Launcher:
                        task = NavigationManager.Instance.CancelCurrentActivitiesIfNeedsAsync;
                        break;
                    case NavigationType.Configurator:
                        task = NavigationManager.ConfiguratorInstance.CancelCurrentActivitiesIfNeedsAsync;
                        break;
                    case NavigationType.TaskExecution:
                        task = NavigationManager.TaskExecutionInstance.CancelCurrentActivitiesIfNeedsAsync;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Both tasks start together; passing null to CancelCurrentActivitiesIfNeedsAsync
                // cancels the current page's activities without disposing it.
                await Task.WhenAll(NavigationAction(),task(null));
            }
        }
    }
}
