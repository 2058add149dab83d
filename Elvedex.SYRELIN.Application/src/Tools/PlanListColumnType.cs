namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Тип колонки для плана
    /// </summary>
    public enum PlanListColumnType
    {
        /// <summary>
        /// Тип не определен
        /// </summary>
        None = -1,

        /// <summary>
        /// Имя плана
        /// </summary>
        PlanName,

        /// <summary>
        /// Приоритет плана
        /// </summary>
        Priority,

        /// <summary>
        /// Базовое начало по плану 
        /// </summary>
        BaseStartTime,

        /// <summary>
        /// Базовое окончание по плану 
        /// </summary>
        BaseEndTime,

        /// <summary>
        /// Плановая длительность по плану
        /// </summary>
        DurationPlaned,

        /// <summary>
        /// Начало фактическое
        /// </summary>
        TasksStartTime,

        /// <summary>
        /// Окончание фактическое
        /// </summary>
        TasksEndTime,

        /// <summary>
        /// Длительность фактическая 
        /// </summary>
        TasksDuration,

        /// <summary>
        /// Проект
        /// </summary>
        Project,

        /// <summary>
        /// Автор
        /// </summary>
        Author,

        /// <summary>
        /// Ответственный
        /// </summary>
        Responsible,

        /// <summary>
        /// Процент выполнения
        /// </summary>
        ComplitePercent,

        /// <summary>
        /// Реальное начало плана
        /// </summary>
        ProjectRealStartTime,

        /// <summary>
        /// Реальное окончание плана
        /// </summary>
        ProjectRealEndTime,

        /// <summary>
        /// Планируемая стоимость
        /// </summary>
        PlannedCost,

        /// <summary>
        /// Оплачено-сметная стоимость
        /// </summary>
        PaidCost,

        /// <summary>
        /// Базовая трудоемкость
        /// </summary>
        BaseEffort,

        /// <summary>
        /// Бюджет
        /// </summary>
        Budget,

        /// <summary>
        /// Плановая стоимость
        /// </summary>
        PlannedValue,

        /// <summary>
        /// Фактические затраты
        /// </summary>
        ActualCost,

        /// <summary>
        /// Освоенный трудозатраты
        /// </summary>
        EarnedValue,

        /// <summary>
        /// Отклонение по стоимости
        /// </summary>
        CostVariance,

        /// <summary>
        /// Выполнение по стоимости
        /// </summary>
        CostPerformance,

        /// <summary>
        /// Отклонение в плановых сроках
        /// </summary>
        ScheduleVariance,

        /// <summary>
        /// Выполнение по срокам
        /// </summary>
        SchedulePerformanceIndex,

        /// <summary>
        /// Поля формуляра
        /// </summary>
        CustomFields,
        /// <summary>
        /// Members after None are numbered implicitly from 0 (PlanName = 0), so Icon is 26.
        /// Inserting or reordering a member shifts every later value, which matters wherever these
        /// values are stored or converted to int. None stays -1 so it never collides with a real
        /// column.
        /// </summary>
        Icon
    }
}
