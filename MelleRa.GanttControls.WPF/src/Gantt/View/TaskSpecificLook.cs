using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Per-task look: fills, strokes and milestone shape that replace the chart's defaults where
    /// they are set.
    /// </summary>
    public class TaskSpecificLook
    {
        public Brush TaskItemBarFill { get; set; }
        public Brush TaskItemProgressFill { get; set; }
        public Brush TaskItemBarStroke { get; set; }
        public Brush SummaryItemBarStroke { get; set; }
        public PointCollection MilestonePoints { get; set; }
    }
}
