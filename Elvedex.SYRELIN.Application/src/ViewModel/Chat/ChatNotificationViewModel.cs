using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models.Chat;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    public class ChatNotificationViewModel : BaseViewModel
    {
        private readonly ChatChange _model;

        private ChatNotificationViewModel(ChatChange chat)
        {
            _model = chat;
        }

        public static async Task<ChatNotificationViewModel> CreateAsync(ChatChange chat, IPlanService planService)
        {
            var newInstance = new ChatNotificationViewModel(chat);
            await newInstance.Init(planService);
            return newInstance;
        }

        public ChatChange Model => _model;

        public Guid ChatId => _model.Id;

        public DateTime LastUpdate => _model.LastUpdate;

        public int CountNewMessages => _model.CountNewMessages;

        public string PlanName { get; private set; } = string.Empty;

        public string WorkName { get; private set; } = string.Empty;

        public void Update()
        {
            OnPropertyChanged("CountNewMessages");
            OnPropertyChanged("MessageNotice");
            OnPropertyChanged("ShowTaskNotice");
            OnPropertyChanged("CountMessagesNotice");
            OnPropertyChanged("DateNotice");
        }

        public string MessageNotice
        {
            get
            {
                if (CountNewMessages > 4)
                {
                    return ShowTaskNotice
                        ? string.Format(Resources.NewMessageTaskNotices1, CountNewMessages, PlanName, WorkName)
                        : string.Format(Resources.NewMessageNotices1, CountNewMessages, PlanName);
                }

                if (CountNewMessages > 1)
                {
                    return ShowTaskNotice
                        ? string.Format(Resources.NewMessageTaskNotices, CountNewMessages, PlanName, WorkName)
                        : string.Format(Resources.NewMessageNotices, CountNewMessages, PlanName);
                }

                return ShowTaskNotice
                        ? string.Format(Resources.NewMessageTaskNotice, CountNewMessages, PlanName, WorkName)
                        : string.Format(Resources.NewMessageNotice, CountNewMessages, PlanName);
            }
        }

        public bool ShowTaskNotice => !string.IsNullOrEmpty(WorkName);


        public string CountMessagesNotice => string.Format(Resources.NewMessagesCount1, CountNewMessages);

        public string DateNotice => LastUpdate.ToString(Resources.DateFormat);

        private async Task Init(IPlanService planService)
        {
            var plan = await planService.GetPlanAsync(_model.PlanId.ToString());
            PlanName = plan.ProjectName;
            if (_model.WorkId != Guid.Empty)
                WorkName = plan.TaskItems?.FirstOrDefault(x => x.GuidId == _model.WorkId)?.TaskName ?? string.Empty;
        }
    }
}
