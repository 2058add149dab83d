/*
 * Moves the selected block up one row by using a destination two rows above its top. Any block not
 * already at row 0 may move. Example: top 1 gives destination -1, and the block becomes the first
 * rows.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	public class MoveSelectedItemsUpAction : MoveSelectedItemsBase
    {
        public MoveSelectedItemsUpAction(GanttControl gc)
            : base(gc)
        {
            this.Name = string.Format("Moved selected items up.");
        }

		public override int GetBeforeMoveDest(int selTopIndex, int moveCount)
		{
			return selTopIndex - 2;
		}

		public override bool CanMoveToDest(int selTopIndex, int moveDest)
		{
			if (selTopIndex > 0)
				return true;

			return false;
		}
    }
}
