/*
 * Event data that hands a single GanttDependencyLine to handlers; only code in this assembly can
 * create one, and the line cannot be changed afterwards.
 */
using System;

using System.Windows;


namespace MelleRa.Windows.Controls.Gantt.View
{
    public class DependencyLineEventArgs
        : EventArgs
    {
        public GanttDependencyLine DependencyLine { get; private set; }

        internal DependencyLineEventArgs(GanttDependencyLine depLine)
            :
            base()
        {
            DependencyLine = depLine;            
        }
    }
}
