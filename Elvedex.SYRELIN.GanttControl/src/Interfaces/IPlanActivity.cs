/*
 * Sets out the full contract for a plan activity in the Gantt model. It joins the Telerik task,
 * date-range, hierarchy, dependency and resource interfaces with disposal, change notification,
 * per-attribute events, the project-activity flag and correction blocking. Beyond identity and
 * outline fields, it carries scheduling data: preferred start, effort, work schedule and
 * dependencies. It also has Calc methods and Min/Max bounds for time constraints. The Raise
 * methods come in before/after pairs for start and duration. The resize behavior calls the Before
 * method, edits the times, then calls the changed method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;


using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    using Elvedex.SYRELIN.GanttControl.Models;
    using Elvedex.SYRELIN.GanttControl.Models.Addings;

    /// <summary>
    /// Because of these base interfaces, an implementation can be passed anywhere the Telerik gantt
    /// code expects an IGanttTask, IDateRange or IDependant.
    /// </summary>
    public interface IPlanActivity : /*Telerik Interfaces*/ IGanttTask, IDateRange, IResourceContainer, IHierarchical, IStateProvider, IMilestone, ISummary, IEditableHierarchical, IDependant, 
                                    
                                        // Additionals
                                        IDisposable, INotifyPropertyChanged, IActivityAttributesChanged, ISyrelinProjectActivity, ITimeBlockedForCorrection
    {
        #region Declaration value of properties for serialization service

        Int32 Id { get; set; }
        Int32 IndentLevel { get; }
        Int32 SortOrder { get; }
        String Wbsid { get; set; }
        Boolean IsAutoWbsid { get; }
        String DefaultWbsid { get; set; }

        TimeSpan GetWorkingHoursTimeSpan();


        DateTime PreferredStart { get; set; }

        /// <summary>
        /// Gets or sets the effort of this part.
        /// </summary>
        TimeSpan Effort { get; set; }

        /// <summary>
        /// Read-only, unlike Effort above, which callers may set.
        /// </summary>
        TimeSpan CumulativeEffort { get; }

        ///<summary>
        /// Gets or sets the source Time
        ///</summary>
        IPlanActivity Times { get; set; } 


        ///<summary>
        /// Gets or sets the dependency index string
        ///</summary>
        String PredecessorIndexString { get; set; }

        void AddDependency(IPlanActivityDependency dependency);
        void RemoveDependency(IPlanActivityDependency dependency);
        /// <summary>
        /// When called with no argument, check is false.
        /// </summary>
        void ClearCachedEnd(bool check = false);

        WorkTimeSchedule Schedule { get; set; }
        
        DateTime ProgressEnd { get; }
        IPlanActivity Parent { get; set; }

        Boolean IsReadOnly { get; set; }
        Boolean IsExpanded { get; set; }
        Boolean IsVisible { get; set; }
        Boolean IsFilteredOut { get; set; }

        Int32 DisplayIndex { get; }

        Int32 Index { get; }

        /// <summary>
        /// Assignments and ChildActivities return the collections themselves, so callers change
        /// them in place rather than replacing them.
        /// </summary>
        ResourceAssignmentCollection Assignments { get; }

        ActivitiesCollection ChildActivities { get; }

        /// <summary>
        /// A string-keyed bag of extra values attached to the activity.
        /// </summary>
        IDictionary<String, Object> Properties { get; }

        #endregion

        event NotifyCollectionChangedEventHandler ChildCollectionChanged;
        event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        void ShiftForwardTo(DateTime newStartTime);

        IPlanActivity CreateNewChildActivity(IPlanActivityBoundObject optionalArg);

        void OnAddedPredecessorDependency(IPlanActivityDependency dependency);
        void OnRemovedPredecessorDependency(IPlanActivityDependency dependency);
        
        /// <summary>
        /// Criticality depends on three inputs: the project finish constraint, a deadline buffer
        /// and a per-activity finish constraint map keyed by activity.
        /// </summary>
        Boolean IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer, IDictionary<IPlanActivity, DateTime> taskFinishConstraints);
        
        LatestPropertyChangesList LatestPropertyChanges { get; }

        void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args);
        
        WorkTimeSchedule GetScheduleToPlotWith(WorkTimeSchedule defaultSchedule);
        
        #region Different End and Start calculations methods
        
        DateTime CalcMinStart(Boolean predcessorsById);
        /// <summary>
        /// Any exclusion flags that are left out default to false.
        /// </summary>
        DateTime CalcMaxStart(Boolean successorsById, Boolean calcWithoutChildren = false, Boolean calcWithoutParents = false);
        DateTime CalcMinEnd(Boolean predcessorsById, Boolean calcWithoutChildren = false);
        DateTime CalcMaxEnd(Boolean successorsById, Boolean calcWithoutParents = false);
        
        /// <summary>
        /// CalcStart works back from an end time, CalcEnd works forward from a start time, and
        /// CalcDuration measures between two given times.
        /// </summary>
        DateTime CalcStart(DateTime endTime);
        DateTime CalcEnd(DateTime startTime);
        TimeSpan CalcDuration(DateTime start, DateTime end);
        #endregion
        /// <summary>
        /// These bounds are read-only; RecalcTimeConstraints and ResetTimeConstraints below are the
        /// members that change them.
        /// </summary>
        DateTime MinStart { get; }
        DateTime MaxStart { get; }
        DateTime MinEnd { get; }
        DateTime MaxEnd { get; }
        TimeSpan MinDuration { get; }
        TimeSpan MaxDuration { get; }
        
        TimeSpan MinEffort { get; }
        TimeSpan MaxEffort { get; }
        
        
        /// <summary>
        /// These flags can be set from outside, unlike the Min/Max values they accompany.
        /// </summary>
        Boolean IsMaxStartCalculated { get; set; }
        Boolean IsMaxEndCalculated { get; set; }
        
        /// <summary>
        /// Recalculate the Min MaxStart, MaxEnd, MinEnd (StartPrefered and Relative Dependancies)
        /// </summary>
        void RecalcTimeConstraints(Boolean dependenciesById);
        
        /// <summary>
        /// Resets all Min and Max Timings back to the Start Times
        /// </summary>
        void ResetTimeConstraints();
    
        DateTime ConstraintedStart { get; set; }
        DateTime ConstraintedEnd { get; set; }
        
        // GanttModel
        IPlanGanttModel Model { get; set; }
        
        // Indent events
        void AdjustIndentTimes(IPlanActivity newParent);
        
        // Activity changes
        
        event EventHandler<EventArgs> BeforeActivityStartTimeChanging;
        /// <summary>
        /// SyrelinResizeBehavior calls this before pushing its undo entry and changing the start,
        /// and calls RaiseActivityStartTimeChanged afterwards.
        /// </summary>
        void RaiseBeforeActivityStartTimeChanging();
        
        event EventHandler<EventArgs> ActivityStartTimeChanged;
        void RaiseActivityStartTimeChanged();

        event EventHandler<EventArgs> BeforeActivityDurationChanging;
        /// <summary>
        /// For an end-edge drag, the resize behavior brackets its change to the end with this call
        /// and RaiseActivityDurationChanged.
        /// </summary>
        void RaiseBeforeActivityDurationChanging();

        event EventHandler<EventArgs> ActivityDurationChanged;
        void RaiseActivityDurationChanged();
    
        Double LeftOffsetX { get; set; }
        Double RightOffsetX { get; set; }
    }
}
