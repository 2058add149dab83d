/*
 * Lists the kinds of Gantt column description tables as plain enum values with no explicit
 * numbers.
 */
namespace Elvedex.SYRELIN.Application.View.Extensions
{
    /// <summary>
    /// Тип таблицы описания колонки ГАНТ.
    /// </summary>
    public enum GanttColumnDescription
    {
        /// <summary>
        /// Values are implicit and count up from zero, so Property is 0 and CompletePercent is 10.
        /// </summary>
        Property,
        WorkComplition,
        Description,
        Iniciator,
        StartTime,
        EndTime,
        FinancialProperty,
        RealStartTime,
        RealEndTime,
        RealEffort,
        CompletePercent
    }
}
