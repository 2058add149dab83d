/*
 * Carries the print visuals to print event handlers; the parameterless constructor leaves
 * PrintVisuals null.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt
{
    public class PrintEventArgs : EventArgs
    {
        public GanttPrintVisuals PrintVisuals { get; private set; }

        public PrintEventArgs(GanttPrintVisuals visuals)
        {
            PrintVisuals = visuals;
        }

        public PrintEventArgs() { }

    }
}
