/*
 * Lets the Gantt drive its table without knowing the table's control type. Through it the Gantt
 * can replay mouse input, measure and size the grid, copy column widths, save and restore the
 * horizontal scroll bar, and read row metrics. Column widths and scroll bar state are typed as
 * object, so a caller can only hold such a value and hand it back to the matching setter.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The table beside the chart of a Gantt, as GanttBase and the printing code see it.
    /// </summary>
    public interface IGanttTableBase
    {
        void SimulateMouseMoveAt(Point pt);

        void SimulateMouseLeave();

        void SetRealWidthsAndHeightsOnGrid();

        double CalculateGridDesiredHeight();

        double CalculateGridDesiredWidth();

        int ColCount { get; }

        object GetColWidth(int colIndex);

        void SetColWidth(int colIndex, object width);

        object ALoadedRow { get; }

        object GetHorzScrollBarVisibilityState();

        void SetHorzScrollBarVisibilityState(object state);

        void HideHorzScrollBar();

        bool ValidateGridVerticalScrollBarMax { get; }

        bool SyncChartByScrollPosition { get; }

        double RowHeaderWidth { get; set; }

        double ColumnHeaderHeight { get; set; }

        IEnumerable ItemsSource { get; }

        Control AsControl { get; }

        ScrollBar VerticalScrollBar { get; }

        double GridRowHeight { get; set; }

        int GetRowIndex(FrameworkElement randomRow);

        void UpdateLocalizedStrings();
    }
}
