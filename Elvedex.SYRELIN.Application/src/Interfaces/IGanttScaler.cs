using System;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Интерфейс для классов(ViewModel), обеспечивающих масштабирование диаграммы ГАНТ, в ответ
    /// на определенное изменение их состояния(например, смена выделения и т.п.).
    /// </summary>
    public interface IGanttScaler
    {
        /// <summary>
        /// Метод позволяющий масштабировать диаграмму ГАНТ на основе переданных дат.
        /// </summary>
        /// <param name="startTime">Начальная дата.</param>
        /// <param name="endTime">Конечная дата.</param>
        void ScaleGantt(DateTime startTime, DateTime endTime);
    }
}
