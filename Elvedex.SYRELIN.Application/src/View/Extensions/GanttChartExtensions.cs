using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    /// <summary>
    /// Размер пункта шкалы
    /// </summary>
    public enum GanttChartScaleItemSize
    {
        /// <summary>
        /// 5% лимит времени
        /// </summary>
        Small,

        /// <summary>
        /// 15% лимит времени
        /// </summary>
        Medium,

        /// <summary>
        /// 33% лимит времени
        /// </summary>
        Large
    }

    /// <summary>
    /// Варианты шкал
    /// </summary>
    public enum GanttChartScaleMode
    {
        /// <summary>
        /// Шкала по годам
        /// </summary>
        Years,

        /// <summary>
        /// Шкала по кварталам
        /// </summary>
        Quarters,

        /// <summary>
        /// Шкала по месяцам
        /// </summary>
        Months,

        /// <summary>
        /// Шкала по неделям
        /// </summary>
        Weeks
    }
}
