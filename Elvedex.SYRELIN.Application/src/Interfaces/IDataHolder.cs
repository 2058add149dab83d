using System;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Объект - имеющий даты для календарного просмотра
    /// </summary>
    public interface IDataHolder
    {
        /// <summary>
        /// Начало
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// Окончание
        /// </summary>
        DateTime EndTime { get; }
    }
}
