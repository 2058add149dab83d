/*
 * Exposes read-only planned start and end dates.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface IBaseline
    {
        DateTime StartPlanned { get; }
        DateTime EndPlanned { get; }
    }
}
