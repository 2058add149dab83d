/*
 * Lets the user reorder roles in a RadGridView by dragging one row and dropping it after another.
 * Setting the attached IsEnabled property looks up or creates one behavior instance per grid and
 * wires Telerik DragDropManager handlers on the grid, plus a RowLoaded hook that adds drag-over
 * and drag-leave handlers to each row. Drag start records the dragged row and a half-transparent
 * screenshot visual. Drag-over picks a "drop after" row from the mouse position and highlights its
 * border. Drop hands both row models to the view model's ReorderRole. The two row fields carry
 * state from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;

namespace Elvedex.SYRELIN.Application.View
{
	public class RolesReorderBehavior
	{
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
			"IsEnabled",
			typeof(Boolean),
			typeof(RolesReorderBehavior),
			new PropertyMetadata(OnIsEnabledPropertyChanged));

		/// <summary>
		/// One behavior per grid, so toggling IsEnabled later reaches the same instance and can
		/// unsubscribe the handlers it added.
		/// </summary>
		private static readonly Dictionary<RadGridView, RolesReorderBehavior> Instances = new Dictionary<RadGridView, RolesReorderBehavior>();
		private readonly ScreenshotDragVisualProvider _dragVisualProvider = new ScreenshotDragVisualProvider();

		public RadGridView AssociatedGridView { get; set; }

		private FrameworkElement _dragVisualElement;

		private Brush _normalBorderBrush;
		private Brush _dropBorderBrush;

        public static Boolean GetIsEnabled(DependencyObject gridViewObject)
        {
            return (Boolean) gridViewObject.GetValue(IsEnabledProperty);
        }
        public static void SetIsEnabled(DependencyObject gridViewObject, Boolean value)
        {
            // Handlers are rewired before the value is stored. When the property-changed callback
            // calls back in here, SetValue receives the value already held, so no second change
            // notification is raised.
            GetAttachedBehavior(gridViewObject as RadGridView).SetEnabled(value);
            gridViewObject.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledPropertyChanged(DependencyObject gridViewObject, DependencyPropertyChangedEventArgs args)
        {
	        SetIsEnabled(gridViewObject, (bool) args.NewValue);
        }

        private void SetEnabled(Boolean isEnabled)
        {
	        // Removing first means repeated calls leave at most one subscription of each handler,
	        // and disabling only removes them.
	        DragDropManager.RemoveDragInitializeHandler(AssociatedGridView, AssociatedGridView_OnDragInitialize);
	        DragDropManager.RemoveGiveFeedbackHandler(AssociatedGridView, AssociatedGridView_OnGiveFeedback);
	        DragDropManager.RemoveDropHandler(AssociatedGridView, AssociatedGridView_OnDrop);
	        AssociatedGridView.RowLoaded -= AssociatedGridView_OnRowLoaded;

	        if (isEnabled)
	        {
		        DragDropManager.AddDragInitializeHandler(AssociatedGridView, AssociatedGridView_OnDragInitialize);
		        DragDropManager.AddGiveFeedbackHandler(AssociatedGridView, AssociatedGridView_OnGiveFeedback);
		        DragDropManager.AddDropHandler(AssociatedGridView, AssociatedGridView_OnDrop);
		        AssociatedGridView.RowLoaded += AssociatedGridView_OnRowLoaded;
	        }
        }

        private static RolesReorderBehavior GetAttachedBehavior(RadGridView gridView)
        {
	        if (!Instances.ContainsKey(gridView))
	        {
		        Instances[gridView] = new RolesReorderBehavior { AssociatedGridView = gridView };
	        }

	        return Instances[gridView];
        }

        private GridViewRow _lastDraggedRow;
        private GridViewRow _lastDropAfterRow;

        private void AssociatedGridView_OnDragInitialize(object sender, DragInitializeEventArgs args)
        {
	        // The source may be an element nested inside a row, so the code walks up to the owning
	        // GridViewRow.
	        _lastDraggedRow = args.OriginalSource as GridViewRow ?? (args.OriginalSource as FrameworkElement).ParentOfType<GridViewRow>();

	        // A drag that starts on the row resizer part does not start a reorder.
	        if (_lastDraggedRow == null || _lastDraggedRow.Name == "PART_RowResizer")
	        {
		        return;
	        }

	        var dragVisualState = new DragVisualProviderState(
		        args.RelativeStartPoint,
		        new[] { _lastDraggedRow.Item },
		        new[] { _lastDraggedRow },
		        sender as FrameworkElement);

	        _dragVisualElement = _dragVisualProvider.CreateDragVisual(dragVisualState);
	        _dragVisualElement.Opacity = 0.5d;
	        args.DragVisual = _dragVisualElement;
	        args.AllowedEffects = DragDropEffects.All;

	        // These brushes are kept for SetDropAfterHighlighted, which switches row borders
	        // between normal and drop-target.
	        _normalBorderBrush = (Brush) _lastDraggedRow.FindResource("SemilightGreyBrush");
	        _dropBorderBrush = (Brush) _lastDraggedRow.FindResource("BlueSkyBrush");
        }

        private void AssociatedGridView_OnGiveFeedback(object sender, GiveFeedbackEventArgs args)
        {
	        // The cursor shows "no" until drag-over has accepted a drop target.
	        args.SetCursor(_lastDropAfterRow == null ? Cursors.No : Cursors.Arrow);
	        args.Handled = true;
        }

        private async void AssociatedGridView_OnDrop(object sender, DragEventArgs args)
        {
	        // A drop with no accepted target does nothing.
	        if (_lastDraggedRow == null || _lastDropAfterRow == null)
	        {
		        return;
	        }

	        // The highlight is removed before awaiting, so it does not remain while the reorder
	        // runs.
	        SetDropAfterHighlighted(_lastDropAfterRow, false);

	        // The grid's DataContext must be a PermissionsRolesViewModel. The dragged role is
	        // placed after the target role.
	        await ((PermissionsRolesViewModel) AssociatedGridView.DataContext)
		        .ReorderRole(GetRowModel(_lastDraggedRow), GetRowModel(_lastDropAfterRow));

	        // State is cleared only after the reorder completes.
	        _lastDraggedRow = null;
	        _lastDropAfterRow = null;
        }

        private void AssociatedGridView_OnRowLoaded(object sender, RowLoadedEventArgs args)
        {
	        // The new-item placeholder row never takes part in reordering.
	        if (!(args.Row is GridViewRow) || args.Row is GridViewNewRow)
	        {
		        return;
	        }

	        var row = (GridViewRow)args.Row;
	        // RowLoaded can fire again for the same row, so the drag-over handler is removed first
	        // to avoid duplicates.
	        DragDropManager.RemoveDragOverHandler(row, GridViewRow_OnRowDragOver);
	        DragDropManager.AddDragOverHandler(row, GridViewRow_OnRowDragOver);
	        DragDropManager.AddDragLeaveHandler(row, GridViewRow_OnRowDragLeave);
        }

        private void GridViewRow_OnRowDragOver(object sender, DragEventArgs args)
        {
	        // Starts as None, so every early return below refuses the drop.
	        args.Effects = DragDropEffects.None;
	        var row = sender as GridViewRow;

	        if (row == null || Equals(row, _lastDraggedRow))
	        {
		        return;
	        }

	        GridViewRow dropAfterRow;

	        // Example: on a 30-pixel row, Y=10 gives Before, so the target is the previous row.
	        // Y=20 gives After, so the target is this row.
	        if (GetDropPosition(args.GetPosition(row), row) == DropPosition.Before)
	        {
		        dropAfterRow = GetRowBefore(row);

		        // Dropping after the dragged row itself would not move it.
		        if (Equals(dropAfterRow, _lastDraggedRow))
		        {
			        return;
		        }
	        }
	        else
	        {
		        dropAfterRow = row;

		        // If the dragged row already follows this row, dropping after it would not change
		        // the order.
		        if (Equals(GetRowAfter(dropAfterRow), _lastDraggedRow))
		        {
			        return;
		        }
	        }

	        if (CannotDropAfter(dropAfterRow))
	        {
		        return;
	        }

	        HighlightDropAfterSingleRow(dropAfterRow);
	        args.Effects = DragDropEffects.Move;
	        args.Handled = true;
        }

        private void GridViewRow_OnRowDragLeave(object sender, DragEventArgs args)
        {
	        // Clears the target on leaving a row. Drag-over on the next row sets a new target.
	        if (!(sender is GridViewRow) || _lastDropAfterRow == null)
	        {
		        return;
	        }

	        SetDropAfterHighlighted(_lastDropAfterRow, false);
	        _lastDropAfterRow = null;
	        args.Handled = true;
        }

        private GridViewRow GetRowBefore(GridViewRow row)
        {
	        // Rows are located through their data item's index in Items.
	        var rowIndex = AssociatedGridView.Items.IndexOf(row.DataContext);

	        // The first row has no row before it. A Before drop on it then yields null, which
	        // CannotDropAfter rejects, so nothing can be dropped above the first row.
	        if (rowIndex == 0)
	        {
		        return null;
	        }

	        return AssociatedGridView.GetRowForItem(AssociatedGridView.Items[rowIndex - 1]);
        }

        private GridViewRow GetRowAfter(GridViewRow row)
        {
	        var rowIndex = AssociatedGridView.Items.IndexOf(row.DataContext);

	        // The last row has no successor. A null successor lets CannotDropAfter accept a drop
	        // after the last row.
	        if (rowIndex == AssociatedGridView.Items.Count - 1)
	        {
		        return null;
	        }

	        return AssociatedGridView.GetRowForItem(AssociatedGridView.Items[rowIndex + 1]);
        }

        /// <summary>
        /// Rejects a null target. Also rejects a target whose next row is a role with
        /// CannotChangeSortOrder, so no role is inserted in front of a fixed one.
        /// </summary>
        private Boolean CannotDropAfter(GridViewRow dropAfterRow)
        {
	        if (dropAfterRow == null)
	        {
		        return true;
	        }

	        var rowAfterDropVictim = GetRowAfter(dropAfterRow);

	        return rowAfterDropVictim != null && GetRowModel(rowAfterDropVictim).CannotChangeSortOrder;
        }

        private RoleViewModel GetRowModel(GridViewRow row)
        {
	        return (RoleViewModel) row.DataContext;
        }

        private DropPosition GetDropPosition(Point mousePosition, FrameworkElement dragOverElement)
        {
	        if (dragOverElement != null)
	        {
		        // Upper half means Before and lower half means After. Inside only occurs for a
		        // null element, and drag-over treats it like After.
		        return mousePosition.Y < dragOverElement.ActualHeight / 2 ? DropPosition.Before : DropPosition.After;
	        }

	        return DropPosition.Inside;
        }

        /// <summary>
        /// Stores the target, then visits every GridViewRow in the owning grid. Only the target
        /// keeps the drop brush, and any earlier highlight is reset.
        /// </summary>
        private void HighlightDropAfterSingleRow(GridViewRow dropAfterRow)
        {
	        _lastDropAfterRow = dropAfterRow;
	        var rows = (dropAfterRow as GridViewRowItem)?.GridViewDataControl.ChildrenOfType<GridViewRow>();

	        if (rows != null)
	        {
		        foreach (var row in rows)
		        {
			        SetDropAfterHighlighted(row, row.Equals(dropAfterRow));
		        }
	        }
        }

        private void SetDropAfterHighlighted(GridViewRow dropAfterRow, Boolean isHighlighted)
        {
	        // Only the border named PART_RowBorder is recoloured. A row whose template lacks it
	        // stays unchanged.
	        var rowBorder = dropAfterRow.ChildrenOfType<Border>().FirstOrDefault(border => border.Name == "PART_RowBorder");

	        if (rowBorder != null)
	        {
		        rowBorder.BorderBrush = isHighlighted ? _dropBorderBrush : _normalBorderBrush;
	        }
        }
	}
}
