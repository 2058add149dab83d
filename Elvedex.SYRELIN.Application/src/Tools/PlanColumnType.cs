namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Перечисление колонок плана
    /// </summary>
    public enum PlanColumnType
    {
        /// <summary>
        /// Members take implicit values from zero in declaration order, so inserting or reordering
        /// members shifts every later value. None is zero, the default of an unset field.
        /// </summary>
        None,

        Number,

        WBS,

        Icon,

        Task,

        BaseStartTime,

        BaseEndTime,

        Effort,

        StartTime,

        EndTime,

        Duration,

        Progress,

        Iniciator,

        Resource,

        Cost,

        Predsessors,

        RealStartTime,

        RealEndTime,

        RealEffort,

        RealCost,

        Plan,

        Priority,

        CustomFields,

        ManualCost,

        RealExpenditure,

        Budget,

        PlannedValue, // PV — «плановая», «запланированная» стоимость или объем 

        RealManualCost,

        EarnedValue,  //  освоенная стоимость

        CostVariance,   // CV — отклонение по стоимости 

        CostPerformanceIndex, // индекс стоимости выполнения работ

        ScheduleVariance, // отклонение по времени 

        SchedulePerformanceIndex, // индекс времени выполнения работ

    }
}
