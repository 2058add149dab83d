namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Интерфейс для классов(ViewModel), обеспечивающих задачу и отмену задачи обработки события изменения ScrollView.
    /// </summary>
    public interface IGanttScrollViewSetter
    {
        /// <summary>
        /// Метод регистрирует обработчик изменения ScrollView.
        /// </summary>
        void SetGanttScrollChangeHandling();

        /// <summary>
        /// Метод отменяет регистрацию обработчика изменения ScrollView.
        /// </summary>
        void UnSetGanttScrollChangeHandling();
    }
}
