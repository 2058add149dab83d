/*
 * Defines undoable actions for adding and removing dependencies between plan activities, plus an
 * action manager type that only this assembly can construct. Each action stores activity IDs
 * rather than activity objects and looks them up in the model every time it runs or is undone.
 * Creating and deleting mirror each other: each one's undo does what the other's execute does, and
 * both use DeleteDependency for the removal side.
 */
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Undo;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Telerik.Windows.Controls.GanttView;
using System;
using DependencyType = Telerik.Windows.Controls.GanttView.DependencyType;

namespace Elvedex.SYRELIN.GanttControl.Tools
{
    public class GanttControlActionManager : ActionManager
    {
        internal GanttControlActionManager()
        {
        }
    }
}

namespace Elvedex.SYRELIN.GanttControl.Tools
{
    public class CreateNewDependencyAction : IgnoreFirstAbstractAction
    {
        #region Fields

        private readonly IPlanGanttModel _model;

        private readonly int _fromActId;

        private readonly int _toActId;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The name is built from the two titles at construction, so a later rename of either
        /// activity does not show in it.
        /// </summary>
        public CreateNewDependencyAction(
            IPlanGanttModel model,
            IPlanActivity from,
            IPlanActivity to,
            bool ignoreFirst)
            : base(ignoreFirst)
        {
            _model = model;
            _fromActId = from.Id;
            _toActId = to.Id;

            Name = "Create new Dependency from: \"" + from.Title + "\" to: \"" + to.Title + "\"";
        }

        #endregion

        #region Methods

        protected override void OnExecuteCore()
        {
            _model.CreateNewDependency(_model[_fromActId], _model[_toActId]);
        }

        protected override void UnExecuteCore()
        {
            DeleteDependency(_model, _fromActId, _toActId);
        }

        /// <summary>
        /// Searches the predecessors of the target activity for one whose source has fromId and
        /// removes only the first such dependency; with no match nothing changes. Because the
        /// method returns right after Remove, the loop never continues over the dependency set it
        /// has just changed.
        /// </summary>
        public static void DeleteDependency(IPlanGanttModel model, int fromId, int toId)
        {
            foreach (IPlanActivityDependency dep in model.Dependencies.GetPredecessors(model[toId]))
            {
                if (dep.FromActivity.Id == fromId)
                {
                    model.Dependencies.Remove(dep);
                    return;
                }
            }
        }

        #endregion
    }

    public class DeleteDependencyAction : IgnoreFirstAbstractAction
    {
        #region Fields

        private readonly IPlanGanttModel _model;

        private readonly int _fromActId;

        private readonly int _toActId;

        /// <summary>
        /// Type and lag are captured when the action is made, so undo recreates the dependency with
        /// those same settings rather than defaults.
        /// </summary>
        private readonly TimeSpan _lag;

        private readonly DependencyType _type;

        #endregion

        #region Constructors and Destructors

        public DeleteDependencyAction(IPlanGanttModel model, IPlanActivityDependency dep, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _model = model;
            _fromActId = dep.FromActivity.Id;
            _toActId = dep.ToActivity.Id;
            _lag = dep.Lag;
            _type = dep.Type;
        }

        #endregion

        #region Methods

        protected override void OnExecuteCore()
        {
            CreateNewDependencyAction.DeleteDependency(_model, _fromActId, _toActId);
        }

        protected override void UnExecuteCore()
        {
            _model.CreateNewDependency(_model[_fromActId], _model[_toActId], _type, _lag);
        }

        #endregion
    }
}
