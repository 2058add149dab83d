/*
 * Reports whether completed work is shown, along with a completed-work date.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ITaskCompletion
    {
        bool ShowCompletedWork { get; }
        DateTime CompletedWorkDate { get; }
    }
}
