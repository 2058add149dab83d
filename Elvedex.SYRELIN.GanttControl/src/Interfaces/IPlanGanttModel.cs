using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using SchedulingExtensions = Telerik.Windows.Controls.Scheduling.SchedulingExtensions;


using MelleRa.GanttControls.HierarchicalModel;
using NewDependencyAddScenarioType = MelleRa.Windows.Controls.Gantt.NewDependencyAddScenarioType;
using MelleRa.Windows.Controls.Gantt.Model;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    using Elvedex.SYRELIN.GanttControl.Models;
    using Elvedex.SYRELIN.GanttControl.Models.Addings;

    /// <summary>
    /// The plan model: it owns activities, dependencies, resources and the work schedule, and does
    /// time calculations against that schedule. Enumerating it goes over its activities.
    /// </summary>
    public interface IPlanGanttModel : IEnumerable, IDisposable  
    {
        Boolean IsDisposed { get; set; }
        
        /// <summary>
        /// Creates an activity; the overload with addToBoundList also says whether it joins the
        /// bound list.
        /// </summary>
        IPlanActivity CreateNewActivity (IPlanActivityBoundObject optionalArg); 
        Int32 GetNewSortOrder ();

        IPlanActivity CreateNewActivity(IPlanActivityBoundObject optionalArg, Boolean addToBoundList);

        /// <summary>
        /// Moves an activity under newParent at newIndex and returns an Int32 result.
        /// </summary>
        Int32 ReparentActivity(IPlanActivity activity, IPlanActivity newParent, Int32 newIndex);

        /// <summary>
        /// Create and add new Dependency, for one call only.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        IPlanActivityDependency CreateNewDependency(IPlanActivity from, IPlanActivity to);

        /// <summary>
        /// Create new Dependency, for one call only.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="dt"></param>
        /// <param name="lag"></param>
        /// <returns></returns>
        IPlanActivityDependency CreateNewDependency(IPlanActivity from, IPlanActivity to, DependencyType dt, TimeSpan lag);

        /// <summary>
        /// Create new Dependencies, for one call only. New dependencies will be added to the gantt model.
        /// </summary>
        /// <param name="to">Successor activity.</param>
        /// <param name="predecessorIndexes">String with predecessor indexes should be divident by ';'.</param>
        /// <returns>List of created dependencies.</returns>
        IPlanActivityDependency[] CreateNewDependency(IPlanActivity to, String predecessorIndexes);

        /// <summary>
        /// AllActivities is a flat list; Activities is the hierarchical collection.
        /// </summary>
        List<IPlanActivity> AllActivities { get; } 
        ActivitiesCollection Activities { get; }

        /// <summary>
        /// Filtered activities collection.
        /// </summary>
        IEnumerable VisibleActivities { get; }

        DependenciesCollection Dependencies { get; }

        GanttResourcesCollection GanttResources { get; }

        WorkTimeSchedule WorkTimeSchedule { get; set; }

        /// <summary>
        /// Get new Id for activity.
        /// </summary>
        /// <returns></returns>
        Int32 GetNewId();

        /// <summary>
        /// Gets an activity from the gantt model.
        /// 
        /// </summary>
        IPlanActivity this[Int32 id] { get; }

        /// <summary>
        /// The activity that stands for the whole project.
        /// </summary>
        IPlanActivity ProjectActivity { get; }

        /// <summary>
        /// Determines whether dependencies created between tasks
        /// responsible for syncronizing those two tasks. E.g.
        /// when this is true and A depends on B, when A is moved
        /// to a different time then B will follow.
        /// </summary>
        Boolean EnforceDependencyConstraints { get; set; }
        
        /// <summary>
        /// Determines whether to save dependency information
        /// </summary>
        Boolean ValidateDependencySetting { get; set; }

        /// <summary>
        /// When true, summary task times are worked out from their children.
        /// </summary>
        Boolean AutoCalculateSummaryTaskTimes { get; set; }

        /// <summary>
        /// Determines whether in progress tasks can be opstopped by instance the mode of work has changed.
        /// </summary>
        Boolean CanShiftInProgressTasks { get; set; }

        void RemoveActivity(IPlanActivity activity);

        /// <summary>
        /// Checks whether a link from one activity to another may be added; the overloads add the
        /// add scenario, dependency type and lag.
        /// </summary>
        Boolean CanAddNewDependency(IPlanActivity from, IPlanActivity to);

        Boolean CanAddNewDependency(IPlanActivity from, IPlanActivity to, NewDependencyAddScenarioType addType);

        Boolean CanAddNewDependency(IPlanActivity from, IPlanActivity to, NewDependencyAddScenarioType addType, DependencyType dependencyType, TimeSpan lag);

        /// <summary>
        /// This is called prior to an indent or outdent operation
        /// in order to set child activities' IndentLevel property
        /// properly.
        /// </summary>
        /// <param name="newParent"></param>
        /// <param name="newChild"></param>
        void PrepareParenting(IPlanActivity newParent, IPlanActivity newChild);

        /// <summary>
        /// Gives the start and end that fit the schedule for the effort, through the ref arguments.
        /// </summary>
        void ConvertToValidTimes(DateTime start, TimeSpan effort, WorkTimeSchedule schedule, 
                                 ref DateTime adjustedStart, ref DateTime adjustedEnd);

        /// <summary>
        /// The schedule is optional; when it is null the model decides which schedule applies.
        /// </summary>
        DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort, WorkTimeSchedule schedule = null);

        /// <summary>
        /// GetStart and GetEnd move from one end by the effort in working time.
        /// </summary>
        DateTime GetStart(DateTime endTime, TimeSpan effort);
        DateTime GetEnd(DateTime startTime, TimeSpan effort);

        /// <summary>
        /// Applies the preferred start to the activity, limited by limitTimeTo.
        /// </summary>
        void ApplyPreferredStartTimeOnActivity(IPlanActivity activity, DateTime limitTimeTo);
        
        /// <summary>
        /// Adjusts the given new start time to the nearest available working time.
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="effort"></param>
        /// <returns></returns>
        DateTime AdjustStartTime(DateTime startTime, TimeSpan effort);
        /// <summary>
        /// Per-activity form of AdjustStartTime, so the activity's own data can be used.
        /// </summary>
        DateTime AdjustStartTime(IPlanActivity activity, DateTime startTime);

        TimeSpan AdjustEffort(IPlanActivity activity, TimeSpan newEffort);

        DateTime ComputeEndTime(IPlanActivity activity);

        TimeSpan ComputeDuration(IPlanActivity activity);

        /// <summary>
        /// Compute effort based on the suggested end time.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="suggestedEndTime"></param>
        /// <returns></returns>
        TimeSpan ComputeEffort(IPlanActivity activity, DateTime suggestedEndTime);

        /// <summary>
        /// Turns calendar duration into working effort for the activity.
        /// </summary>
        TimeSpan ConvertDurationToEffort(TimeSpan duration, IPlanActivity activity);

        /// <summary>
        /// Clears every activity's max-time cache mark so the values are worked out again.
        /// </summary>
        void ResetAllMaxTimeCacheCalculatedMarks();

        Int32 ActivitiesCount { get; }

        /// <summary>
        /// Raised when an activity is added or removed.
        /// </summary>
        event NewActivityAddedEventHandler NewActivityAdded;
        event ActivityEventHandler ActivityRemoved;

        void ShowCriticalActivities(Boolean show);

        /// <summary>
        /// Levels resource usage from start; includeCompletingTasks says whether tasks that are
        /// being completed take part; movable, when given, holds the only tasks that may move.
        /// </summary>
        void LevelResources(Boolean includeCompletingTasks, DateTime start, ICollection<IPlanActivity> movable = null);

        Boolean AdjustDurationOnAssignment { get; set; }
        
        /// <summary>
        /// Number of hours in one unit of a lag string.
        /// </summary>
        Double LagStringUnitsInHours { get; set; }
        
        /// <summary>
        /// Filters activities through the callback; options say whether hidden activities are taken
        /// and summaries left out.
        /// </summary>
        void Filter(FilterActivitesCallback callback, FilterOptions options);
        CustomProgressCalculationCallback CustomProgressCalculation { get; }

        /// <summary>
        /// Activities to which the given resource is assigned.
        /// </summary>
        ObservableCollection<IPlanActivity> GetResourceActivityList(IGanttResource resource);
        
        #region Events
        
        /// <summary>
        /// Called when the gantt model need to decide whether it should enforce dependency constraints
        /// on the given preceding and successor activities.
        /// </summary>
        event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;
        /// <summary>
        /// Raised so a handler can provide an activity's default WBS id.
        /// </summary>
        event ProvideDefaultWbsidHandler ProvideDefaultWbsid;
        
        /// <summary>
        /// Determines whether the Gantt model will record all property changes that occurs
        /// on the model.
        /// </summary>
        Boolean RecordLatestPropertyChanges { get; set; }

        /// <summary>
        /// Clear the property changes cache.
        /// </summary>
        void ClearPropertyChangesCache();
        
        /// <summary>
        /// Give the instruction to GanttChart on what to do when the Expand event by GanttModel
        /// </summary>
        event Action<IPlanActivity> OnExpandActivity;
        /// <summary>
        /// Raises OnExpandActivity for the GanttChart to act on; CollapseActivity does the same
        /// with OnCollapseActivity.
        /// </summary>
        void ExpandActivity(IPlanActivity activity);

        /// <summary>
        /// Give the instruction to GanttChart on what to do when the Collapse event by GanttModel
        /// </summary>
        event Action<IPlanActivity> OnCollapseActivity;
        void CollapseActivity(IPlanActivity activity);
        IDateRange DateRange { get; set; }
        /// <summary>
        /// Raised when the model's date range changes; UpdateDateRange works the range out again.
        /// </summary>
        event Action<VisibleRange> OnDateRangeChanged;
        void UpdateDateRange();
        /// <summary>
        /// Indents or outdents a set of activities at once.
        /// </summary>
        void IndentActivities(IEnumerable<IPlanActivity> activities);
        void OutdentActivities(IEnumerable<IPlanActivity> activities);

        #endregion
    }
}
