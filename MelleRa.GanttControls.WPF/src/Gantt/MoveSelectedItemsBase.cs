/*
 * Undoable move of a block of rows in the gantt table that keeps predecessor strings, indent
 * levels and selection in step. One constructor takes the block from the current selection and
 * asks the subclass for a destination; the other takes explicit indices. CommonInit records each
 * moved activity's indent level by ID. Execute snapshots dependencies, moves the rows, tracks
 * changed strings and selects the rows at their new place. Undo moves them back, restores indents
 * and dependencies, and reselects the original indices.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using System.Collections.Generic;

	using Gantt.Utils;
	using Gantt.Model;
	using Gantt.View;
	using Undo;


    public abstract class MoveSelectedItemsBase : AffectedDependenciesTrackingAction
    {
		/// <summary>
		/// Set to -1 when the move is refused, which makes execute and undo do nothing.
		/// </summary>
		private int selTopIndex = 0;

		private List<int> _selIndices = new List<int>();

        private int toMoveCount = 1;

        /// <summary>
        /// Index handed to MoveRows as the destination; GetAfterMoveDest and GetUndoDest derive the
        /// block's positions from it.
        /// </summary>
        private int toMoveDest = -1;

        public abstract int GetBeforeMoveDest(int selTopIndex, int moveCount);
        public abstract bool CanMoveToDest(int selTopIndex, int moveDest);

        /// <summary>
        /// Indent level of each moved activity keyed by activity ID, read back during undo.
        /// </summary>
        private Dictionary<int, int> _idlByActId = new Dictionary<int, int>();

        public MoveSelectedItemsBase(GanttControl gc):base(gc)
        {
			if (this.GC.GanttTable.SelectedItem as IActivityView != null)
			{
				int topIndex = int.MaxValue;

				//store the selected activity views' indices in '_selIndices'
				foreach (IActivityView av in GC.GanttTable.SelectedItems)
				{
					var index = this.GC.GanttTable.IndexOf(av);
					this._selIndices.Add(index);
					if (index < topIndex)
						topIndex = index;
				}

				this.selTopIndex = topIndex;

				int count = this.GC.GanttTable.SelectedItems.Count;

				// The table is notified with the block's top and size before the subclass computes
				// a destination.
				this.GC.GanttTable.OnBeforeDragStart(selTopIndex, count);

				this.toMoveCount = this.GC.GanttTable.SelectedItems.Count;
				this.toMoveDest = this.GetBeforeMoveDest(selTopIndex, this.toMoveCount);
				// If the subclass rejects the destination, CommonInit is skipped and selTopIndex
				// becomes -1.
				if (this.CanMoveToDest(selTopIndex, this.toMoveDest))
				{
					CommonInit();
					return;
				}

				selTopIndex = -1;

				return;
			}

			throw new System.Exception("This Move Action cannot be created when there are no selected items in the gantt.");
		}

        private void CommonInit()
        {
            // Reads toMoveCount rows starting at selTopIndex, so it has to run before any rows
            // move.
            for (int i = selTopIndex; i < selTopIndex + toMoveCount; i++)
            {
                var av =  GC.ActivityViews[i];
                _idlByActId[av.Activity.ID] = av.IndentLevel;
            }
        }

		public MoveSelectedItemsBase(GanttControl gc, int start, int count, int dest) : base(gc)
        {
            // Rejects destinations that would leave the block where it is. Example: start 5 and
            // count 2 throws for any dest from 4 to 6.
            if (dest >= start - 1 && dest < start + count)
                throw new System.Exception("MoveSelectedItemsBase constructor called with invalid destination index.");

			//store the selected activity views' indices in '_selIndices'
			foreach (IActivityView av in GC.GanttTable.SelectedItems)
			{
				var index = this.GC.GanttTable.IndexOf(av);
				this._selIndices.Add(index);
			}

			this.selTopIndex = start;
			this.toMoveCount = count;;
			this.toMoveDest = dest;
			this.CommonInit();
        }

        protected override void ExecuteCore()
        {
            if (selTopIndex == -1)
                return;

            CacheDependencies();

            // The selection is cleared before the move and rebuilt afterwards at the new rows.
            GC.GanttTable.SelectedItems.Clear();

			int startIndex, endIndex;
			GC.GanttTable.MoveRows(selTopIndex, toMoveCount, toMoveDest, (IActivityView)null, out startIndex, out endIndex);
    
			TrackAffectedDependenciesFromCache();

            int destRowIndex = this.GetAfterMoveDest();

			for (int i = 0; i < this.toMoveCount; i++)
				GC.GanttTable.SelectedItems.Add(GC.ActivityViews[destRowIndex + i]);
        }

        protected override void UnExecuteCore()
        {
            if (selTopIndex == -1)
                return;

            GC.GanttTable.SelectedItems.Clear();

            var afterMoveDest = GetAfterMoveDest();

            int startIndex, endIndex;
            GC.GanttTable.MoveRows(afterMoveDest, toMoveCount, this.GetUndoDest(afterMoveDest, toMoveCount), (IActivityView)null, out startIndex, out endIndex);

            // After moving back, rows from selTopIndex hold the moved activities again. Each one
            // whose indent differs from its recorded level is brought back to it.
            for (int i = selTopIndex; i < selTopIndex + toMoveCount; i++)
            {
                var av = GC.ActivityViews[i];
                var oldIndentLevel = _idlByActId[av.Activity.ID];
                if (oldIndentLevel != av.IndentLevel)
                    AdjustIndent(av, oldIndentLevel);
            }

            ReapplyAffectedActivityDependencies();

            foreach (var idx in _selIndices)
				GC.GanttTable.SelectedItems.Add(GC.ActivityViews[idx]);
		}

        private void AdjustIndent(IActivityView actView, int oldIndent)
        {
            // Example: recorded level 1 and current level 3 give diff -2, so Outdent is called
            // twice.
            int diff = oldIndent - actView.IndentLevel;
            while(diff < 0)
            {
                diff++;
                GC.Outdent(actView);
            }
            while(diff > 0)
            {
                diff--;
                GC.Indent(actView);
            }
        }

        /// <summary>
        /// Example, moving down: top 2, count 2, dest 4 returns 4 - 2 + 1 = 3, so the block now
        /// fills rows 3 and 4. Moving up from top 2 with dest 0 returns 1.
        /// </summary>
        public int GetAfterMoveDest()
        {
            if (selTopIndex < toMoveDest)
                return toMoveDest - toMoveCount + 1;
            else
                return toMoveDest + 1;
        }

        /// <summary>
        /// Example: after the down move above, the block sits at row 3, and undo uses destination 2
        /// - 1 = 1, which puts it back at row 2.
        /// </summary>
        public int GetUndoDest(int selTop, int count)
        {
            if (selTopIndex < toMoveDest)
                return selTopIndex - 1;
            else
                return selTopIndex + count - 1;
        }
    }
}
