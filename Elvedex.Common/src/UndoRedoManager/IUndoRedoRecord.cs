namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Один шаг в стеке отмены или повтора.
    /// </summary>
    internal interface IUndoRedoRecord
    {
        /// <summary>
        /// Описание шага.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Выполняет шаг.
        /// </summary>
        void Execute();
    }
}
