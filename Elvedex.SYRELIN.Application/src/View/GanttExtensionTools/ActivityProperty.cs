namespace Elvedex.SYRELIN.Application.View.GanttExtensionTools
{
    /// <summary>
    /// Свойство работы на диаграмме, которое отражает колонка.
    /// </summary>
    public enum ActivityProperty
    {
        None,
        Start,
        Duration,
        RemainingEffort,
        ActualWork,
        PercentComplete,
        Resources,
        RealStart,
        RealFinish,
        FinishImposed,
        PlannedCost
    }
}
