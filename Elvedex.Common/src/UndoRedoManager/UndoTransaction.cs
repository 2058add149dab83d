using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Объединяет все действия, записанные до Dispose, в один шаг отмены. Транзакция, открытая
    /// внутри другой, отдаёт свои действия внешней.
    /// </summary>
    public class UndoTransaction : IDisposable, IUndoRedoRecord
    {
        private readonly List<IUndoRedoRecord> _records = new List<IUndoRedoRecord>();
        private readonly bool _isOuter;
        private bool _disposed;

        public UndoTransaction(string description)
        {
            Description = description;
            _isOuter = UndoRedoManager.Instance().OpenTransaction(this);
        }

        public string Description { get; }

        internal int Count => _records.Count;

        internal void Add(IUndoRedoRecord record)
        {
            _records.Add(record);
        }

        /// <summary>
        /// Выполняет действия в обратном порядке: последнее записанное отменяется первым.
        /// </summary>
        public void Execute()
        {
            for (int i = _records.Count - 1; i >= 0; i--)
            {
                _records[i].Execute();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_isOuter)
            {
                UndoRedoManager.Instance().CloseTransaction(this);
            }
        }
    }
}
