/*
 * Exposes a completion percentage as a read-only double.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ITaskPercentProgress
    {
        Double ComplitePercent { get; }
    }
}
