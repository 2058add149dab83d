using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.DatabaseCache;
using ResourceHelper = Elvedex.SYRELIN.Common.Helpers.ResourceHelper;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    public class ChatNotificationsViewModel : BaseViewModel
    {
        private readonly IChatNotificationService _chatNotificationService;
        private readonly IChatService _chatService;
        private readonly IPlanService _planService;
        private ObservableCollection<ChatNotificationViewModel> _notifications = new ObservableCollection<ChatNotificationViewModel>();
        public EventHandler OnNotificationChanged;

        public ChatNotificationsViewModel()
        {
            _chatNotificationService = NavigationManager.Instance.Services.GetService<IChatNotificationService>();
            _chatService = NavigationManager.Instance.Services.GetService<IChatService>();
            _planService = NavigationManager.Instance.Services.GetService<IPlanService>();
            OnNotificationChanged = (sender, args) => { };
        }

        public ObservableCollection<ChatNotificationViewModel> Notifications
        {
            get => _notifications;
            set
            {
                _notifications = value;
                OnPropertyChanged("Notifications");
            }
        }

        public int UnreadNewMessages { get; private set; }

        public bool HasUnreadMessages => UnreadNewMessages > 0;

        public async Task Update()
        {
            List<ChatChange> changeChatList = _chatNotificationService.ChatNotifications.Changes;
            List<ChatNotificationViewModel> removedChatList = new List<ChatNotificationViewModel>();

            foreach (ChatNotificationViewModel chatNotificationVm in Notifications)
            {
                if (changeChatList.Contains(chatNotificationVm.Model))
                {
                    chatNotificationVm.Update();
                }
                else
                {
                    removedChatList.Add(chatNotificationVm);
                }
            }

            foreach (ChatNotificationViewModel chatVm in removedChatList)
            {
                Notifications.Remove(chatVm);
            }

            var existingChanges = Notifications.Select(x => x.Model).ToList();
            foreach (ChatChange change in changeChatList)
            {
                if (!existingChanges.Contains(change))
                {
                    var chatNotificationViewModel = await ChatNotificationViewModel.CreateAsync(change, _planService);
                    Notifications.Add(chatNotificationViewModel);
                }
            }

            UpdateUnreadNewMessages();
        }

        private void UpdateUnreadNewMessages()
        {
            UnreadNewMessages = _chatNotificationService?.ChatNotifications?.ChangeCounts ?? 0;
            OnPropertyChanged("UnreadNewMessages");
            OnPropertyChanged("HasUnreadMessages");
            RaiseNotificationUpdated();
        }

        public async Task Navigate(ChatNotificationViewModel notification)
        {
            if (notification.Model.WorkId == Guid.Empty)
            {
                if (NavigationManager.Instance.NavigationType == NavigationType.Launcher)
                {
                    await GoToPlan(notification.Model);
                }
            }
            else if (NavigationManager.Instance.NavigationType == NavigationType.Launcher)
            {
                await GoToWork(notification.Model);
            }
            else
            {
                await GoToTask(notification.Model);
            }
        }

        public async Task Remove(ChatNotificationViewModel notification)
        {
            await _chatService.SetChatLastSeen(ResourceCache.CurrentUserId, notification.ChatId, default);
            Notifications.Remove(notification);
            _chatNotificationService.ChatNotifications.Remove(notification.Model);
            UpdateUnreadNewMessages();
        }

        public async Task Remove(Guid chatId)
        {
            var notification = Notifications.FirstOrDefault(x => x.ChatId == chatId);
            if (notification != null)
            {
                await Remove(notification);
            }
        }

        public void RaiseNotificationUpdated()
        {
            OnNotificationChanged?.Invoke(this, EventArgs.Empty);
        }

        // Метод для очистки подписчиков события OnNotificationChanged
        public void ClearNotificationEvents()
        {
            if (OnNotificationChanged != null)
            {
                foreach (EventHandler handler in OnNotificationChanged.GetInvocationList())
                {
                    OnNotificationChanged -= handler;
                }
            }
        }

        private static async Task GoToPlan(ChatChange chat)
        {
            if (NavigationManager.Instance.GetCurrentPageViewModel() is PlanViewModel planViewModel && int.Parse(planViewModel.PlanInfo.SaveId) == chat.PlanId)
            {
                GoToOpenedPlanChat(planViewModel);
            }
            else
            {
                await GoToOtherPlanChat(chat);
            }
        }

        private async Task GoToWork(ChatChange chat)
        {
            if (NavigationManager.Instance.GetCurrentPageViewModel() is PlanViewModel planViewModel && int.Parse(planViewModel.PlanInfo.SaveId) == chat.PlanId)
            {
                GoToOpenedPlanWork(planViewModel, chat);
            }
            else
            {
                await GoToOtherPlanWork(chat);
            }
        }

        private static void GoToOpenedPlanChat(PlanViewModel planViewModel)
        {
            planViewModel.OpenPlanChat();
        }

        private static async Task GoToOtherPlanChat(ChatChange chat)
        {
            var shortPlanViewModel = await TakeShortPlanViewModelAsync(chat);
            if (shortPlanViewModel != null)
            {
                var viewModel = NavigationManager.Instance.GetCurrentPageViewModel();
                NavigationManager.Instance.PlanList.UpdateChangePlanStateCommand(shortPlanViewModel);
                await NavigationManager.Instance.NavigatePlanListAsync(FilteredPlanState.None, TimePeriodType.None);
                shortPlanViewModel.NotifyHasNewChatMessage();
                if (viewModel is PlanListViewModel)
                {
                    NavigationManager.Instance.PlanList.ShowChat = true;
                }
                else
                {
                    NavigationManager.Instance.PlanList.ShowChatFromNavigation();
                }
            }
        }

        private void GoToOpenedPlanWork(PlanViewModel planViewModel, ChatChange chat)
        {
            planViewModel.GC?.SelectTaskByGuid(chat.WorkId);
            planViewModel.OpenWorkChat();
        }

        private async Task GoToOtherPlanWork(ChatChange chat)
        {
            var progressBarService = NavigationManager.Instance.Services.GetService<IGlobalProgressBarService>();
            ShortPlanViewModel shortPlan = await TakeShortPlanViewModelAsync(chat);
            if (shortPlan?.IsDeniedFor(ResourceCache.CurrentUserId) ?? true)
            {
                NavigationManager.Instance.Services.GetService<IMessageBoxService>().ShowWarning(Resources.Warning, ResourceHelper.PlanToProject(Resources.AccessPlanDenied, Resources.AccessPlanDeniedNetwork));
                return;
            }

            progressBarService.Start();
            var workViewModel = TakeWorkViewModel(shortPlan, chat);
            if (workViewModel != null)
            {
                NavigationManager.Instance.PlanList.UpdateChangePlanStateCommand(shortPlan);
                PlanViewModel planViewModel = await PlanViewModel.CreateAsync(shortPlan, true, NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, NavigationManager.Instance.Services);
                planViewModel.NavigationWorkGuid = workViewModel.GuidId;
                await NavigationManager.Instance.NavigateAsync(planViewModel);
                planViewModel.OpenWorkChat();
            }
            else
            {
                progressBarService.Stop();
                MessageBox.Show(Resources.GoToActivityFailed, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private static async Task GoToTask(ChatChange chat)
        {
        }

        private static async Task<ShortPlanViewModel> TakeShortPlanViewModelAsync(ChatChange chat)
        {
            var planId = chat.PlanId.ToString();
            var planList = NavigationManager.Instance.PlanList;
            return PlanListViewModel.ActualPlans.FirstOrDefault(x => x.SaveId == planId) ?? (await planList.GetFinishedPlansAsync()).FirstOrDefault(x => x.SaveId == planId);
        }

        private static WorkViewModel TakeWorkViewModel(ShortPlanViewModel shortPlan, ChatChange chat)
        {
            return null;
        }
    }
}
