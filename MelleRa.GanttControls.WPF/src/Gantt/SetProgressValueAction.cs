/*
 * Undoable change of one activity's progress percentage. The old value is read at construction;
 * execute sets the new one, skipping the first time when ignoreFirst is set, and undo writes the
 * old one back. It holds the activity object itself rather than looking it up by ID.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using Gantt.Model;

	public class SetProgressValueAction : IgnoreFirstAbstractAction
    {
        private IActivity _act;
        private double _oldPP;
        private double _newPP;

        public SetProgressValueAction(IActivity act, double newPP, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _act = act;
            _oldPP = act.ProgressPercent;
            _newPP = newPP;
            this.Name = string.Format("Change Progress on Task: \"{0}\"", act.ActivityName);
        }

        protected override void OnExecuteCore()
        {
            _act.ProgressPercent = _newPP;
        }

        protected override void UnExecuteCore()
        {
            _act.ProgressPercent = _oldPP;
        }
    }
}
