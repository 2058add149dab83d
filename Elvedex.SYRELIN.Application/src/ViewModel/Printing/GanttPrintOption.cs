using System.Collections.Generic;
using Ru.SYRELIN.Localization.Properties;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Печатаемая часть гантта: список работ, диаграмма или обе.
    /// </summary>
    public class GanttPrintOption
    {
        public GanttPrintOption(GanttArea area, string name)
        {
            Area = area;
            Name = name;
        }

        public GanttArea Area { get; }

        public string Name { get; }

        /// <summary>
        /// Варианты в порядке, в котором их индекс хранится в настройках.
        /// </summary>
        public static IEnumerable<GanttPrintOption> GetAvailableOptions()
        {
            yield return new GanttPrintOption(GanttArea.AllAreas, Resources.GanttChartWithWorkList);
            yield return new GanttPrintOption(GanttArea.GridViewArea, Resources.WorkList);
            yield return new GanttPrintOption(GanttArea.TimeLineArea, Resources.GanttChart);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
