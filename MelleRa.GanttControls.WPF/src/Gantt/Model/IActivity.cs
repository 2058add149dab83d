/*
 * Describes an activity as the Gantt model sees it, in four groups: identity and place in the
 * tree, times and work schedule, limits on start and end, and resource and dependency links. It
 * raises property change notices and is disposable. It adds its own events for changes to the
 * child list, moves of vertical position and start time adjustment by constraints. Only the
 * contract is declared here, so how times are computed and kept up to date is left to
 * implementers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A task of a Gantt model: its times, hierarchy, resources and time constraints.
    /// </summary>
    public interface IActivity : INotifyPropertyChanged, IDisposable
    {
        #region Identity and hierarchy

        int ID { get; set; }

        int SortOrder { get; set; }

        int Index { get; set; }

        int DisplayIndex { get; set; }

        string ActivityName { get; set; }

        string WBSID { get; set; }

        string DefaultWBSID { get; set; }

        IActivity Parent { get; set; }

        ActivitiesCollection ChildActivities { get; }

        bool IsParent { get; }

        bool IsMilestone { get; }

        bool IsExpanded { get; set; }

        bool IsVisible { get; set; }

        bool IsFilteredOut { get; set; }

        bool IsReadOnly { get; set; }

        IDictionary<string, object> Properties { get; }

        LatestPropertyChangesList LatestPropertyChanges { get; }

        event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        event EventHandler VerticalPositionChanged;

        #endregion

        #region Times

        DateTime StartTime { get; set; }

        DateTime PreferredStartTime { get; set; }

        DateTime EndTime { get; set; }

        TimeSpan Duration { get; set; }

        TimeSpan Effort { get; set; }

        TimeSpan CumulativeEffort { get; }

        double ProgressPercent { get; set; }

        DateTime ProgressEndTime { get; }

        WorkTimeSchedule Schedule { get; set; }

        bool IsStartTimeBlockedForCorrection { get; set; }

        bool IsEndTimeBlockedForCorrection { get; set; }

        /// <summary>
        /// Receives a default schedule as an argument, so the caller supplies the fallback
        /// alongside the activity's own Schedule.
        /// </summary>
        WorkTimeSchedule GetScheduleToPlotWith(WorkTimeSchedule defaultSchedule);

        /// <summary>
        /// CalcStartTime and CalcEndTime are a pair working in opposite directions: one takes an
        /// end and gives a start, the other takes a start and gives an end.
        /// </summary>
        DateTime CalcStartTime(DateTime endTime);

        DateTime CalcEndTime(DateTime startTime);

        TimeSpan CalcDuration(DateTime start, DateTime end);

        void ShiftForwardTo(DateTime startTime);

        void AdjustIndentTimes(IActivity newParent);

        void RaiseBeforeActivityStartTimeChanging();

        void RaiseActivityStartTimeChanged();

        event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        #endregion

        #region Time constraints

        DateTime MinStartTime { get; }

        DateTime MaxStartTime { get; }

        DateTime MinEndTime { get; }

        DateTime MaxEndTime { get; }

        /// <summary>
        /// These are settable marks for the MaxStartTime and MaxEndTime values;
        /// IGanttModel.ResetAllMaxTimeCacheCalculatedMarks is the model-wide member declared beside
        /// them.
        /// </summary>
        bool IsMaxStartTimeCalculated { get; set; }

        bool IsMaxEndTimeCalculated { get; set; }

        /// <summary>
        /// The predcessorsById flag is passed in by the caller for the predecessor lookup, and
        /// CalcMinEndTime adds an optional calcWithoutChildren, false by default.
        /// </summary>
        DateTime CalcMinStartTime(bool predcessorsById);

        DateTime CalcMinEndTime(bool predcessorsById, bool calcWithoutChildren = false);

        void RecalcTimeConstraints(bool dependenciesById);

        bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer, IDictionary<IActivity, DateTime> taskFinishConstraints);

        #endregion

        #region Resources and dependencies

        ResourceAssignmentCollection Assignments { get; }

        string PredecessorIndexString { get; }

        void OnAddedPredecessorDependency(IActivityDependency dependency);

        void OnRemovedPredecessorDependency(IActivityDependency dependency);

        void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args);

        #endregion
    }
}
