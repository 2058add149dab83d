/*
 * Moves the selected block down one row. The destination is the row just below the block, and the
 * move is allowed only while that row exists. Example: top 3, two rows, 10 views gives destination
 * 5, which is allowed.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	public class MoveSelectedItemsDownAction : MoveSelectedItemsBase
    {
        public MoveSelectedItemsDownAction(GanttControl gc)
            : base(gc)
        {
            this.Name = string.Format("Moved Selected Items down");
		}

		public override int GetBeforeMoveDest(int selTopIndex, int moveCount)
		{
			return selTopIndex + moveCount;
		}

		public override bool CanMoveToDest(int selTopIndex, int moveDest)
		{
			if (moveDest < GC.ActivityViews.Count)
				return true;

			return false;
		}
    }
}
