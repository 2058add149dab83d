namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Интерфейс для классов реализующих глобальную работу с ProgressBar.
    /// </summary>
    public interface IGlobalProgressBarService
    {
        /// <summary>
        /// Получить или задать флаг, указывающий, видим ли блок ProgressBar.
        /// </summary>
        /// <value>Флаг, указывающий, видим ли блок ProgressBar.</value>
        /// <remarks>Помимо видимости также следует учитывать IsIndeterminate</remarks>
        bool IsShown { get; }

        /// <summary> Старт отображения </summary>
        /// <param name="caption">Описание</param>
        void Start(string caption = null);

        /// <summary> Остановка отображения </summary>
        void Stop();
    }
}
