/*
 * Declares a whole Gantt project: the activity tree and flat list, the dependencies and resources,
 * settings that switch scheduling rules on and off, and the time arithmetic that turns a start,
 * effort and schedule into valid times. Callers create and remove activities and dependencies
 * through it and learn of changes through its events. The indexer finds an activity by integer id,
 * while Activities and AllActivities give an observable collection and an array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A Gantt project model: its activities, dependencies and resources, and the scheduling rules
    /// that keep their times valid.
    /// </summary>
    public interface IGanttModel : IDisposable
    {
        #region Contents

        IActivity this[int id] { get; }

        ObservableCollection<IActivity> Activities { get; }

        IActivity[] AllActivities { get; }

        DependenciesCollection Dependencies { get; }

        GanttResourcesCollection GanttResources { get; }

        IActivity CreateNewActivity(object optionalArg);

        /// <summary>
        /// The addToBoundList overload lets the caller choose whether the new activity also goes
        /// into the bound list; the shorter overload leaves that choice to the implementer.
        /// </summary>
        IActivity CreateNewActivity(object optionalArg, bool addToBoundList);

        void RemoveActivity(IActivity parent, IActivity activity);

        void PrepareParenting(IActivity newParent, IActivity newChild);

        void UpdateSortOrderFrom(IActivity activity);

        void Filter(FilterActivitesCallback callback, FilterOptions options);

        ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource);

        List<IActivity> GetCriticalActivities(TimeSpan timeBuffer);

        void LevelResources(bool includeCompletingTasks, DateTime start);

        event NewActivityAddedEventHandler NewActivityAdded;

        event ActivityEventHandler ActivityRemoved;

        event ProvideDefaultWBSIDHandler ProvideDefaultWBSID;

        #endregion

        #region Settings

        WorkTimeSchedule WorkTimeSchedule { get; set; }

        bool AdjustDurationOnAssignment { get; set; }

        bool AutoCalculateSummaryTaskTimes { get; set; }

        bool CanShiftInProgressTasks { get; set; }

        bool EnforceDependencyConstraints { get; set; }

        bool ValidateDependencySetting { get; set; }

        double LagStringUnitsInHours { get; set; }

        bool RecordLatestPropertyChanges { get; set; }

        CustomProgressCalculationCallback CustomProgressCalculation { get; }

        event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;

        #endregion

        #region Times

        /// <summary>
        /// There are two AdjustStartTime overloads: one works from an activity, the other from a
        /// bare start and effort with no activity needed.
        /// </summary>
        DateTime AdjustStartTime(IActivity activity, DateTime startTime);

        DateTime AdjustStartTime(DateTime startTime, TimeSpan effort);

        TimeSpan AdjustEffort(IActivity activity, TimeSpan newEffort);

        DateTime ComputeEndTime(IActivity activity);

        TimeSpan ComputeDuration(IActivity activity);

        TimeSpan ComputeEffort(IActivity activity, DateTime suggestedEndTime);

        TimeSpan ConvertDurationToEffort(TimeSpan duration, IActivity activity);

        DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort);

        /// <summary>
        /// Gives its two results, the adjusted start and end, through its ref arguments instead of
        /// a return value, so both must be assigned before the call, as C# requires for ref.
        /// </summary>
        void ConvertToValidTimes(DateTime start, TimeSpan effort, WorkTimeSchedule schedule, ref DateTime adjustedStart, ref DateTime adjustedEnd);

        DateTime GetStart(DateTime endTime, TimeSpan effort);

        void ApplyPreferredStartTimeOnActivity(IActivity activity, DateTime limitTimeTo);

        void ResetAllMaxTimeCacheCalculatedMarks();

        #endregion

        #region Dependencies

        IActivityDependency CreateNewDependency(IActivity from, IActivity to);

        IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag);

        bool CanAddNewDependency(IActivity from, IActivity to);

        /// <summary>
        /// Each of the three CanAddNewDependency overloads adds more to check: first the scenario
        /// type, then the dependency type and lag. This lets a validator judge a dependency before
        /// CreateNewDependency makes it.
        /// </summary>
        bool CanAddNewDependency(IActivity from, IActivity to, NewDependencyAddScenarioType addType);

        bool CanAddNewDependency(IActivity from, IActivity to, NewDependencyAddScenarioType addType, DependencyType dependencyType, TimeSpan lag);

        #endregion
    }
}
