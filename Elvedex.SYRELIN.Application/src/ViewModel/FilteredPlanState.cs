using System;
using Elvedex.SYRELIN.Application.Tools;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Состояния планов для фильтра 
    /// </summary>
    [Flags]
    public enum FilteredPlanState
    {
        /// <summary>
        /// Состояние не определено
        /// </summary>
        [LocalizedDescription(nameof(Resources.StatusNotDefined), typeof(Resources))]
        None = 0,
        /// <summary>
        /// Запланированные и текущие
        /// </summary>
        [LocalizedDescription(nameof(Resources.Actual1), typeof(Resources))]
        Actual = 1 << 0,
        /// <summary>
        /// Еще не начавшиеся
        /// </summary>
        [LocalizedDescription(nameof(Resources.NotStarted), typeof(Resources))]
        Planed = 1 << 1,
        /// <summary>
        /// Просроченные на начале
        /// </summary>
        [LocalizedDescription(nameof(Resources.OutOfDateStartHeader), typeof(Resources))]
        OutOfDateStart = 1 << 2,
        /// <summary>
        /// Находящиеся в работе
        /// </summary>
        [LocalizedDescription(nameof(Resources.InWork), typeof(Resources))]
        Start = 1 << 3,
        /// <summary>
        /// Просроченные на финишеы
        /// </summary>
        [LocalizedDescription(nameof(Resources.OutOfDateEndHeader), typeof(Resources))]
        OutOfDateEnd = 1 << 4,
        /// <summary>
        /// Завершенные
        /// </summary>
        [LocalizedDescription(nameof(Resources.CompleteAllTasks),typeof(Resources))]
        Complite = 1 << 5,
        /// <summary>
        /// Принятые
        /// </summary>
        [LocalizedDescription(nameof(Resources.FinishHeader), typeof(Resources))]
        Finish = 1 << 6,
        /// <summary>
        /// Архивные
        /// </summary>
        [LocalizedDescription(nameof(Resources.InArchive), typeof(Resources))]
        Archived = 1 << 7,
        /// <summary>
        /// Удаленные
        /// </summary>
        [LocalizedDescription(nameof(Resources.DeletedHeader), typeof(Resources))]
        Deleted = 1 << 8,
        /// <summary>
        /// Шаблоны
        /// </summary>
        [LocalizedDescription(nameof(Resources.TemplateHeader), typeof(Resources))]
        Template = 1 << 9
    }
}
