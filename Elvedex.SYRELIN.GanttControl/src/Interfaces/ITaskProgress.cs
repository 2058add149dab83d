/*
 * Exposes read-only RealStart and RealEnd dates of a task.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ITaskProgress
    {
        DateTime RealStart { get; }
        DateTime RealEnd { get; }
    }
}
