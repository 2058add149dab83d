using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Common base for the chart row items controls; it adds nothing beyond GanttChartRows.
    /// </summary>
    public class GanttItemsControlBase :
        GanttChartRows
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttItemsControlBase" /> class.
        /// </summary>
        public GanttItemsControlBase()
        {
        }
        #endregion
    }
}
