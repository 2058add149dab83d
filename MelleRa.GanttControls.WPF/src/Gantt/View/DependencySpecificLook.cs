/*
 * Pairs a path Style with a line Brush as two settable look values for a dependency line.
 */
using System.Windows;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class DependencySpecificLook
    {
        public Style DependencyLinePathStyle { get; set; }
        public Brush LineBrush { get; set; }
    }
}
