using System;

namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Gathers the pushes made until it is disposed into one undo step; transactions may nest.
    /// </summary>
    public class UndoTransaction : IDisposable
    {
        private bool _disposed;

        public UndoTransaction(string name)
        {
            UndoRedoManager.Instance().BeginTransaction();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            UndoRedoManager.Instance().EndTransaction();
        }
    }
}
