/*
 * Declares one change event per activity attribute, plus a name-based OnAttributeChanged entry
 * point.
 */
using System;
using Telerik.Windows.Controls.GanttView;

using MelleRa.GanttControls.HierarchicalModel;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface IActivityAttributesChanged
    {
        #region ONCHANGE events

        /// <summary>
        /// Each event is a Func that gets the new value and returns a bool. When several handlers
        /// subscribe, invoking the event returns only the last handler's result.
        /// </summary>
        event Func<Int32, bool> OnIdChanged;
        event Func<Int32, bool> OnIndentLevelChanged;
        event Func<String, bool> OnTitleChanged;
        event Func<Int32, bool> OnSortOrderChanged;
        event Func<DateTime, bool> OnStartChanged;
        event Func<DateTime, bool> OnPreferredStartChanged;
        event Func<TimeSpan, bool> OnDurationChanged;
        event Func<TimeSpan, bool> OnEffortChanged;
        event Func<DateTime, bool> OnEndChanged;
        event Func<String, bool> OnPredecessorsChanged;
        event Func<Double, bool> OnProgressChanged;
        event Func<WorkTimeSchedule, bool> OnSheduleChanged;
        event Func<String, bool> OnDescriptionChanged;
        event Func<String, bool> OnAssignedChanged;
        event Func<String, bool> OnWbsChanged;
        event Func<Boolean, bool> OnIsReadOnlyChanged;
        event Func<Boolean, bool> OnIsExpandedChanged;
        event Func<Boolean, bool> OnIsStartTimeBlockedForCorrectionChanged;
        event Func<Boolean, bool> OnIsEndTimeBlockedForCorrectionChanged;
        #endregion

        /// <summary>
        /// Unlike the typed events above, this takes only the attribute's name and not its new
        /// value.
        /// </summary>
        void OnAttributeChanged(String name);
    }
}
