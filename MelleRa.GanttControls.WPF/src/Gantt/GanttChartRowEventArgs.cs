/*
 * Event data carrying one row object, set at construction and read-only to handlers.
 */
using System;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttChartRowEventArgs : EventArgs
    {
        public Object Row { get; private set; }

        public GanttChartRowEventArgs(Object newRow)
            : base()
        {
            this.Row = newRow;
        }
    }
}
