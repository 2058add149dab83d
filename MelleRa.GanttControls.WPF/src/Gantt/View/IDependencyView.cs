/*
 * Defines the contract for a drawn dependency line. It gives sort keys for the rows and tasks at
 * its ends, row indices and times, and highlight and partial-line flags. It also gives per-end
 * schedules and change events. Implementations must also be disposable.
 */
using System;
using HierarchicalModel = MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public interface ISortableDependency
    {
        int TopRowSortOrder { get; }

        int BottomRowSortOrder { get; }

        int StartTaskSortOrder { get; }

        int EndTaskSortOrder { get; }
    }

    public interface IDependencyView : IDisposable, ISortableDependency
    {
        object DataSource { get;}

        int StartRowIndex { get; }
        int EndRowIndex { get; }

        DependencyType DependencyType { get; }

        bool IsEndFixedShape { get; }
        bool IsStartFixedShape { get; }

        DateTime StartTime { get; }
        DateTime EndTime { get; }


        event EventHandler VerticalPositionChanged;

      
        bool IsHighlighted { get; set; }
      
        bool  IsRelatedItemHighlighted { get; set; }

        double StartItemYPosAdjustment { get; }
        double EndItemYPosAdjustment { get; }
      
        /// <summary>
        /// Both schedule getters take a fallback schedule from the caller, and each returns the
        /// schedule to plot its end item with.
        /// </summary>
        HierarchicalModel.WorkTimeSchedule GetStartItemScheduleToPlotWith(HierarchicalModel.WorkTimeSchedule defaultSchedule);
      
        HierarchicalModel.WorkTimeSchedule GetEndItemScheduleToPlotWith(HierarchicalModel.WorkTimeSchedule defaultSchedule);

        bool IsShowingPartialLine { get; set; }

        /// <summary>
        /// Pairs with EndItemDurationChanged, which announces when this value may have changed.
        /// </summary>
        TimeSpan GetEndItemDuration();

        event EventHandler EndItemDurationChanged;
    }
}
