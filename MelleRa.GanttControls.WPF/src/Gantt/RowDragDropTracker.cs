/*
 * Turns mouse presses on a table's row headers into a row move. The three preview handlers run in
 * order: a left press on a row header arms the tracker, and a vertical move past the system drag
 * distance starts the drag from the current selection and captures the mouse. Each later move
 * updates the cursor from the drop test. On release the table checks and accepts the drop, and the
 * move is then made through IMoveRowsTarget. Dispose unhooks the handlers and ends any drag in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Lets the user drag the selected rows of a Gantt table by their row headers and drop them
    /// between rows, or onto the middle of a row to put them under it. The table's events may
    /// veto the drop; the move itself is left to the table.
    /// </summary>
    public class RowDragDropTracker : IDisposable
    {
        private readonly GanttTableBase _table;
        private Point _downPoint;
        private bool _mouseDown;
        private bool _dragging;
        /// <summary>
        /// The lowest item index among the selected rows, and how many selected rows were found in
        /// Items. FindDropTarget treats the range _start to _start + _count as the dragged block.
        /// </summary>
        private int _start;
        private int _count;
        /// <summary>
        /// The selected objects at drag start, handed to OnDropped and PostDrag after the move.
        /// </summary>
        private List<object> _draggedItems;

        /// <summary>
        /// The table's preview mouse events are hooked right away and stay hooked until Dispose.
        /// </summary>
        public RowDragDropTracker(GanttTableBase table)
        {
            _table = table;
            _table.PreviewMouseLeftButtonDown += Table_PreviewMouseLeftButtonDown;
            _table.PreviewMouseMove += Table_PreviewMouseMove;
            _table.PreviewMouseLeftButtonUp += Table_PreviewMouseLeftButtonUp;
        }

        public void Dispose()
        {
            _table.PreviewMouseLeftButtonDown -= Table_PreviewMouseLeftButtonDown;
            _table.PreviewMouseMove -= Table_PreviewMouseMove;
            _table.PreviewMouseLeftButtonUp -= Table_PreviewMouseLeftButtonUp;
            EndDrag();
        }

        private void Table_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            // Only a press inside a row header arms a drag. A press anywhere else clears the flag,
            // so later moves are ignored.
            _mouseDown = source != null && source.FindAncestor<DataGridRowHeader>() != null;
            _downPoint = e.GetPosition(_table);
        }

        private void Table_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_mouseDown || e.LeftButton != MouseButtonState.Pressed)
                return;

            if (!_dragging)
            {
                System.Windows.Vector moved = e.GetPosition(_table) - _downPoint;
                // Only vertical movement counts, so a purely horizontal move never starts a drag.
                // If the system distance is 4 pixels, a 3-pixel move does nothing. If StartDrag
                // finds no selected row in Items, the drag does not start and the next move tries
                // again.
                if (Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance || !StartDrag())
                    return;
            }

            int index;
            bool asChildren;
            object item;
            // CanDrop is asked only when a target row was found; otherwise the cursor shows No.
            // Marking the event handled stops the table's own mouse-move handling while dragging.
            bool canDrop = FindDropTarget(e, out index, out asChildren, out item) && _table.CanDrop(index, asChildren, item);
            _table.Cursor = canDrop ? Cursors.Arrow : Cursors.No;
            e.Handled = true;
        }

        private void Table_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
            if (!_dragging)
                return;

            int index;
            bool asChildren;
            object item;
            // The drop needs a target row, then CanDrop, then OnDrop, which may refuse it. Only
            // when all three pass are the rows moved and OnDropped and PostDrag called with the
            // items taken at drag start.
            if (FindDropTarget(e, out index, out asChildren, out item)
                && _table.CanDrop(index, asChildren, item)
                && _table.OnDrop(_start, _count, index, asChildren, item))
            {
                // The table must implement IMoveRowsTarget, or this cast throws.
                var target = (IMoveRowsTarget)_table;
                if (asChildren)
                    target.DoInsertRowsAsChild(_start, _count, index);
                else
                    target.DoMoveRows(_start, _count, index);

                _table.OnDropped(_draggedItems);
                _table.PostDrag(_draggedItems);
            }

            // This runs whether or not the drop took place, so mouse capture and the cursor are
            // always reset.
            EndDrag();
            e.Handled = true;
        }

        private bool StartDrag()
        {
            // Selected items that are not in Items are skipped. For example, selected rows at
            // indices 5, 3 and 4 give _start 3 and _count 3.
            var indices = _table.SelectedItems.Cast<object>()
                .Select(i => _table.Items.IndexOf(i))
                .Where(i => i >= 0)
                .ToList();
            if (indices.Count == 0)
                return false;

            _start = indices.Min();
            _count = indices.Count;
            _draggedItems = _table.SelectedItems.Cast<object>().ToList();
            _table.OnBeforeDragStart(_start, _count);
            _dragging = true;
            // Capturing the mouse keeps moves and the release coming to the table even when the
            // mouse leaves it.
            _table.CaptureMouse();
            return true;
        }

        private void EndDrag()
        {
            if (_dragging)
            {
                _table.ReleaseMouseCapture();
                // ClearValue lets the cursor fall back to its style or default value instead of
                // staying Arrow or No.
                _table.ClearValue(FrameworkElement.CursorProperty);
            }
            _dragging = false;
            _mouseDown = false;
            _draggedItems = null;
        }

        /// <summary>
        /// The row under the mouse, outside the dragged rows. The middle half of a row means
        /// "under this row"; its top and bottom quarters mean "next to it".
        /// </summary>
        private bool FindDropTarget(MouseEventArgs e, out int index, out bool asChildren, out object item)
        {
            index = -1;
            asChildren = false;
            item = null;

            var hit = _table.InputHitTest(e.GetPosition(_table)) as DependencyObject;
            DataGridRow row = hit != null ? hit.FindAncestor<DataGridRow>() : null;
            if (row == null)
                return false;

            index = _table.ItemContainerGenerator.IndexFromContainer(row);
            // Rows inside the dragged block are never targets. For example, _start 3 and _count 3
            // reject indices 3, 4 and 5.
            if (index < 0 || (index >= _start && index < _start + _count))
                return false;

            double y = e.GetPosition(row).Y;
            // For a 20-pixel row, a y strictly between 5 and 15 drops the rows under that row. Up
            // to 5, or from 15 on, drops them next to it.
            asChildren = y > row.ActualHeight / 4 && y < row.ActualHeight * 3 / 4;
            item = row.Item;
            return true;
        }
    }
}
