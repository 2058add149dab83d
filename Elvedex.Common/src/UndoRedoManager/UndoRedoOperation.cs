namespace Elvedex.SYRELIN.UndoRedoManager
{
    /// <summary>
    /// Действие отмены: получает сохранённые данные и восстанавливает по ним состояние.
    /// </summary>
    /// <typeparam name="T">Тип сохранённых данных.</typeparam>
    /// <param name="undoData">Данные, сохранённые при записи действия.</param>
    public delegate void UndoRedoOperation<T>(T undoData);
}
