using System;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Предоставляет свойства и функции для управления состояниями фильтра.
    /// </summary>
    public interface IFilterState
    {
        /// <summary>
        /// Получить или задать функцию выполняемую при проверки возможности выполнения фильтра.
        /// </summary>
        /// <value>Функция выполняемая для проверки возможности запуска фильтра.</value>
        /// <remarks>Если функция равна null (Nothing в VB) фильтр выполняется всегда.</remarks>
        Predicate<object> CanExecute { get; set; }

        /// <summary>
        /// Проверяет фильтр на возможность выполнения.
        /// </summary>
        void UpdateEnablingState();
    }
}
