namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A table whose rows MoveRowsAction moves and puts under a new parent.
    /// </summary>
    public interface IMoveRowsTarget
    {
        void DoInsertRowsAsChild(int start, int count, int dest);

        void DoMoveRows(int start, int count, int insertBelowIndex);
    }
}
