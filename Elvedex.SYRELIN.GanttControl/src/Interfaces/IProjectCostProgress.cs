/*
 * Exposes a read-only Budget value as a double.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface IProjectCostProgress
    {
        Double Budget { get; }
    }
}
