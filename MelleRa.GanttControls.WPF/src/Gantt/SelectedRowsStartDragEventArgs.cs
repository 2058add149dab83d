using System;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Provides data for the drag operation events.
    /// </summary>
    public class SelectedRowsStartDragEventArgs : EventArgs
    {
        /// <summary>
        /// The index of the top-most selected row.
        /// </summary>
        public int TopSelectedIndex { get; internal set; }

        /// <summary>
        /// The number of selected rows.
        /// </summary>
        public int Count { get; internal set; }
    }

    /// <summary>
    /// Provides data for the drag tracking event. 
    /// </summary>
    public class SelectedRowsDragEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Gets the index of the row over which the dragged rows are now dragged.
        /// </summary>
        public int DragOverRowIndex { get; private set; }       

        /// <summary>
        /// Gets the gantt activity item over which the dragged rows are now dragged.
        /// </summary>
        public object DragOverItem { get; internal set; }

        /// <summary>
        /// Gets whether the dragged rows will be dropped as children of the <see cref="DragOverItem"/>.
        /// </summary>
        public bool DropAsChildren { get; private set; }

        /// <summary>
        /// Constructs an instance of <see cref="SelectedRowsDragEventArgs"/>.
        /// </summary>
        public SelectedRowsDragEventArgs(int dragOverRow, bool dropAsChildren, object dragOverItem)
        {
            // The row index and the drop mode are fixed at construction; only the hovered item can
            // be replaced by the control after the args are created.
            DragOverRowIndex = dragOverRow;
            DropAsChildren = dropAsChildren;
            DragOverItem = dragOverItem;
        }
    }

    /// <summary>
    /// Provides data before the dragged rows are dropped.
    /// </summary>
    public class SelectedRowsDropEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// The index of the top-most selected row.
        /// </summary>
        public int TopSelectedIndex { get; private set; }

        /// <summary>
        /// The number of selected rows being dragged.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// The index of the row corresponding to the gantt activity item over which the dragged rows will be dropped.
        /// </summary>
        public int DestinationIndex { get; private set; }

        /// <summary>
        /// Gets whether the dragged rows will be dropped as children of the gantt activity item identified by the 
        /// <see cref="DestinationIndex"/> field.
        /// </summary>
        public bool DropAsChildren { get; private set; }

        /// <summary>
        /// Gets the gantt activity item over which the dragged rows will be dropped.
        /// </summary>
        public object DestinationItem { get; internal set; }

        /// <summary>
        /// Constructs an instance of <see cref="SelectedRowsDropEventArgs"/>.
        /// </summary>
        public SelectedRowsDropEventArgs(int topSelIndex, int count,
            int destIndex, bool dropAsChildren, object destiantionItem)
        {
            // All values describe the drop about to happen, so a handler can inspect them and set
            // Cancel to stop it before any rows are moved.
            TopSelectedIndex = topSelIndex;
            Count = count;
            DestinationIndex = destIndex;
            DropAsChildren = dropAsChildren;
            DestinationItem = destiantionItem;
        }
    }

    /// <summary>
    /// Provides data for the RowsDropped event.
    /// </summary>
    public class SelectedRowsDroppedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a list of all activities on the drag-dropped rows.
        /// </summary>
        public List<object> DroppedItems { get; set; }

        /// <summary>
        /// Constructs an instance of <see cref="SelectedRowsDroppedEventArgs"/>.
        /// </summary>
        public SelectedRowsDroppedEventArgs(List<object> droppeddItems)
        {
            // The list is stored as given, not copied, so changes made to it by the caller or a
            // handler are visible to everyone holding these args.
            DroppedItems = droppeddItems;
        }
    }
}
