/*
 * Row move defined by explicit start, count and destination indices, built through the base
 * class's index constructor. That constructor never calls GetBeforeMoveDest or CanMoveToDest, so
 * one throws and the other accepts any destination.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using System;

	public class MoveRowsAction:MoveSelectedItemsBase
    {
        public MoveRowsAction(GanttControl gc, int start, int count, int end) : base(gc, start, count, end)
        {
            this.Name = string.Format("Moved rows from index {0}, count: {1}, to index {2}", start, count, end);
        }

        public override int GetBeforeMoveDest(int selTopIndex, int moveCount)
        {
            throw new NotSupportedException();
        }

        public override bool CanMoveToDest(int selTopIndex, int moveDest)
        {
            return true;
        }
    }
}
