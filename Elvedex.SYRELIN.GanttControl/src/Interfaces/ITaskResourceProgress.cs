/*
 * Exposes a read-only resource name string.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ITaskResourceProgress
    {
        String ResourceName { get; }
    }
}
