/*
 * Builds the list of people who may take part in a plan chat or a task chat, decides whether the
 * current user may change it, and stores participants and per-user notified flags through the chat
 * service. SetCanSaveParticipants is the entry point: it computes the save right and the fixed
 * read-only participants, then InitChatParticipants copies the allowed resource tree, prunes users
 * without access, flattens its leaves into UserCollection and rewrites Chat.Participants. A user's
 * checkbox state mirrors that user's notified flag: it is loaded from the service on init and
 * cancel, and the save command sends the flags back. The owner's updateChatAttributes callback
 * runs after most of these changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    // Permissions and participant editing
    /// <summary>
    /// Participant and Chat Permission Handler
    /// </summary>
    public class ChatParticipantsViewModel : BaseViewModel
    {
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private readonly IUserService _userService;
        private readonly IChatService _chatStorageService;

        private AsyncRelayCommand _saveParticipantsCommand;
        private AsyncRelayCommand _cancelParticipantsCommand;

        private bool _canSaveParticipants;
        public bool CanSaveParticipants => _canSaveParticipants;
        public readonly global::Elvedex.SYRELIN.Data.Models.Chat.Chat Chat;

        /// <summary>
        /// Callback supplied by the owner; it may be null, so every call uses the null-conditional
        /// invoke.
        /// </summary>
        private Action _updateChatAttributes;

        /// <summary>
        /// When _work is null the chat belongs to the plan; otherwise it belongs to a task, and the
        /// plan's rights act as the fallback.
        /// </summary>
        private Plan _plan;
        private Work _work;

        /// <summary>
        /// Tree of group and user view models, built from the pruned copy of the allowed resource
        /// tree.
        /// </summary>
        private ObservableCollection<SelectedUserViewModel> _resourceCollection =
            new ObservableCollection<SelectedUserViewModel>();

        /// <summary>
        /// Shown list: the tree itself while the filter is blank, otherwise a flat list of matching
        /// leaf users.
        /// </summary>
        private ObservableCollection<SelectedUserViewModel> _filteredUserCollection =
            new ObservableCollection<SelectedUserViewModel>();

        /// <summary>
        /// Flat list of the tree's leaf users; the same user may appear once per group that
        /// contains it.
        /// </summary>
        private ObservableCollection<SelectedUserViewModel> _userCollection =
            new ObservableCollection<SelectedUserViewModel>();

        /// <summary>
        /// Users whose IsSelected is true, rebuilt by UpdateSelectedUserCollection.
        /// </summary>
        private ObservableCollection<SelectedUserViewModel> _selectedUserCollection =
            new ObservableCollection<SelectedUserViewModel>();

        /// <summary>
        ///     Признак чтения только
        /// </summary>
        private readonly List<ResourceId> _readOnlyResourceIds = new List<ResourceId>();

        /// <summary>
        /// Filter user collection by user name
        /// </summary>
        private string _userFilterString = string.Empty;

        /// <summary>
        /// ctor
        /// </summary>
        public ChatParticipantsViewModel(global::Elvedex.SYRELIN.Data.Models.Chat.Chat chat, Action updateChatAttributes,
            Plan plan, Work work = null)
        {
            _plan = plan;
            _work = work;
            _userService = NavigationManager.Instance.Services.GetService<IUserService>();
            _chatStorageService = NavigationManager.Instance.Services.GetService<IChatService>();
            // Adding an item to the selected collection checks it and removing one unchecks it, so
            // the selection flags follow the list.
            _selectedUserCollection.CollectionChanged += OnCollectionChanged;
            _updateChatAttributes = updateChatAttributes;
            Chat = chat;
        }

        /// <summary>
        /// Check permissions and set property
        /// </summary>
        public async Task SetCanSaveParticipants()
        {
            // Clearing first keeps repeated calls from piling up ids left over from earlier runs.
            _readOnlyResourceIds.Clear();

            var roles = ResourceCache.GetAssignedRole(ResourceCache.CurrentUserId);
            if (_work == null)
            {
                // In a plan chat, write access comes from the plan rights for the current user's
                // roles, and the plan initiator and responsible become fixed participants.
                _canSaveParticipants = _plan.UserRights.CanReadWriteBy(roles, ResourceCache.CurrentUserId);
                if (_plan.PlanInfo?.IniciatorId != null)
                {
                    _readOnlyResourceIds.Add(_plan.PlanInfo.IniciatorId);
                }

                if (_plan.PlanInfo?.ResponsibleId != null)
                {
                    _readOnlyResourceIds.Add(_plan.PlanInfo.ResponsibleId.Value);
                }
            }
            else
            {
                // The task's own right for the user is used first; the plan's right applies only
                // when the task has no entry for that user.
                var userRight = _work.UserRights.GetUserRightForResource(ResourceCache.CurrentUserId) ??
                                _plan.UserRights.GetUserRightForResource(ResourceCache.CurrentUserId);
                // A null right makes the comparison false, so a user with no entry at either level
                // cannot save unless the next check applies.
                _canSaveParticipants = userRight?.GetRealAccess() == AccessLevel.ReadWrite;
                // The task initiator, the assigned resource and that resource's chief may save
                // even without ReadWrite access.
                if (!_canSaveParticipants && (_work.InitiatorId == ResourceCache.CurrentUserId ||
                    _work.Resource?.ResourceId == ResourceCache.CurrentUserId ||
                    _work.Resource?.ChiefId == ResourceCache.CurrentUserId))
                {
                    _canSaveParticipants = true;
                }

                if (_work.InitiatorId != ResourceId.Empty)
                {
                    _readOnlyResourceIds.Add(_work.InitiatorId);
                }

                if (_work.Resource?.ResourceId != null && _work.Resource?.ResourceId != ResourceId.Empty)
                {
                    // For a group that has a chief, the chief becomes the fixed participant
                    // instead of the group id; otherwise the assigned resource id itself is used.
                    if (_work.Resource.IsGroup && _work.Resource.ChiefId != null &&
                        _work.Resource.ChiefId != ResourceId.Empty)
                    {
                        _readOnlyResourceIds.Add(_work.Resource.ChiefId.Value);
                    }
                    else
                    {
                        _readOnlyResourceIds.Add(_work.Resource.ResourceId);
                    }
                }
            }

            // The read-only list must be complete before this call, because pruning skips those
            // ids and they are then appended to the participants.
            await InitChatParticipants(_plan, _work);
            OnPropertyChanged(nameof(CanSaveParticipants));
            _updateChatAttributes?.Invoke();
        }

        /// <summary>
        /// Filter user collection by user name
        /// </summary>
        public string UserFilterString
        {
            get => _userFilterString;
            set
            {
                // Each edit filters again at once.
                _userFilterString = value;
                FilterUsers();
                OnPropertyChanged(nameof(UserFilterString));
            }
        }

        public ObservableCollection<SelectedUserViewModel> FilteredUserCollection
        {
            get => _filteredUserCollection;
            set
            {
                _filteredUserCollection = value;
                OnPropertyChanged(nameof(FilteredUserCollection));
                // SelectAllUsers depends on the shown collection, so its change is raised as well.
                UpdateSelectedUsers();
            }
        }

        /// <summary>
        /// Flat user list
        /// </summary>
        public ObservableCollection<SelectedUserViewModel> UserCollection
        {
            get => _userCollection;
            set
            {
                _userCollection = value;
                OnPropertyChanged(nameof(UserCollection));
            }
        }

        /// <summary>
        /// Participants
        /// </summary>
        public ObservableCollection<SelectedUserViewModel> SelectedUserCollection
        {
            get => _selectedUserCollection;
            set
            {
                if (_selectedUserCollection != null)
                {
                    _selectedUserCollection.CollectionChanged -= OnCollectionChanged;
                }

                _selectedUserCollection = value;
                if (_selectedUserCollection != null)
                {
                    // Removing before adding ensures the handler is attached only once.
                    _selectedUserCollection.CollectionChanged -= OnCollectionChanged;
                    _selectedUserCollection.CollectionChanged += OnCollectionChanged;
                }

                OnPropertyChanged(nameof(SelectedUserCollection));
            }
        }

        /// <summary>
        /// Hierarchical user list
        /// </summary>
        public ObservableCollection<SelectedUserViewModel> ResourceCollection
        {
            get => _resourceCollection;
            set
            {
                _resourceCollection = value;
                // Only SelectAllUsers is refreshed here; no change is raised for
                // ResourceCollection itself.
                UpdateSelectedUsers();
            }
        }

        /// <summary>
        /// Check/Uncheck all users
        /// </summary>
        public bool SelectAllUsers
        {
            // True when any item is checked, not all of them, and false for an empty list; only
            // top-level items are checked, so in tree mode these are the root groups.
            get => FilteredUserCollection.Count != 0 && FilteredUserCollection.Any(x => x.IsSelected);
            set
            {
                // ToList copies the items first, and the new value is then set on each top-level
                // shown item.
                FilteredUserCollection.ToList().ForEach(x => x.IsSelected = value);
                UpdateSelectedUsers();
            }
        }

        /// <summary>
        /// Show hierarchical user list
        /// </summary>
        public bool ShowResourcesHierarchy => string.IsNullOrWhiteSpace(_userFilterString);

        public AsyncRelayCommand SaveParticipantsCommand
        {
            get
            {
                // Created once on first access; whether it can run depends on CanSaveParticipants,
                // which is computed in SetCanSaveParticipants.
                return _saveParticipantsCommand ?? (_saveParticipantsCommand = _commandsFactory.CreateAsyncRelayCommand(DoSaveParticipantsCommand,
                           CanSaveParticipantsCommand, GetType().FullName, nameof(SaveParticipantsCommand), false));
            }
        }

        public AsyncRelayCommand CancelParticipantsCommand
        {
            get
            {
                // Cancel can always run, because it only reloads the stored flags.
                return _cancelParticipantsCommand ?? (_cancelParticipantsCommand =
                           _commandsFactory.CreateAsyncRelayCommand(DoCancelParticipantsCommand, o => { return true; }, GetType().FullName,
                               nameof(SaveParticipantsCommand), false));
            }
        }

        public void UpdateSelectedUsers()
        {
            OnPropertyChanged(nameof(SelectAllUsers));
        }

        /// <summary>
        /// Build resource collections
        /// </summary>
        private void FilterUsers()
        {
            // A blank or whitespace filter shows the tree; any other value matches leaf names
            // case-insensitively by substring, so "OR" matches a name containing "lorem".
            FilteredUserCollection = ShowResourcesHierarchy
                ? ResourceCollection
                : new ObservableCollection<SelectedUserViewModel>(
                    UserCollection.Where(x => x.Model.Name.ToLower().Contains(UserFilterString.ToLower())));
            // ShowResourcesHierarchy is computed, so its change has to be announced by hand.
            OnPropertyChanged("ShowResourcesHierarchy");
            OnPropertyChanged("FilteredUserCollection");
        }

        /// <summary>
        /// Depth-first walk that adds only items without children to UserCollection; groups
        /// themselves are never added.
        /// </summary>
        private void FilterResourceChildLevel(IEnumerable<SelectedUserViewModel> childs)
        {
            foreach (var resource in childs)
            {
                if (resource.Resources?.Any() == true)
                {
                    FilterResourceChildLevel(resource.Resources);
                }
                else
                {
                    UserCollection.Add(resource);
                }
            }
        }

        /// <summary>
        /// Build list of resources
        /// </summary>
        private async Task InitUserCollectionAsync(Plan plan, Work work)
        {
            // A fresh tree on each init, so items from an earlier run are dropped.
            ResourceCollection = new ObservableCollection<SelectedUserViewModel>();
            // Pruning works on deep clones so that removals do not alter the shared cached tree.
            var users = GetResourceTreeCopy(ResourceCache.AllowedResourcesTree);
            // Pruning happens before the resources are wrapped, so removed users never get view
            // models.
            await RemoveUsersWithoutAccessAsync(users, plan, work);

            foreach (var user in users)
            {
                ResourceCollection.Add(new SelectedUserViewModel(user) {IsSelected = false});
            }

            FilteredUserCollection = ResourceCollection;
            UserCollection = new ObservableCollection<SelectedUserViewModel>();
            FilterResourceChildLevel(ResourceCollection);
            // Chat.Participants is replaced with the ids of every remaining leaf user;
            // InitChatParticipants then appends the read-only ids.
            RemoveParticipantsWithoutAccess();
        }

        private List<Resource> GetResourceTreeCopy(List<Resource> resources)
        {
            return resources.Select(resource => resource.DeepClone()).ToList();
        }

        /// <summary>
        /// Recursive pruning. Groups are handled through their children, and a group is dropped
        /// once every child has been removed; removals are collected and applied after the loop
        /// because removing from a list inside its own foreach would throw.
        /// </summary>
        private async Task RemoveUsersWithoutAccessAsync(List<Resource> resources, Plan plan, Work work)
        {
            var resourcesToRemove = new List<Resource>();
            foreach (var resource in resources)
            {
                if (resource.HasChild)
                {
                    await RemoveUsersWithoutAccessAsync(resource.Resources, plan, work);
                    // HasChild is read again after the recursion, so a group emptied by pruning is
                    // removed too.
                    if (!resource.HasChild)
                    {
                        resourcesToRemove.Add(resource);
                    }

                    continue;
                }

                var roles = ResourceCache.GetAssignedRole(resource.ResourceId);

                // Fixed participants stay whatever their rights are.
                if (_readOnlyResourceIds.Contains(resource.ResourceId))
                {
                    continue;
                }

                // Plan read rights are checked for task chats too, so a task chat only offers
                // users who can read the plan.
                if (!plan.UserRights.CanReadBy(roles, resource.ResourceId))
                {
                    resourcesToRemove.Add(resource);
                    // At plan level, a user without read access is also removed on the server.
                    // This covers the plan chat and the chats of tasks where the user is initiator
                    // or assignee. Tasks with an outer task id or outer planning id are left out.
                    if (work == null)
                    {
                        await _chatStorageService.RemoveResourceFromPlanChat(resource.ResourceId,
                            plan.SaveId);
                        var taskGuids = new List<Guid>();
                        foreach (var planTask in plan.TaskItems)
                        {
                            // Because && binds tighter than ||, a task is skipped when the user is
                            // neither its initiator nor its assignee, or when either outer id is
                            // set.
                            if (planTask.InitiatorId != resource.ResourceId &&
                                planTask.Resource?.ResourceId != resource.ResourceId ||
                                planTask.OuterTaskId != null || planTask.OuterTaskToPlanningId != null)
                            {
                                continue;
                            }

                            taskGuids.Add(planTask.GuidId);
                        }

                        // Called even when the list of task ids is empty.
                        await _chatStorageService.RemoveResourceFromTaskChat(resource.ResourceId, taskGuids);
                    }
                }

                if (work != null)
                {
                    // A user whose task right is Read or lower in the enum order is removed; with
                    // no task entry the lifted comparison against null is false, so that user
                    // stays.
                    if (work.UserRights.GetUserRightForResource(resource.ResourceId)?.GetRealAccess() <=
                        AccessLevel.Read)
                    {
                        resourcesToRemove.Add(resource);
                    }
                }
            }

            // A resource listed twice here is harmless, because the second Remove finds nothing.
            foreach (var res in resourcesToRemove)
            {
                resources.Remove(res);
            }
        }

        private void RemoveParticipantsWithoutAccess()
        {
            Chat.Participants = UserCollection.Select(x => x.Model.ResourceId).ToList();
        }

        /// <summary>
        /// Update selected user list
        /// </summary>
        public void UpdateSelectedUserCollection()
        {
            // Rebuilds the participant view from the checked leaf users.
            if (UserCollection != null)
            {
                SelectedUserCollection.Clear();
                SelectedUserCollection.AddRange(UserCollection.Where(x => x.IsSelected));
            }

            _updateChatAttributes?.Invoke();
        }

        private async Task InitChatParticipants(Plan plan, Work work)
        {
            await InitUserCollectionAsync(plan, work);
            if (Chat.Participants == null)
            {
                Chat.Participants = new List<ResourceId>();
            }

            // Fixed participants are appended to the pruned list.
            Chat.Participants.AddRange(_readOnlyResourceIds); // Readonly participants which always must be in chat

            // Distinct drops the duplicates that appending may create, for example an initiator
            // who is also a leaf user.
            Chat.Participants = Chat.Participants.Distinct().ToList();

            // Each leaf's check state is loaded from that user's stored notified flag for this
            // chat.
            await SetSelectedUsers(FilteredUserCollection.ToList());

            // The current user joins only when allowed to save, and only once.
            if (CanSaveParticipants && !Chat.Participants.Contains(ResourceCache.CurrentUserId))
            {
                Chat.Participants.Add(ResourceCache.CurrentUserId);
            }

            UpdateSelectedUserCollection();
            // The participant list is stored first; the save call then writes back the flags just
            // loaded, so every leaf user in the list has a stored flag.
            await _chatStorageService.SetChatParticipants(Chat.Id, Chat.Participants);
            await DoSaveParticipantsCommand(null);
            OnPropertyChanged(nameof(SelectedUserCollection));
            OnPropertyChanged(nameof(UserCollection));
            OnPropertyChanged(nameof(FilteredUserCollection));
            _updateChatAttributes?.Invoke();
        }

        public async Task UpdateIsNotifiedFlag(bool isNotified)
        {
            // Sets the notified flag for the current user only.
            await _chatStorageService.SetIsNotifiedFlag(ResourceCache.CurrentUserId, Chat.Id, isNotified);
            _updateChatAttributes?.Invoke();
        }

        public async Task<bool> GetIsNotifiedFlag()
        {
            return await _chatStorageService.GetIsNotifiedFlag(ResourceCache.CurrentUserId, Chat.Id);
        }

        private bool CanSaveParticipantsCommand(object o)
        {
            return CanSaveParticipants;
        }

        /// <summary>
        /// Sends one flag per leaf user; when a user appears under several groups the first copy
        /// wins, so a checked copy under group A and an unchecked one under group B sends true.
        /// </summary>
        private async Task DoSaveParticipantsCommand(object o)
        {
            var users = new Dictionary<ResourceId, bool>();
            foreach (var user in UserCollection)
            {
                if (!users.ContainsKey(user.Model.ResourceId))
                {
                    users.Add(user.Model.ResourceId, user.IsSelected);
                }
            }

            await _chatStorageService.SetIsNotifiedFlags(Chat.Id, users);
            _updateChatAttributes?.Invoke();
        }

        private async Task DoCancelParticipantsCommand(object o)
        {
            // Reloads the stored flags over the whole tree, dropping checks that were not saved.
            await SetSelectedUsers(ResourceCollection.ToList());
        }

        private async Task SetSelectedUsers(List<SelectedUserViewModel> userCollection)
        {
            foreach (var resource in userCollection)
            {
                // Groups recurse; each leaf makes one service call, awaited in turn.
                if (resource.Resources.Count > 0)
                {
                    await SetSelectedUsers(resource.Resources);
                }
                else
                {
                    resource.IsSelected = await _chatStorageService.GetIsNotifiedFlag(resource.Model.ResourceId, Chat.Id);
                }
            }
        }

        private void OnCollectionChanged(object o,
            NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change the check state; other actions such as Reset leave the
            // items untouched.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (SelectedUserViewModel newItem in e.NewItems)
                {
                    newItem.IsSelected = true;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (SelectedUserViewModel oldItem in e.OldItems)
                {
                    oldItem.IsSelected = false;
                }
            }
        }
    }
}
