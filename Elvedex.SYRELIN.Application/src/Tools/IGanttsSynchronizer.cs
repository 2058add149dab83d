namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>Синхронизатор ГАНТ</summary>
    public interface IGanttsSynchronizer
    {
        /// <summary>
        /// Синхронизирует
        /// </summary>
        void SynchronizeGantts();

        /// <summary>Отменяет синхронизацию</summary>
        void UnSynchronizeGantts();
    }
}
