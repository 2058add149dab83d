using Elvedex.SYRELIN.Application.Tools;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskInfoEnums
{
    /// <summary>
    /// Состояния фильтра задач
    /// </summary>
    public enum FilterState
    {
        /// <summary>
        /// Актуальные
        /// </summary>
        Actual,

        /// <summary>
        /// Плановые
        /// </summary>
        Planned,

        /// <summary>
        /// В работе
        /// </summary>
        Hand,

        /// <summary>
        /// Начало сделано
        /// </summary>
        Start,

        /// <summary>
        /// Просроченные
        /// </summary>
        OutOfDate,

        /// <summary>
        /// Окончание сделано
        /// </summary>
        Finish,

        /// <summary>
        /// Пропущенные
        /// </summary>
        Break,

        /// <summary>
        /// Все
        /// </summary>
        All
    }

    /// <summary>
    /// Состояние группировки задач
    /// </summary>
    public enum GroupState
    {
        /// <summary>
        /// Без группировки
        /// </summary>
        None,

        /// <summary>
        /// По теме
        /// </summary>
        TaskName,

        /// <summary>
        /// По инициатору
        /// </summary>
        Iniciator,

        /// <summary>
        /// По исполнителю
        /// </summary>
        Executor,

        /// <summary>
        /// По времени отправки
        /// </summary>
        SendDate,

        /// <summary>
        /// По критическому времени продолжения
        /// </summary>
        CriticalTime,

        /// <summary>
        /// По времени окончания
        /// </summary>
        EndDate,

        /// <summary>
        /// По состоянию
        /// </summary>
        State,

        /// <summary>
        /// По проекту
        /// </summary>
        Project
    }

    /// <summary>
    /// Типы колонок задачи
    /// </summary>
    public enum TaskColumnType
    {
        /// <summary>
        /// Тема
        /// </summary>
        [LocalizedDescription(nameof(Resources.ThemeHeader), typeof (Resources))]
        Subject = 1,

        /// <summary>
        /// Инициатор
        /// </summary>
        [LocalizedDescription(nameof(Resources.InitiatorHeader), typeof (Resources))]
        Iniciator,

        /// <summary>
        /// Исполнитель
        /// </summary>
        [LocalizedDescription(nameof(Resources.ExecutorHeader), typeof (Resources))]
        Resource,

        /// <summary>
        /// Время отправки
        /// </summary>
        [LocalizedDescription(nameof(Resources.SendTimeHeader), typeof (Resources))]
        SendDate,

        /// <summary>
        /// Критическое время продолжения
        /// </summary>
        [LocalizedDescription(nameof(Resources.CriticalTimeHeader), typeof (Resources))]
        CriticalTime,

        /// <summary>
        /// Время окончания
        /// </summary>
        [LocalizedDescription(nameof(Resources.EndTimeHeader), typeof (Resources))]
        EndDate
    }
}
