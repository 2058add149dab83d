/*
 * Keeps an undo stack and a redo stack behind one shared instance. Push wraps an operation and its
 * data in a record and sends it either into the open transaction or to a stack. Undo and Redo pop
 * a record and run it inside a fresh transaction, so everything the operation pushes while
 * restoring state becomes one record. AddRecord then sends that record to the opposite stack,
 * chosen by the undoing or redoing flag.
 */
using System.Collections.Generic;

namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Стеки отмены и повтора. Действие, записанное во время отмены, попадает в стек повтора, во
    /// время повтора - в стек отмены; новое действие пользователя очищает стек повтора.
    /// </summary>
    public class UndoRedoManager
    {
        /// <summary>
        /// Created on the first call to Instance; UndoTransaction reaches the manager only through
        /// that call.
        /// </summary>
        private static UndoRedoManager _instance;

        private readonly Stack<IUndoRedoRecord> _undoStack = new Stack<IUndoRedoRecord>();
        private readonly Stack<IUndoRedoRecord> _redoStack = new Stack<IUndoRedoRecord>();
        /// <summary>
        /// The outermost open transaction; while it is set, Push adds records to it instead of to a
        /// stack.
        /// </summary>
        private UndoTransaction _currentTransaction;
        private bool _isUndoing;
        private bool _isRedoing;

        public static UndoRedoManager Instance()
        {
            return _instance ?? (_instance = new UndoRedoManager());
        }

        /// <summary>
        /// Пока установлен, записи не принимаются.
        /// </summary>
        public bool IgnorePush { get; set; }

        public bool CanUndo => _undoStack.Count > 0;

        public bool CanRedo => _redoStack.Count > 0;

        /// <summary>
        /// Записывает действие, которое при отмене получит undoData.
        /// </summary>
        public void Push<T>(UndoRedoOperation<T> undoOperation, T undoData, string description = "")
        {
            // The record is dropped entirely, not deferred until IgnorePush is cleared.
            if (IgnorePush)
            {
                return;
            }

            var record = new UndoRedoRecord<T>(undoOperation, undoData, description);
            if (_currentTransaction != null)
            {
                _currentTransaction.Add(record);
            }
            else
            {
                AddRecord(record);
            }
        }

        public void Undo()
        {
            if (!CanUndo)
            {
                return;
            }

            // Popped before running, so this record is no longer on the undo stack while its
            // operation pushes the inverse record.
            IUndoRedoRecord record = _undoStack.Pop();
            _isUndoing = true;
            try
            {
                // The actions pushed back while undoing form one redo step.
                using (new UndoTransaction(record.Description))
                {
                    record.Execute();
                }
            }
            finally
            {
                // Cleared in finally, so a throwing operation does not leave later pushes routed
                // to the redo stack.
                _isUndoing = false;
            }
        }

        public void Redo()
        {
            if (!CanRedo)
            {
                return;
            }

            IUndoRedoRecord record = _redoStack.Pop();
            _isRedoing = true;
            try
            {
                using (new UndoTransaction(record.Description))
                {
                    record.Execute();
                }
            }
            finally
            {
                _isRedoing = false;
            }
        }

        public void Clear()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        internal bool OpenTransaction(UndoTransaction transaction)
        {
            // A nested transaction is refused, so pushes made inside it still land in the outer
            // transaction.
            if (_currentTransaction != null)
            {
                return false;
            }

            _currentTransaction = transaction;
            return true;
        }

        internal void CloseTransaction(UndoTransaction transaction)
        {
            // Only the transaction that was opened can close it; a refused nested one changes
            // nothing.
            if (_currentTransaction != transaction)
            {
                return;
            }

            _currentTransaction = null;
            // An empty transaction is not recorded. For example, an undo whose operation pushed
            // nothing leaves the redo stack unchanged.
            if (transaction.Count > 0)
            {
                AddRecord(transaction);
            }
        }

        private void AddRecord(IUndoRedoRecord record)
        {
            if (_isUndoing)
            {
                _redoStack.Push(record);
            }
            else if (_isRedoing)
            {
                _undoStack.Push(record);
            }
            else
            {
                _undoStack.Push(record);
                // A new user action invalidates redo history. For example, after undoing A and
                // then pushing B, B goes on the undo stack and A can no longer be redone.
                _redoStack.Clear();
            }
        }
    }
}
