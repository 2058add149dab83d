namespace MelleRa.Undo
{
    /// <summary>
    /// An undoable change: Execute applies it, UnExecute takes it back.
    /// </summary>
    public interface IAction
    {
        void Execute();

        void UnExecute();
    }
}
