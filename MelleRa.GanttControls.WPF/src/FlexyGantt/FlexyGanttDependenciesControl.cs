/*
 * Routes a request to remove a dependency line to the owning FlexyGantt, passing along that line's
 * source object.
 */
using System;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyGanttDependenciesControl : GanttDependenciesControl
    {
        private FlexyGantt FG {
            get { return GC as FlexyGantt; }
        }

        protected override void OnRemoveDependencyLine(object depLineSource) {
            FG.OnDeleteDependencyClicked(new DeleteDependencyClickedEventArgs(depLineSource));
        }
    }
}
