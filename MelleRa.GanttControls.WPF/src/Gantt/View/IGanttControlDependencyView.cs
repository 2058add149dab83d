/*
 * Extends the dependency view with its dependency model and its owning Gantt control.
 */
using MelleRa.Windows.Controls.Gantt.Model;
using GanttControls = MelleRa.GanttControls;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public interface IGanttControlDependencyView : IDependencyView
    {
        IActivityDependency Dependency { get; }

        GanttControl GanttControl { get; }

    }
}
