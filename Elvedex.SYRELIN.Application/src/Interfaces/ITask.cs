using System;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Объект Задача
    /// </summary>
    public interface ITask : IDataHolder
    {
        /// <summary>
        /// Фактическое начало
        /// </summary>
        DateTime? RealStartTime { get; }

        /// <summary>
        /// Фактическое окончание
        /// </summary>
        DateTime? RealEndTime { get; }

        /// <summary>
        /// Задача получена
        /// </summary>
        bool TaskWasGiven { get; }

        /// <summary>
        /// Статус
        /// </summary>
        Data.Models.TaskStatus Status { get; }

        /// <summary>
        /// Задача выполнена
        /// </summary>
        bool IsCompleted { get;  }
    }
}
