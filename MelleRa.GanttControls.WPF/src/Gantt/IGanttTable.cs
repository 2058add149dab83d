using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The table of a GanttControl, with the selection and row moves the control drives.
    /// </summary>
    public interface IGanttTable : IGanttTableBase
    {
        DataGridSelectionMode SelectionMode { get; set; }

        event SelectionChangedEventHandler SelectionChanged;

        event EventHandler LayoutUpdated;

        object SelectedItem { get; set; }

        IList SelectedItems { get; }

        ScrollBar HorizontalScrollBar { get; }

        ScrollViewer HorizontalScrollViewer { get; }

        void UpdateVerticalScrollBar();

        void MoveRows(int start, int count, int insertBelowIndex);

        void InsertRowsAsChild(int start, int count, int dest);
    }
}
