/*
 * Wraps a TaskInfo record for binding. Most properties read and write straight through to Model
 * and raise a change notification, while others are computed from Model and from the current user
 * in ResourceCache. Services resolved from the IServiceProvider persist the task's journal: once
 * TaskJournal is set, adding or removing records in its collection creates or deletes them through
 * ITaskRecordService. After each such change, the completion percent is saved through
 * ITaskJournalDataSource, plus real hours for hours-based reports. Setting State re-announces
 * every property derived from it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Microsoft.Extensions.DependencyInjection;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels
{
	public class TaskInfoViewModel : BaseViewModel
	{
		/// <summary>
		/// Builds an empty task with CriticalDataState set to true; Copy uses this path.
		/// </summary>
		public TaskInfoViewModel(IServiceProvider services)
		{
			Model = new TaskInfo();
			CriticalDataState = true;

			InitServices(services);
		}

		/// <summary>
		/// Model is assigned through its setter, which has already applied the same critical-time
		/// test. The bracketed part of the subject is then rewritten with the plan name before the
		/// services are resolved.
		/// </summary>
		public TaskInfoViewModel(TaskInfo model, IServiceProvider services)
		{
			Model = model;

			if (Model?.CriticalTime != null && Model.CriticalTime <= DateTime.Now)
			{
				CriticalDataState = false;
			}

			UpdateSubject(Model.PlanName);

			InitServices(services);
		}

		public BaseChatViewModel Chat
		{
			get => _chat;
			set
			{
				_chat = value;
				OnPropertyChanged("Chat");
			}
		}

		public bool HasNewChatMessage
		{
			get => _hasNewChatMessage;
			set
			{
				_hasNewChatMessage =value;
				OnPropertyChanged("HasNewChatMessage");
			}
		}

		public void UpdateHasNewChatMessage()
		{
			// Without a chat, the current flag is kept rather than reset.
			HasNewChatMessage = this.Chat?.HasNewChatMessage ?? HasNewChatMessage;
		}

		public TaskInfo Model
		{
			get => _model;
			set
			{
				_model = value;
				// A critical time at or before now clears CriticalDataState. A later or absent
				// time leaves the flag as it was, so it is never set back to true here.
				if (_model?.CriticalTime != null && _model.CriticalTime <= DateTime.Now)
				{
					CriticalDataState = false;
				}
				OnPropertyChanged("Model");
			}
		}

		public DateTime? SendTime
		{
			get => Model.SendTime;
			set
			{
				Model.SendTime = value;
				OnPropertyChanged("SendTime");
			}
		}

		public DateTime? CriticalTime
		{
			get => Model.CriticalTime;
			set
			{
				Model.CriticalTime = value;
				OnPropertyChanged("CriticalTime");
			}
		}

		public TaskStatus State
		{
			get => Model.State;
			set
			{
				// The names announced below are all getters that read State, so bindings must be
				// told that they changed too.
				Model.State = value;
				OnPropertyChanged("State");
				OnPropertyChanged("StatusImagePath");
				OnPropertyChanged("StatusDescription");
				OnPropertyChanged("IsStartedTask");
				OnPropertyChanged("IsJournalReadOnly");
			}
		}

		/// <summary>
		/// Relies on the enum order: every status declared after Hand (given) counts as started.
		/// </summary>
		public bool IsStartedTask => State > TaskStatus.Hand;

		/// <summary>
		/// The journal is editable only for a started task that is not broken, and a finished task
		/// stays editable only for its initiator.
		/// </summary>
		public bool IsJournalReadOnly
		{
			get
			{
				var res = !IsStartedTask ||
				       Model.State == TaskStatus.Break ||
				       (Model.State == TaskStatus.Finish && 
				        ResourceCache.CurrentUserId != Model.IniciatorId);
				return res;
			}
		}

		public string Subject
		{
			get => Model.Subject;
			set
			{
				Model.Subject = value;
				OnPropertyChanged("Subject");
			}
		}

		public string Text
		{
			get => Model.Text;
			set
			{
				Model.Text = value;
				OnPropertyChanged("Text");
			}
		}

		public string ExecutorFullName
		{
			get => Model.ExecutorFullName;
			set
			{
				Model.ExecutorFullName = value;
				OnPropertyChanged("ExecutorFullName");
				OnPropertyChanged("ExecutorInitials");
			}
		}

		public string ExecutorInitials
		{
			get
			{
				var res = string.Empty;

				// Takes the first character of each of the first two space-separated words. For
				// example, "Alpha Beta Gamma" gives "AB" and a single word "Alpha" gives "A".
				var subStrings = ExecutorFullName.Split(' ');

				if (subStrings.Length > 0)
				{
					res = subStrings[0][0].ToString();
				}
				if (subStrings.Length > 1)
				{
					res += subStrings[1][0];
				}

				return res;
			}
		}

		public string IniciatorFullName
		{
			get => Model.IniciatorFullName;
			set
			{
				Model.IniciatorFullName = value;
				OnPropertyChanged("IniciatorFullName");
			}
		}

		public Resource Iniciator
		{
			get => Model.Iniciator;
			set
			{
				Model.Iniciator = value;
				OnPropertyChanged("Iniciator");
			}
		}

		public Resource Resource
		{
			get => Model.Resource;
			set
			{
				Model.Resource = value;
				OnPropertyChanged("Resource");
			}
		}

		public ResourceId IniciatorId
		{
			get => Model.IniciatorId;
			set
			{
				Model.IniciatorId = value;
				OnPropertyChanged("IniciatorId");
			}
		}

		public ResourceId ResourceId
		{
			get => Model.ResourceId;
			set
			{
				Model.ResourceId = value;
				OnPropertyChanged("ResourceId");
			}
		}

		public Id Id
		{
			get => Model.Id;
			set
			{
				Model.Id = value;
				OnPropertyChanged("Id");
			}
		}

		public bool CriticalDataState
		{
			get => _criticalDataState;
			set
			{
                _criticalDataState = value;
                OnPropertyChanged("CriticalDataState");
            }
		}

		public string PlanName
		{
			get => Model.PlanName;
			set
			{
				Model.PlanName =value;
				// Changing the plan name also rewrites the bracketed plan name inside Subject.
				UpdateSubject(Model.PlanName);
				OnPropertyChanged("PlanName");
			}
		}

		public Id PlanId
		{
			get => Model.PlanId;
			set
			{
				Model.PlanId = value;
				OnPropertyChanged("PlanId");
			}
		}

		public Guid WorkId
		{
			get => Model.WorkId;
			set
			{
				Model.WorkId = value;
				OnPropertyChanged("WorkId");
			}
		}

		/// <summary>
		/// Falls back to 0 while no journal is attached.
		/// </summary>
		public double ComplitePercent => TaskJournal?.TaskComplitePercent ?? 0;

		public string StatusImagePath
		{
			get
			{
				// None and DontHand share one image, and any state not listed yields an empty
				// string.
				switch (State)
				{
					case TaskStatus.None:
						return "task_circle";
					case TaskStatus.DontHand:
						return "task_circle";
					case TaskStatus.Hand:
						return "task_issued";
					case TaskStatus.Start:
						return "task_start";
					case TaskStatus.Ready:
						return "task_Complete";
					case TaskStatus.Finish:
						return "task_Close";
					case TaskStatus.Break:
						return "task_Stop";
				}
				return string.Empty;
			}
		}

        public string StatusDescription => TaskInfo.GetStatusToolTipDescriptionDictionary()[State];

        public TaskJournalViewModel TaskJournal
        {
            get => _taskJournal;
	        set
	        {
		        _taskJournal = value;
		        // This subscription is what routes record adds and removes in the journal to the
		        // persistence handler below.
		        _taskJournal.TaskJournalRecords.CollectionChanged += TaskJournalRecordsCollectionChangedAsync;
                OnPropertyChanged("TaskJournal");
	        }
        }

		public bool IsUnread
		{
			get
			{
				var currentUser = ResourceCache.CurrentUser;
				var currentUserId = currentUser.ResourceId;
				// The department id is looked up only for chiefs; non-chiefs, and chiefs without a
				// department, use 0.
				var currentUserDepartmentId = currentUser.IsChief ? ResourceCache.GetResourceDepartmentId(currentUser)?.Value ?? 0 : 0;

				// The current user is the assignee when the task is addressed to them directly, or
				// to their department while someone else initiated it.
				var isAssignment = currentUserId == Model.ResourceId ||
				               Model.ResourceId.Value == currentUserDepartmentId && Model.IniciatorId != currentUserId; // Делегирование

				// The current user is awaiting a response when they initiated the task and it is
				// not addressed to their own department.
				var isResponce = Model.IniciatorId == currentUserId &&
				                 Model.ResourceId.Value != currentUserDepartmentId;

				// A task flagged unread counts only if its initiator and assignee differ, and only
				// for the side that has something to react to. For the assignee, that means after
				// issue, finish, break, or a return from Ready back to Start. For the initiator,
				// it means after Ready or after the move from Hand to Start.
				var res = Model.IsUnread &&
				          Model.IniciatorId != Model.ResourceId &&
				          (
					          (
						          isAssignment &&
						          (
							          Model.State == TaskStatus.Hand ||
							          Model.State == TaskStatus.Finish ||
							          Model.State == TaskStatus.Break ||
							          (
								          Model.State == TaskStatus.Start &&
								          Model.PreviousState == TaskStatus.Ready
							          )
						          )
					          ) ||
					          (
						          isResponce &&
						          (
							          Model.State == TaskStatus.Ready ||
							          (
								          Model.State == TaskStatus.Start &&
								          Model.PreviousState == TaskStatus.Hand
							          )
						          )
					          )
				          );

				return res;
			}
			set
			{
				// Only clearing is supported. Assigning true, or assigning false when the computed
				// value is already false, changes nothing and raises no notification.
				if (IsUnread && value == false)
				{
					Model.IsUnread = false;
					OnPropertyChanged("IsUnread");
				}
			}
		}

		/// <summary>
		/// Only Text is carried over. The copy gets a fresh TaskInfo, so ids, state, plan and
		/// journal are not copied.
		/// </summary>
		public TaskInfoViewModel Copy() => new TaskInfoViewModel(_services)
		{
			Text = Text
		};

		/// <summary>
		/// The record is updated first and the completion data saved afterwards, the same order
		/// used for creates and deletes.
		/// </summary>
		public Task UpdateTaskJournalRecordAsync(TaskJournalRecord record)
		{
			_taskRecordService.UpdateTaskJournalRecord(record);
			return SaveTaskCompliteAsync();
		}

        /// <summary>
        /// The provider is kept so that Copy can build a new view model with the same services.
        /// </summary>
        private void InitServices(IServiceProvider services)
        {
            _services = services;
            _taskRecordService = services.GetService<ITaskRecordService>();
            _taskJournalDataSource = services.GetService<ITaskJournalDataSource>();
        }

		/// <summary>
		/// Because each create or delete is awaited inside the loop, it finishes before the next
		/// record in the same change is handled. Only Add and Remove are handled; other actions
		/// such as Replace or Reset are ignored.
		/// </summary>
		private async void TaskJournalRecordsCollectionChangedAsync(
			object sender,
			NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (var record in e.NewItems
					.Cast<object>()
					.Select(item => item as TaskJournalRecordViewModel))
				{
					// An item that is not a TaskJournalRecordViewModel stops the handler, skipping
					// any items after it.
					if (record == null)
					{
						return;
					}
					// Finish records are not created here.
					if (!record.IsFinishRecord)
					{
						await CreateTaskJournalRecordAsync(record.Model);
					}
				}
			}

			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (var record in e.OldItems
					.Cast<object>()
					.Select(item => item as TaskJournalRecordViewModel))
				{
					if (record == null)
					{
						return;
					}
					await DeleteTaskJournalRecordAsync(record.Model.Id);
				}
			}
		}

		private Task CreateTaskJournalRecordAsync(TaskJournalRecord record)
		{
			// The record is tied to this task and its plan before it is created.
			record.TaskId = Id;
			record.PlanId = PlanId;
			_taskRecordService.CreateTaskJournalRecord(record);
			return SaveTaskCompliteAsync();
		}

		private Task DeleteTaskJournalRecordAsync(Id recordId)
		{
			_taskRecordService.DeleteTaskJournalRecord(recordId);
			return SaveTaskCompliteAsync();
		}

		/// <summary>
		/// The completion percent is saved every time. Real effort is saved as fractional hours, so
		/// 1 hour 30 minutes is saved as 1.5.
		/// </summary>
		private async Task SaveTaskCompliteAsync()
		{
		    await _taskJournalDataSource.SaveTaskComplitePercentAsync(Id, ComplitePercent);
            if (TaskJournal.TaskReportType == TaskReportType.RealHoursReport) // только если отчеты по продолжительности
                await _taskJournalDataSource.SaveTaskRealEffortAsync(Id, TaskJournal.TaskRealEffort.TotalHours);
        }

		/// <summary>
		/// The greedy pattern matches from the first '[' to the last ']'. So "Fix [old] item"
		/// becomes "Fix [Plan] item", "A [x] b [y]" becomes "A [Plan]", and a subject without
		/// brackets is left unchanged.
		/// </summary>
		private void UpdateSubject(string planName)
		{
			const string subjectPlaceSomebodyName = "\\[(.*)\\]";
			Subject = Regex.Replace(Subject, subjectPlaceSomebodyName, $"[{planName}]");
		}

        #region private fields

        private IServiceProvider _services;
        private ITaskRecordService _taskRecordService;
        private ITaskJournalDataSource _taskJournalDataSource;
        private TaskInfo _model;
        private TaskJournalViewModel _taskJournal;
        private bool _criticalDataState;
        private bool _hasNewChatMessage;
	    private BaseChatViewModel _chat;

        #endregion
    }
}
