/*
 * Lets an action skip its first execution. ExecuteCore counts its calls; when IgnoreFirst is set
 * it returns on call 1 and forwards every later call to OnExecuteCore. Undo is not affected.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using MelleRa.Undo;

    public abstract class IgnoreFirstAbstractAction : AbstractAction
    {
        public bool IgnoreFirst { get; private set; }

        private int callCount;
        
		public IgnoreFirstAbstractAction(bool ignoreFirst) 
		{
            IgnoreFirst = ignoreFirst;
        }

        protected override void ExecuteCore()
        {
            callCount++;
            if (IgnoreFirst && callCount == 1)
                return;

            OnExecuteCore();
        }

        protected abstract void OnExecuteCore();
    }
}
