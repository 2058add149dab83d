/*
 * Deletes a dependency by recording a DeleteDependencyAction on the GanttControl's action manager,
 * built from its Model and the line's data source.
 */
using MelleRa.Windows.Controls.Gantt.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
    using System.Windows;
    using System.Windows.Controls;

    public class GanttModelDependenciesControl : GanttDependenciesControl
    {
        protected override void OnRemoveDependencyLine(object depLineSource)
        {
            DeleteDependencyAction act = new DeleteDependencyAction(GanttControl.Model, depLineSource as IActivityDependency, false);

            GanttControl.ActionManager.RecordAction(act);
        }

        /// <summary>
        /// The as cast yields null when the cached ancestor is a GanttBase other than GanttControl.
        /// </summary>
        private GanttControl GanttControl
        {
            get
            {
                return ((GanttChartRows)this).GC as GanttControl;
            }
        }
    }
}
