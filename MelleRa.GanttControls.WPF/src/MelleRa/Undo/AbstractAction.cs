namespace MelleRa.Undo
{
    /// <summary>
    /// Base of the undoable actions; derived classes put the change in ExecuteCore and its reverse
    /// in UnExecuteCore.
    /// </summary>
    public abstract class AbstractAction : IAction
    {
        /// <summary>
        /// The text that describes the action.
        /// </summary>
        public string Name { get; set; }

        public void Execute()
        {
            ExecuteCore();
        }

        public void UnExecute()
        {
            UnExecuteCore();
        }

        protected abstract void ExecuteCore();

        protected abstract void UnExecuteCore();
    }
}
