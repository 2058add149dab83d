using System;
using System.Collections.Generic;

namespace MelleRa.Undo
{
    /// <summary>
    /// Runs the recorded actions and, while recording is enabled, keeps them for undo and redo.
    /// </summary>
    public class ActionManager
    {
        private readonly Stack<IAction> _undoStack = new Stack<IAction>();
        private readonly Stack<IAction> _redoStack = new Stack<IAction>();

        public ActionManager()
        {
            EnableRecordingActions = true;
        }

        /// <summary>
        /// When false, recorded actions are executed but not kept.
        /// </summary>
        public bool EnableRecordingActions { get; set; }

        /// <summary>
        /// Executes the action and, while recording is enabled, puts it on the undo list; a new
        /// action drops what could have been redone.
        /// </summary>
        public void RecordAction(IAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            action.Execute();
            if (!EnableRecordingActions)
                return;

            _undoStack.Push(action);
            _redoStack.Clear();
        }

        public void Undo()
        {
            if (_undoStack.Count == 0)
                return;

            IAction action = _undoStack.Pop();
            action.UnExecute();
            _redoStack.Push(action);
        }

        public void Redo()
        {
            if (_redoStack.Count == 0)
                return;

            IAction action = _redoStack.Pop();
            action.Execute();
            _undoStack.Push(action);
        }
    }
}
