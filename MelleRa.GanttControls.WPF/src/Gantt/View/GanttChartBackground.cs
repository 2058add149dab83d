/*
 * Exposes two brush-valued dependency properties, both null by default, so styles, bindings and
 * templates can supply the working and non-working fills while the control itself holds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// The background of the chart area. The time unit backgrounds inside it take their working
    /// and non-working fills from it.
    /// </summary>
    public class GanttChartBackground : Control
    {
        /// <summary>
        /// No change callback is registered, so setting either brush runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty WorkingTimeBackgroundProperty =
            DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttChartBackground), new PropertyMetadata(null));

        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
            DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttChartBackground), new PropertyMetadata(null));

        public Brush WorkingTimeBackground
        {
            // The cast returns null until a brush is set, because the registered default is null.
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        public Brush NonWorkingTimeBackground
        {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }
    }
}
