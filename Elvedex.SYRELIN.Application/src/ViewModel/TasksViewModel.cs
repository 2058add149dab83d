/*
 * Presents works drawn from one or more plans as a grouped, sortable and filterable list on a
 * Gantt chart, and can open the owning plan focused on a chosen work. The constructor clones the
 * given works, numbers them and gives each a private resource copy and a Gantt resource row. It
 * then registers the grouping, filter and search option groups and applies the initial
 * no-grouping. Each grouping builds a tree of synthetic summary works in _treeTasksGroups; Sort
 * reorders that tree, and ReinitTaskList renumbers it depth-first and flattens it into
 * TasksGroups. Once the view has set GC, each flattening also rebinds the chart, reapplies the
 * filters combined in ComplexFilter and copies expansion and summary values between works and
 * chart activities. Filter state lives in FilterType, NameFilterState and the two check lists, so
 * it carries over when the grouping changes.
 */
using Microsoft.Extensions.DependencyInjection;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Converters;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Tools;
using Elvedex.SYRELIN.WpfTools.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Launcher navigation target that keeps its own copies of the works it shows, and releases the
    /// chart binding and the commands it created when disposed.
    /// </summary>
    public class TasksViewModel : NavigationTargetViewModel, IDisposable
    {
        /// <summary>
        /// Makes the navigation and select-on-chart commands; Dispose releases them through
        /// DisposeCommands.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        /// <summary>
        /// Snapshot of the resource cache list, taken once in the constructor; FillTaskResource
        /// looks up each work's current resource in it.
        /// </summary>
        private readonly List<Resource> _resources;

        /// <summary>
        /// Built on first read of SelectTaskOnChartCommand and reused after that.
        /// </summary>
        private CommandViewModel _selectTaskOnChartCommand;
        /// <summary>
        /// Resolved from the service provider; used only to make the placeholder resource for works
        /// whose model finds no resource.
        /// </summary>
        private readonly IResourcesFactory _resourcesFactory;

        /// <summary>
        /// Tasks must be filled and numbered before GroupingByType, which builds its groups from
        /// it. GC is still null at this point, so the first grouping only builds _treeTasksGroups
        /// and TasksGroups and does no chart work.
        /// </summary>
        public TasksViewModel(IEnumerable<WorkViewModel> tasks, IServiceProvider services) : base(NavigationType.Launcher, services)
        {
            _resources = ResourceCache.AllResourcesList;
            _resourcesFactory = Services.GetService<IResourcesFactory>();

            // FillTaskResource adds one entry per task, so this list has to exist before
            // PrepareTasksForView runs.
            GanttResources = new List<ResourcePlan.ResourceViewModel>();

            // Whether the command can run is left to CanNavigateNext from the base class; the
            // target passed to it must be a work row.
            NavigationCommand =
                _commandsFactory.CreateAsyncRelayCommand(p => OnNavigationCommandAsync(p), p => CanNavigateNext(), GetType().FullName, nameof(NavigationCommand));
            // The works are cloned, so the numbering, indent, resource and schedule changes made
            // below are applied to the clones.
            Tasks = tasks.Select(sourceWork => CopyWorkForTaskView(sourceWork)).ToList();

            PrepareTasksForView();
            InitNavigationCommands();
            // Starts with a single all-activities group, matching the option entry that
            // InitNavigationCommands creates as selected.
            GroupingByType(PlanGroupType.None);
        }

        /// <summary>
        /// Returns a clone that keeps the source's GuidId and OuterTaskId, so the copy can still be
        /// matched to the original; OnNavigationCommandAsync passes GuidId on to the opened plan.
        /// </summary>
        private WorkViewModel CopyWorkForTaskView(WorkViewModel sourceWork)
        {
            var newWork = (WorkViewModel)sourceWork.Clone();
            newWork.GuidId = sourceWork.GuidId;
            newWork.OuterTaskId = sourceWork.OuterTaskId;

            return newWork;
        }

        /// <summary>
        /// Gives the flat task list consecutive TaskID and SortOrder values starting at 1, all at
        /// indent level 1, pins PreferredStartTime to the current StartTime and attaches a resource
        /// to each. For three works the IDs are 1, 2 and 3; the grouping step later renumbers them
        /// through PrepareTaskGroupForView.
        /// </summary>
        private void PrepareTasksForView()
        {
            for (int i = 0; i < Tasks.Count; i++)
            {
                var task = Tasks[i];

                task.TaskID = i + 1;
                task.SortOrder = i + 1;
                task.IndentLevel = 1;
                task.PreferredStartTime = task.StartTime;

                FillTaskResource(task);
            }
        }

        /// <summary>
        /// Replaces the work's resource with a private copy, or with a placeholder of role None
        /// when the work's model finds no resource in the cache, and rewrites the assignment string
        /// for it. A placeholder gets 100 as usage; otherwise the first value of the existing usage
        /// list carries over. A Gantt resource row is then added whose plan schedule comes from
        /// GetWorkPlanSchedule.
        /// </summary>
        private void FillTaskResource(WorkViewModel work)
        {
            var oldResource = work.Model.GetResource(_resources);
            Resource resource;
            decimal usageValue;
            if (oldResource == null)
            {
                resource = _resourcesFactory.CreateFakeResource(ResourceRole.None);
                usageValue = 100;
            }
            else
            {
                resource = (Resource)oldResource.Clone();
                // First() requires at least one usage entry and throws on an empty list; when
                // there are several, only the first value carries over.
                usageValue = work.Resources.ResourcesUsageList().First().Value;
            }

            work.Resource = resource;
            // After this the assignment string names only the copied or placeholder resource, at
            // the chosen usage.
            work.Resources = resource.ResourceId.GetAssigmentsString(usageValue);

            // The row's schedule pairs the new resource with a plan schedule built from the work's
            // parent plan calendar.
            var ganttResource = new ResourcePlan.ResourceViewModel(resource)
            {
                WorkShedule = new WorkShedule
                {
                    Resource = resource,
                    PlanShedule = GetWorkPlanSchedule(work, oldResource != null ? oldResource.ResourceId : default(ResourceId), resource.ResourceId)
                }
            };

            GanttResources.Add(ganttResource);
        }

        /// <summary>
        /// Clones the parent plan's calendar and, if it holds a schedule for the old resource id,
        /// adds a copy of that schedule under the new resource id. With no schedule for the old id,
        /// the plain calendar clone is returned. Requires work.ParentPlan and its Calendar to be
        /// set.
        /// </summary>
        private static PlanShedule GetWorkPlanSchedule(WorkViewModel work, ResourceId oldResourceId, ResourceId newResourceId)
        {
            // The additions below go to this clone, not to the calendar object held by the plan.
            var planSchedule = (PlanShedule)work.ParentPlan.Calendar.Clone();

            var oldResourceSchedule = planSchedule.GetResoursePlanSchedule(oldResourceId);
            if (oldResourceSchedule != null)
            {
                var newResourceSchedule = (ResourcePlanShedule)oldResourceSchedule.Clone();
                newResourceSchedule.ResourceId = newResourceId;
                // The old resource's schedule stays in the clone next to its copy.
                planSchedule.ResourceShedules.Add(newResourceSchedule);
            }

            return planSchedule;
        }

        /// <summary>
        /// Set by the view once the chart exists. Rebinding, filtering, selection and expansion
        /// syncing all use it, and LinearTasksGroups skips the chart while it is null.
        /// </summary>
        public MelleRa.Windows.Controls.Gantt.GanttControl GC { get; set; }
        public IGanttModel GanttModel { get; set; }
        /// <summary>
        /// Only decides whether SelectTaskOnChartCommand can run; the command itself reads the
        /// chart table's selected item.
        /// </summary>
        public IActivity SelectedActivity { get; set; }

        private List<WorkViewModel> _tasks;
        /// <summary>
        /// The cloned works in input order. The grouping methods read it, and group rows are never
        /// added to it.
        /// </summary>
        public List<WorkViewModel> Tasks
        {
            get { return _tasks; }
            private set
            {
                _tasks = value;
                OnPropertyChanged(nameof(Tasks));
            }
        }

        private List<WorkViewModel> _tasksGroups;
        /// <summary>
        /// Flat rows bound to the chart: each group row followed by its direct children, rebuilt by
        /// LinearTasksGroups.
        /// </summary>
        public List<WorkViewModel> TasksGroups
        {
            get { return _tasksGroups; }
            set
            {
                _tasksGroups = value;
                OnPropertyChanged(nameof(TasksGroups));
            }
        }

        private PlanGroupType _groupType;
        /// <summary>
        /// Stored by GroupingByType before the matching grouping method runs.
        /// </summary>
        public PlanGroupType GroupType
        {
            get { return _groupType; }
            set
            {
                _groupType = value;
                OnPropertyChanged(nameof(GroupType));
            }
        }

        /// <summary>
        /// One Gantt resource row per task, in task order, filled during construction.
        /// </summary>
        public List<ResourcePlan.ResourceViewModel> GanttResources { get; private set; }
        /// <summary>
        /// Search text kept between filter passes, so AppliedTasksFilter can restore the search box
        /// and reapply it after a regroup.
        /// </summary>
        public string NameFilterState { get; set; }
        /// <summary>
        /// Current state filter; AppliedTasksFilter reselects the matching menu entry from it.
        /// </summary>
        public ActivityFilterType FilterType { get; set; }

        /// <summary>
        /// Tree of synthetic group works, each holding its member works as ChildTasks. The grouping
        /// methods replace it, Sort reorders it, and ReinitTaskList renumbers and flattens it.
        /// </summary>
        private List<WorkViewModel> _treeTasksGroups;
        private bool _isAscending;
        /// <summary>
        /// Search option group; AppliedTasksFilter writes NameFilterState back into its first item,
        /// and Dispose disposes it.
        /// </summary>
        private CommandGroupViewModel _searchFilterCommand;

        public bool IsAscending
        {
            get { return _isAscending; }
            set
            {
                _isAscending = value;
                OnPropertyChanged(nameof(IsAscending));
            }
        }
        /// <summary>
        /// Last column sorted on; Sort compares the incoming column against it to choose between a
        /// fresh ascending sort and a direction toggle.
        /// </summary>
        public DataGridColumn SortColumn { get; set; }

        public AsyncRelayCommand NavigationCommand { get; private set; }

        /// <summary>
        /// Opens the plan that owns the chosen work and asks it to focus that work by GuidId. A
        /// target that is not a work throws; if UpdatePlanAsync reports false, nothing is
        /// navigated. The plan view model is built with the navigation manager's plan list and
        /// services.
        /// </summary>
        private async Task OnNavigationCommandAsync(object target)
        {
            var navigatedWork = target as WorkViewModel;
            if (navigatedWork is null)
            {
                throw new InvalidOperationException(Resources.NotCorrectNavigationFromTaskList);
            }

            var navigatedPlan = navigatedWork.ParentPlan;

            // The plan is brought up to date, with a backup check requested, before it is opened;
            // a false result stops the navigation here.
            if (!await PlanUpdater.UpdatePlanAsync(navigatedPlan, needCheckBackUp: true, Services.GetService<IPlanService>(), Services.GetService<IDataBaseService>()))
            {
                return;
            }

            var navigatedPlanVm = await PlanViewModel.CreateAsync(
                navigatedPlan, true, NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, NavigationManager.Instance.Services);

            // Set before navigating so the opened plan can locate the same work; this relies on
            // CopyWorkForTaskView having kept the original GuidId.
            navigatedPlanVm.NavigationWorkGuid = navigatedWork.GuidId;

            await NavigationManager.Instance.NavigateAsync(navigatedPlanVm);
        }

        public CommandViewModel SelectTaskOnChartCommand
        {
            get
            {
                return _selectTaskOnChartCommand ?? (_selectTaskOnChartCommand =
                    new CommandViewModel(_commandsFactory.CreateRelayCommand(param => ExecuteSelectTaskOnChart(), param => SelectedActivity != null),
                        Ru.SYRELIN.Localization.Properties.Resources.GoToStartOfWork, "", "", "Space"));
            }
        }

        /// <summary>
        /// Brings the activity selected in the chart's table into view; does nothing when the
        /// selected item is not an activity view.
        /// </summary>
        private void ExecuteSelectTaskOnChart()
        {
            var activity = GC.GanttTable.SelectedItem as IActivityView;
            if (activity != null)
            {
                GC.BringTaskIntoView(activity);
            }
        }

        /// <summary>
        /// Builds three option groups (grouping, state filter and search) and adds each to both
        /// CommandGroups and OptionCommands. ClickGrouping reads OptionCommands[0] and
        /// AppliedTasksFilter reads OptionCommands[1], so those lookups depend on the grouping and
        /// filter groups landing at positions 0 and 1.
        /// </summary>
        private void InitNavigationCommands()
        {
            // Each entry carries its PlanGroupType as Parameter and routes to Grouping; the None
            // entry starts selected, matching the constructor's initial grouping.
            var groups = new CommandGroupViewModel
            {
                Name = Ru.SYRELIN.Localization.Properties.Resources.GroupingHeader,

                Items = new List<object>
                {
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.No, Grouping, true)
                    {Parameter = PlanGroupType.None},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.InitiatorHeader, Grouping)
                    {Parameter = PlanGroupType.Initiator},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.ResourceHeader, Grouping)
                    {Parameter = PlanGroupType.Resource},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.StartDateHeader, Grouping)
                    {Parameter = PlanGroupType.Start},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.EndDateHeader, Grouping)
                    {Parameter = PlanGroupType.End},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.StateHeader, Grouping)
                    {Parameter = PlanGroupType.State},

                    new StateViewModel(Elvedex.SYRELIN.Common.Helpers.ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanHeader, Ru.SYRELIN.Localization.Properties.Resources.PlanHeaderNetwork), Grouping)
                    {Parameter = PlanGroupType.Plan},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.ResponsibleHeader, Grouping)
                    {Parameter = PlanGroupType.Responsible},
                }
            };
            CommandGroups.Add(groups);
            OptionCommands.Add(groups);

            // The state filter offers No, Active, Milestone, Completed and Incompleted; Summary is
            // handled by AppliedTasksFilter and ComplexFilter but has no menu entry here.
            var filter = new CommandGroupViewModel
            {
                Name = Ru.SYRELIN.Localization.Properties.Resources.Filters,
                Items = new List<object>
                {
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.No, Filtering, true)
                    {Parameter = ActivityFilterType.No},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.ActiveTasksFilter, Filtering)
                    {Parameter = ActivityFilterType.Active},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.MilestoneTasksFilter, Filtering)
                    {Parameter = ActivityFilterType.Milestone},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.CompletedTasksFilter, Filtering)
                    {Parameter = ActivityFilterType.Completed},

                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.IncompletedTasksFilter, Filtering)
                    {Parameter = ActivityFilterType.Incompleted},
                }
            };
            CommandGroups.Add(filter);
            OptionCommands.Add(filter);
            // The search item reports its text through FilterByName.
            _searchFilterCommand = new CommandGroupViewModel
            {
                Name = Ru.SYRELIN.Localization.Properties.Resources.Search,
                Items = new List<object>
                {
                    new PlanListSearchCommandViewModel((sender, parameter) => FilterByName(sender, parameter)),
                }
            };

            CommandGroups.Add(_searchFilterCommand);
            OptionCommands.Add(_searchFilterCommand);
        }

        /// <summary>
        /// Regroups from code and then marks the matching grouping entry as selected, so the menu
        /// agrees. If no entry carries that group type, sel is null and only the regrouping
        /// happens.
        /// </summary>
        public void ClickGrouping(PlanGroupType group)
        {
            var sel = OptionCommands[0].Items.FindLast(x => (x as StateViewModel)?.Parameter is PlanGroupType type && type == group) as StateViewModel;
            Grouping(null, group);
            sel?.SetStateWithUpdate(true);
        }

        /// <summary>
        /// Menu callback; the parameter is the entry's PlanGroupType, and the sender is not used.
        /// </summary>
        private void Grouping(StateViewModel sender, object parameter)
        {
            GroupingByType((PlanGroupType)parameter);
        }

        /// <summary>
        /// Builds a new group tree for the type, renumbers and flattens it, reapplies the current
        /// sort and announces TasksGroups. An unlisted enum value returns right after GroupType is
        /// stored, leaving the old tree and rows in place.
        /// </summary>
        private void GroupingByType(PlanGroupType groupType)
        {
            GroupType = groupType;
            switch (GroupType)
            {
                case PlanGroupType.None:
                    NoneGrouping();
                    break;
                case PlanGroupType.Initiator:
                    InitiatorGrouping();
                    break;
                case PlanGroupType.Resource:
                    ResourceGrouping();
                    break;
                case PlanGroupType.Start:
                    StartGrouping();
                    break;
                case PlanGroupType.End:
                    EndGrouping();
                    break;
                case PlanGroupType.State:
                    StateGrouping();
                    break;
                case PlanGroupType.Plan:
                    PlanGrouping();
                    break;
                case PlanGroupType.Responsible:
                    PlanResponsibleGrouping();
                    break;
                default:
                    return;
            }

            // Renumbering and binding happen here as well, so the tree is shown even when no sort
            // column has been chosen, because Sort then returns at once.
            ReinitTaskList();

            // Sort toggles direction when it receives the column already in SortColumn, so
            // flipping first keeps the current direction: ascending becomes false here, and Sort
            // turns it back to true.
            IsAscending = !IsAscending;
            Sort(SortColumn);

            OnPropertyChanged(nameof(TasksGroups));
        }

        /// <summary>
        /// Walks every chart activity view after rebinding. It pushes each work's IsExpanded into
        /// the view, then copies children, duration, end time, parent and effort from the activity
        /// back into the work. Each activity is expected to have a work as its data source.
        /// </summary>
        private void ActivitesObserve()
        {
            for (var i = 0; i < GC.ActivityViews.Count; i++)
            {
                var activityView = GC.ActivityViews[i];
                var activity = activityView.Activity;
                var work = activity.GetDataSource();
                InitActivityIsExpandedProperty(work, activityView);
                InitWorkParametrs(work, activity);
            }
        }

        /// <summary>
        /// ChildTasks is always replaced with the chart's child list. The remaining values are
        /// copied only for works with a parent plan, so synthetic group rows keep the span
        /// GetTaskGroup gave them. Effort uses the activity's cumulative time span when the plan
        /// auto-calculates summary tasks, otherwise its own; either way it is stored in hours, so a
        /// day and a half becomes 36.
        /// </summary>
        private static void InitWorkParametrs(WorkViewModel work, IActivity activity)
        {
            work.ChildTasks = activity.ChildActivities.Select(act => act.GetDataSource()).ToList();

            if (work.ParentPlan != null)
            {
                work.Duration = activity.Duration;
                work.UpdateEndTime(true);
                work.ParentTask = activity.Parent?.GetDataSource();
                work.Effort = work.ParentPlan?.IsAutoCalculateSummaryTask == true
                                  ? activity.CumulativeEffort.TotalHours
                                  : activity.Effort.TotalHours;
            }
        }

        /// <summary>
        /// Only parent rows of non-project works get expansion set, on both the view and its
        /// activity so the two agree.
        /// </summary>
        private static void InitActivityIsExpandedProperty(WorkViewModel work, IActivityView activityView)
        {
            if (!work.IsProjectActivity)
            {
                if (activityView.IsParent)
                {
                    activityView.IsExpanded = work.IsExpanded;
                    activityView.Activity.IsExpanded = work.IsExpanded;
                }
            }
        }

        /// <summary>
        /// Renumbers the current tree and then rebinds the flattened rows; numbering comes first so
        /// the rows are bound with their new TaskID, SortOrder and indent values.
        /// </summary>
        private void ReinitTaskList()
        {
            PrepareTaskGroupForView(-1, 0, _treeTasksGroups);
            LinearTasksGroups(_treeTasksGroups);
        }

        /// <summary>
        /// Depth-first numbering of a tree. Each visited work gets TaskID and SortOrder equal to
        /// index plus one and an IndentLevel equal to its depth from 0, and the last index is
        /// returned so siblings continue after a subtree. Example from (-1, 0): group A with
        /// children a1 and a2, and group B with child b1, get A=1, a1=2, a2=3, B=4, b1=5, with
        /// indent 0 for A and B and 1 for the children; the call returns 4.
        /// </summary>
        private int PrepareTaskGroupForView(int index, int level, List<WorkViewModel> groups)
        {
            level++;
            for (var i = 0; i < groups.Count; i++)
            {
                index++;
                var task = groups[i];
                task.TaskID = index + 1;
                task.SortOrder = index + 1;
                task.IndentLevel = level - 1;
                task.PreferredStartTime = task.StartTime;

                if (groups[i].ChildTasks.Any())
                {
                    // Iterates over a copy of ChildTasks; the returned index lets the next sibling
                    // continue numbering after the whole subtree.
                    index = PrepareTaskGroupForView(index, level, new List<WorkViewModel>(groups[i].ChildTasks));
                }
            }

            return index;
        }

        /// <summary>
        /// Makes a synthetic summary work spanning its members: it starts at the earliest
        /// BaseStartTime and runs to the latest BaseEndTime, with no parent plan and the default
        /// plan schedule as calendar. For members starting on day 3 and day 5 and ending on day 10,
        /// the group starts on day 3 with a 7-day duration. Its TaskID is provisional, because
        /// PrepareTaskGroupForView overwrites it.
        /// </summary>
        private WorkViewModel GetTaskGroup(string name, List<WorkViewModel> taskItems)
        {
            // An empty list yields default(DateTime) through DefaultIfEmpty, and so does a list
            // whose earliest start is the default value; both fall back to today.
            var minStart = taskItems.Select(x => x.BaseStartTime).DefaultIfEmpty().Min();
            if (minStart == default(DateTime))
            {
                minStart = DateTime.Today;
            }

            // Same fallback for the end, so a group with no members starts today and spans zero
            // time.
            var maxEnd = taskItems.Select(x => x.BaseEndTime).DefaultIfEmpty().Max();
            if (maxEnd == default(DateTime))
            {
                maxEnd = DateTime.Today;
            }

            var task = new WorkViewModel
            {
                ParentPlan = null,
                TaskID = Tasks.Count + 1,
                IndentLevel = 0,
                TaskName = name,
                PreferredStartTime = minStart,
                StartTime = minStart,
                Duration = maxEnd - minStart,
                Calendare = { PlanShedule = GlobalSettings.DefaultPlanShedule }
            };

            // Previous start and end come straight from the members, independently of the
            // base-time span above.
            task.PreviousStartTime = taskItems.Min(child => child.PreviousStartTime);
            task.PreviousEndTime = taskItems.Max(child => child.PreviousEndTime);
            task.ChildTasks = taskItems;
            task.IsExpanded = true;
            // Group rows pass their IsExpanded changes to the chart through TaskPropertyChanged;
            // member works are not subscribed here.
            task.PropertyChanged += TaskPropertyChanged;
            return task;
        }

        /// <summary>
        /// Handles only IsExpanded. It finds the first non-null chart view whose activity ID equals
        /// the work's TaskID and copies the flag to it. Nothing happens when the sender is not a
        /// work, the chart is unset or no view matches.
        /// </summary>
        void TaskPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsExpanded":
                    var work = sender as WorkViewModel;
                    if (work == null || GC == null)
                    { break; }

                    var view = GC.ActivityViews.Where(act => act != null).FirstOrDefault(a => a.Activity.ID == work.TaskID);
                    if (view != null)
                    {
                        view.IsExpanded = work.IsExpanded;
                    }
                    break;
            }
        }

        /// <summary>
        /// Flattens only two levels, each group followed by its direct children, into a new
        /// TasksGroups list; deeper descendants are not added as rows. With a chart attached, it
        /// then rebinds, reapplies the filters and syncs values from the new activity views, in
        /// that order.
        /// </summary>
        private void LinearTasksGroups(List<WorkViewModel> tasksGroups)
        {
            TasksGroups = new List<WorkViewModel>();

            foreach (var task in tasksGroups)
            {
                TasksGroups.Add(task);

                if (task.ChildTasks.Any())
                {
                    foreach (var taskItem in task.ChildTasks)
                    {
                        TasksGroups.Add(taskItem);
                    }
                }
            }

            if (GC != null)
            {
                // The chart is detached from the old list before the new one is assigned.
                GC.ItemsSource = null;
                GC.ItemsSource = TasksGroups;
                AppliedTasksFilter();
                ActivitesObserve();
            }
        }

        /// <summary>
        /// A single group holding every task under the all-activities label; that group's
        /// ChildTasks is the Tasks list itself, not a copy.
        /// </summary>
        private void NoneGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            _treeTasksGroups.Add(GetTaskGroup(Ru.SYRELIN.Localization.Properties.Resources.AllActivities, Tasks));
        }

        /// <summary>
        /// One group per distinct initiator, compared with Equals, in order of first appearance;
        /// works with no initiator share a group labelled as without a name.
        /// </summary>
        private void InitiatorGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var initiator in Tasks.Select(x => x.Iniciator).Distinct())
            {
                _treeTasksGroups.Add(GetTaskGroup(initiator?.Name ?? Ru.SYRELIN.Localization.Properties.Resources.WithoutName, Tasks.Where(x => Equals(x.Iniciator, initiator)).ToList()));
            }
        }

        /// <summary>
        /// Groups by the resource name of each work's first activity assignment. Named groups are
        /// appended in first-seen order, while a null or empty name inserts a missing-resource
        /// group at the front. Null and empty are separate distinct keys, so each of them gets its
        /// own group at the front.
        /// </summary>
        private void ResourceGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var resource in Tasks.Select(x => x.Activity.Assignments.FirstOrDefault()?.Resource.ResourceName).Distinct())
            {
                if (String.IsNullOrEmpty(resource))
                {
                    _treeTasksGroups.Insert(0, GetTaskGroup(Ru.SYRELIN.Localization.Properties.Resources.MissResource, Tasks.Where(x => Equals(x.Activity.Assignments.FirstOrDefault()?.Resource.ResourceName, resource)).ToList()));
                }
                else
                {
                    _treeTasksGroups.Add(GetTaskGroup(resource, Tasks.Where(x => Equals(x.Activity.Assignments.FirstOrDefault()?.Resource.ResourceName, resource)).ToList()));
                }
            }
        }

        /// <summary>
        /// Groups by the time-group label GroupTimesConverter gives each start time, with groups in
        /// the order their labels first appear among the tasks.
        /// </summary>
        private void StartGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var dateGroup in Tasks.Select(x => GroupTimesConverter.GetTimeGroupName(x.StartTime)).Distinct())
            {
                _treeTasksGroups.Add(GetTaskGroup(dateGroup, Tasks.Where(x => GroupTimesConverter.GetTimeGroupName(x.StartTime) == dateGroup).ToList()));
            }
        }

        /// <summary>
        /// Same as StartGrouping, but keyed on each task's end time.
        /// </summary>
        private void EndGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var dateGroup in Tasks.Select(x => GroupTimesConverter.GetTimeGroupName(x.EndTime)).Distinct())
            {
                _treeTasksGroups.Add(GetTaskGroup(dateGroup, Tasks.Where(x => GroupTimesConverter.GetTimeGroupName(x.EndTime) == dateGroup).ToList()));
            }
        }

        /// <summary>
        /// One group per distinct status, labelled with that status's entry in the tooltip
        /// description dictionary.
        /// </summary>
        private void StateGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var state in Tasks.Select(x => x.Status).Distinct())
            {
                _treeTasksGroups.Add(GetTaskGroup(TaskInfo.GetStatusToolTipDescriptionDictionary()[state], Tasks.Where(x => Equals(x.Status, state)).ToList()));
            }
        }

        /// <summary>
        /// One group per distinct parent plan, compared with Equals and labelled with the plan
        /// name; every task needs a parent plan here.
        /// </summary>
        private void PlanGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var plan in Tasks.Select(x => x.ParentPlan).Distinct())
            {
                _treeTasksGroups.Add(GetTaskGroup(plan.PlanName, Tasks.Where(x => Equals(x.ParentPlan, plan)).ToList()));
            }
        }

        /// <summary>
        /// Groups by the responsible person of each task's parent plan. Plans with no responsible
        /// person fall into a missing-resource group inserted at the front, and the rest follow in
        /// first-seen order.
        /// </summary>
        private void PlanResponsibleGrouping()
        {
            _treeTasksGroups = new List<WorkViewModel>();

            foreach (var resource in Tasks.Select(x => x.ParentPlan.Responsible).Distinct())
            {
                if (resource is null)
                {
                    _treeTasksGroups.Insert(0, GetTaskGroup(Ru.SYRELIN.Localization.Properties.Resources.MissResource, Tasks.Where(x => Equals(x.ParentPlan.Responsible, null)).ToList()));
                }
                else
                {
                    _treeTasksGroups.Add(GetTaskGroup(resource.Name, Tasks.Where(x => Equals(x.ParentPlan.Responsible, resource)).ToList()));
                }
            }
        }

        /// <summary>
        /// A new column sorts ascending, and the current column reverses direction. The column's
        /// key is applied to the group rows and, separately, to the members inside each group, so
        /// members never leave their group. Column types with no key (None, InfoTask, Status,
        /// Notification and unknown values) return before ReinitTaskList, leaving the rows as they
        /// were but keeping the updated SortColumn and direction.
        /// </summary>
        public void Sort(DataGridColumn column)
        {
            // A null column leaves both the stored column and the direction untouched.
            if (column is null)
            {
                return;
            }

            if (!Equals(column, SortColumn))
            {
                IsAscending = true;
                SortColumn = column;
            }
            else
            {
                IsAscending = !IsAscending;
            }

            switch (DataGridExtension.GetPlanColumnType(SortColumn))
            {
                case PlanColumnType.None:
                default:
                    return;
                case PlanColumnType.Number:
                    // Number sorts by the TaskIDs from the last renumbering, so descending
                    // reverses the current row order; ReinitTaskList then numbers the rows again
                    // in the new order.
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.TaskID).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.TaskID).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.TaskID).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.TaskID).ToList();
                    }

                    break;
                case PlanColumnType.InfoTask:
                case PlanColumnType.Status:
                    return;
                case PlanColumnType.Task:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.FullName).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.FullName).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.FullName).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.FullName).ToList();
                    }

                    break;
                case PlanColumnType.BaseStartTime:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.BaseStartTime).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.BaseStartTime).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.BaseStartTime).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.BaseStartTime).ToList();
                    }

                    break;
                case PlanColumnType.BaseEndTime:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.BaseEndTime).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.BaseEndTime).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.BaseEndTime).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.BaseEndTime).ToList();
                    }
                    break;
                case PlanColumnType.Effort:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.Effort).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.Effort).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.Effort).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.Effort).ToList();
                    }

                    break;
                case PlanColumnType.StartTime:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.StartTime).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.StartTime).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.StartTime).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.StartTime).ToList();
                    }

                    break;
                case PlanColumnType.EndTime:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.EndTime).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.EndTime).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.EndTime).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.EndTime).ToList();
                    }

                    break;
                case PlanColumnType.Duration:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.Duration).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.Duration).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.Duration).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.Duration).ToList();
                    }

                    break;
                case PlanColumnType.Progress:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.ComplitePercent).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.ComplitePercent).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.ComplitePercent).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.ComplitePercent).ToList();
                    }

                    break;
                // Works with no initiator sort as a null name, which the default string ordering
                // places first when ascending.
                case PlanColumnType.Iniciator:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.Iniciator?.Name).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.Iniciator?.Name).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.Iniciator?.Name).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.Iniciator?.Name).ToList();
                    }

                    break;
                // Works with no resource likewise sort as a null name, first when ascending.
                case PlanColumnType.Resource:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.Resource?.Name).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.Resource?.Name).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.Resource?.Name).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.Resource?.Name).ToList();
                    }

                    break;
                case PlanColumnType.ManualCost:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.ManualCost).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.ManualCost).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.ManualCost).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.ManualCost).ToList();
                    }

                    break;
                case PlanColumnType.Cost:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.Cost).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.Cost).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.Cost).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.Cost).ToList();
                    }

                    break;
                case PlanColumnType.Notification:
                    return;
                case PlanColumnType.RealStartTime:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.RealStartTime).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.RealStartTime).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.RealStartTime).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.RealStartTime).ToList();
                    }

                    break;
                case PlanColumnType.RealEndTime:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.RealEndTime).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.RealEndTime).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.RealEndTime).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.RealEndTime).ToList();
                    }

                    break;
                case PlanColumnType.RealEffort:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.RealEffort).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.RealEffort).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.RealEffort).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.RealEffort).ToList();
                    }

                    break;
                case PlanColumnType.RealCost:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.RealCost).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.RealCost).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.RealCost).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.RealCost).ToList();
                    }

                    PrepareTaskGroupForView(-1, 0, _treeTasksGroups);
                    LinearTasksGroups(_treeTasksGroups);
                    break;
                case PlanColumnType.Plan:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.ParentPlan?.PlanName).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.ParentPlan?.PlanName).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.ParentPlan?.PlanName).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.ParentPlan?.PlanName).ToList();
                    }

                    break;
                case PlanColumnType.Priority:
                    _treeTasksGroups = IsAscending
                        ? _treeTasksGroups.OrderBy(x => x.Priority).ToList()
                        : _treeTasksGroups.OrderByDescending(x => x.Priority).ToList();

                    foreach (var group in _treeTasksGroups)
                    {
                        group.ChildTasks = IsAscending
                            ? group.ChildTasks.OrderBy(x => x.Priority).ToList()
                            : group.ChildTasks.OrderByDescending(x => x.Priority).ToList();
                    }

                    break;
            }
            // Renumbers and rebinds so TaskID, SortOrder and indent follow the new order.
            ReinitTaskList();
        }

        /// <summary>
        /// State filter menu callback: stores the chosen filter and reapplies all filters.
        /// </summary>
        private void Filtering(StateViewModel sender, object parameter)
        {
            FilterType = (ActivityFilterType)parameter;
            AppliedTasksFilter();
        }

        /// <summary>
        /// Search callback: the parameter is the search text, and storing it in NameFilterState
        /// keeps it for later filter passes.
        /// </summary>
        private async void FilterByName(PlanListSearchCommandViewModel sender, object parameter)
        {
            NameFilterState = (string)parameter;
            AppliedTasksFilter();
        }

        /// <summary>
        /// Reapplies the stored filters to the chart after first syncing the state menu and the
        /// search box to that state. When there is no search text, both check lists are absent or
        /// all checked, and the state filter is No, the chart's filters are reset instead.
        /// Otherwise ComplexFilter becomes the chart's filter callback. For Summary, the chart is
        /// told to keep summary tasks visible for that one Filter call only. GC must be set.
        /// </summary>
        public void AppliedTasksFilter()
        {
            (OptionCommands[1].Items.FindLast(x => (x as StateViewModel)?.Parameter is ActivityFilterType type && type == FilterType) as StateViewModel)?.SetStateWithUpdate(true);

            var searchFilter = _searchFilterCommand.Items.FirstOrDefault() as PlanListSearchCommandViewModel;
            if (searchFilter != null)
            {
                searchFilter.Text = NameFilterState;
            }

            if (string.IsNullOrEmpty(NameFilterState)
                && (ResourceFilterList == null || ResourceFilterList.IsAllChecked == true)
                && (InitiatorFilterList == null || InitiatorFilterList.IsAllChecked == true)
                && FilterType == ActivityFilterType.No)
            {
                GC.ResetFilters();
                return;
            }
            switch (FilterType)
            {
                case ActivityFilterType.No:
                case ActivityFilterType.Active:
                case ActivityFilterType.Milestone:
                case ActivityFilterType.Completed:
                case ActivityFilterType.Incompleted:
                    GC.FilterActivites = ComplexFilter;
                    GC.Filter();
                    break;
                case ActivityFilterType.Summary:
                    // Fresh options are created for each Summary pass, and the flag is set only
                    // around this one Filter call.
                    GC.FilterOptions = new FilterOptions();
                    GC.FilterOptions.AlwaysShowSummaryTask = true;
                    GC.FilterActivites = new FilterActivitesCallback(ComplexFilter);
                    GC.Filter();
                    GC.FilterOptions.AlwaysShowSummaryTask = false;
                    break;
            }
        }

        /// <summary>
        /// Chart filter callback: an activity is shown only when it passes the state filter (which
        /// No always passes) and also the name, resource and initiator filters. For example, under
        /// Active with search text set, a started task is still hidden unless its name contains
        /// that text.
        /// </summary>
        private bool ComplexFilter(IActivity activity)
        {
            var activityFilter = true;

            switch (FilterType)
            {
                case ActivityFilterType.Active:
                    activityFilter = ActiveTasksFilter(activity);
                    break;
                case ActivityFilterType.Milestone:
                    activityFilter = MilestoneTaskFilter(activity);
                    break;
                case ActivityFilterType.Completed:
                    activityFilter = CompletedTasksFilter(activity);
                    break;
                case ActivityFilterType.Incompleted:
                    activityFilter = IncompletedTasksFilter(activity);
                    break;
                case ActivityFilterType.Summary:
                    activityFilter = SummaryTasksFilter(activity);
                    break;
                case ActivityFilterType.No:
                    break;
            }

            return activityFilter && NameFilter(activity) && ResourceFilter(activity) && InitiatorFilter(activity);
        }

        /// <summary>
        /// Check lists for resource and initiator filtering, assigned from outside. A null or empty
        /// list imposes no restriction, and an all-checked list lets AppliedTasksFilter reset the
        /// chart when nothing else is active.
        /// </summary>
        public CheckedResources ResourceFilterList { get; set; }
        public CheckedResources InitiatorFilterList { get; set; }

        /// <summary>
        /// Keeps an activity whose work's resource id value equals that of any checked entry, so
        /// with a non-empty list and nothing checked every activity fails. An activity without a
        /// work data source also fails. A work without a resource matches a checked entry without a
        /// resource, since both sides are null.
        /// </summary>
        private bool ResourceFilter(IActivity activity)
        {
            if (ResourceFilterList == null || ResourceFilterList.Resources.Count == 0)
            {
                return true;
            }

            var work = activity.GetDataSource();
            if (work is null)
            {
                return false;
            }

            return ResourceFilterList.Resources.Any((x) =>
            {
                if (x.IsChecked)
                {
                    return work.Resource?.ResourceId.Value == x.Resource?.ResourceId.Value;
                }

                return false;
            });
        }

        /// <summary>
        /// Same rules as ResourceFilter, applied to the work's initiator instead of its resource.
        /// </summary>
        private bool InitiatorFilter(IActivity activity)
        {
            if (InitiatorFilterList == null || InitiatorFilterList.Resources.Count == 0)
            {
                return true;
            }

            var work = activity.GetDataSource();
            if (work is null)
            {
                return false;
            }

            return InitiatorFilterList.Resources.Any((x) =>
            {
                if (x.IsChecked)
                {
                    return work.Iniciator?.ResourceId.Value == x.Resource?.ResourceId.Value;
                }

                return false;
            });
        }

        /// <summary>
        /// Case-insensitive substring test on the activity name, done by lower-casing both sides;
        /// empty search text passes everything. For example, "Rev" matches "Design review".
        /// </summary>
        private bool NameFilter(IActivity activity)
        {
            if (string.IsNullOrEmpty(NameFilterState))
            {
                return true;
            }

            if (activity.ActivityName.ToLower().Contains(NameFilterState.ToLower()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Active means the work's status is Start.
        /// </summary>
        private bool ActiveTasksFilter(IActivity activity)
        {
            return activity.GetDataSource().Status == Elvedex.SYRELIN.Data.Models.TaskStatus.Start;
        }

        /// <summary>
        /// Milestone status is read from the chart activity itself, not from the work.
        /// </summary>
        private bool MilestoneTaskFilter(IActivity activity)
        {
            return activity.IsMilestone;
        }

        private bool CompletedTasksFilter(IActivity activity)
        {
            return activity.GetDataSource().IsCompleted;
        }

        private bool IncompletedTasksFilter(IActivity activity)
        {
            return !activity.GetDataSource().IsCompleted;
        }

        /// <summary>
        /// Summary keeps works marked as parents.
        /// </summary>
        private bool SummaryTasksFilter(IActivity activity)
        {
            return activity.GetDataSource().IsParent;
        }

        /// <summary>
        /// Clears and drops the task lists, detaches and drops the chart, and disposes the search
        /// option group and the factory's commands. It expects the lists, the chart and the search
        /// group to exist, so it belongs after the view has attached GC.
        /// </summary>
        public void Dispose()
        {
            TasksGroups.Clear();
            TasksGroups = null;
            Tasks.Clear();
            Tasks = null;
            GC.ItemsSource = null;
            GC = null;
            _searchFilterCommand.Dispose();
            _commandsFactory.DisposeCommands();
        }
    }
}
