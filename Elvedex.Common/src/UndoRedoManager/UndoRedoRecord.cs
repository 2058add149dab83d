/*
 * Pairs an undo operation with the data captured when it was pushed. Execute hands that data to
 * the operation, and the manager calls Execute during Undo or Redo.
 */
namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Действие отмены вместе с данными, которые оно получит.
    /// </summary>
    internal class UndoRedoRecord<T> : IUndoRedoRecord
    {
        private readonly UndoRedoOperation<T> _operation;
        private readonly T _undoData;

        public UndoRedoRecord(UndoRedoOperation<T> operation, T undoData, string description)
        {
            _operation = operation;
            _undoData = undoData;
            Description = description;
        }

        public string Description { get; }

        public void Execute()
        {
            _operation(_undoData);
        }
    }
}
