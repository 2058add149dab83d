using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Brings a value back: undo calls it with the state that was pushed beside it.
    /// </summary>
    public delegate void UndoRedoOperation<in T>(T state);

    /// <summary>
    /// The one undo history of the plan. Each step is a list of operations; pushes made while a
    /// step is undone form the redo step, and pushes made while it is redone form the undo step
    /// again. A new edit clears the redo history.
    /// </summary>
    public class UndoRedoManager
    {
        private static UndoRedoManager _instance;

        private readonly Stack<List<Action>> _undoSteps = new Stack<List<Action>>();
        private readonly Stack<List<Action>> _redoSteps = new Stack<List<Action>>();
        private List<Action> _openStep;
        private int _transactionDepth;
        private bool _undoing;
        private bool _redoing;

        public static UndoRedoManager Instance()
        {
            return _instance ?? (_instance = new UndoRedoManager());
        }

        /// <summary>
        /// While set, pushes are dropped.
        /// </summary>
        public bool IgnorePush { get; set; }

        /// <summary>
        /// Records that undoing calls operation with state. Inside a transaction the entry joins
        /// the transaction's step.
        /// </summary>
        public void Push<T>(UndoRedoOperation<T> operation, T state, string name = "")
        {
            if (IgnorePush)
            {
                return;
            }

            Action entry = () => operation(state);
            if (_openStep != null)
            {
                _openStep.Add(entry);
                return;
            }

            AddStep(new List<Action> { entry });
        }

        /// <summary>
        /// Undoes the last step; returns false when there is none.
        /// </summary>
        public bool Undo()
        {
            if (_undoSteps.Count == 0)
            {
                return false;
            }

            _undoing = true;
            try
            {
                Run(_undoSteps.Pop());
            }
            finally
            {
                _undoing = false;
            }
            return true;
        }

        /// <summary>
        /// Redoes the last undone step; returns false when there is none.
        /// </summary>
        public bool Redo()
        {
            if (_redoSteps.Count == 0)
            {
                return false;
            }

            _redoing = true;
            try
            {
                Run(_redoSteps.Pop());
            }
            finally
            {
                _redoing = false;
            }
            return true;
        }

        public void Clear()
        {
            _undoSteps.Clear();
            _redoSteps.Clear();
        }

        internal void BeginTransaction()
        {
            if (_transactionDepth++ == 0)
            {
                _openStep = new List<Action>();
            }
        }

        internal void EndTransaction()
        {
            if (_transactionDepth == 0 || --_transactionDepth > 0)
            {
                return;
            }

            var step = _openStep;
            _openStep = null;
            if (step.Count > 0)
            {
                AddStep(step);
            }
        }

        /// <summary>
        /// The entries run last pushed first, as one transaction, so their own pushes make one
        /// step in the other history.
        /// </summary>
        private void Run(List<Action> step)
        {
            BeginTransaction();
            try
            {
                for (int i = step.Count - 1; i >= 0; i--)
                {
                    step[i]();
                }
            }
            finally
            {
                EndTransaction();
            }
        }

        private void AddStep(List<Action> step)
        {
            if (_undoing)
            {
                _redoSteps.Push(step);
                return;
            }

            _undoSteps.Push(step);
            if (!_redoing)
            {
                _redoSteps.Clear();
            }
        }
    }
}
