/*
 * Restricts dependency links drawn by dragging in the Gantt view. Beyond the base checks, both
 * ends must be DataBoundPlanActivity items, and neither the items nor their data sources may be
 * read-only. The source's model then decides whether a new dependency from source to target is
 * allowed.
 */
using Elvedex.SYRELIN.GanttControl.Models;
using System.Windows;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Behaviors
{
	public class SyrelinDragDependenciesBehavior : GanttDragDependenciesBehavior
	{
		protected override bool CanLink(SchedulingLinkState state)
		{
			if (!base.CanLink(state))
			{
				return false;
			}
			RelationSlot destinationSlot = (RelationSlot)state.DestinationSlot;
			DataBoundPlanActivity source = destinationSlot.Source as DataBoundPlanActivity;
			DataBoundPlanActivity target = destinationSlot.Target as DataBoundPlanActivity;
			if (source == null || target == null || source.IsReadOnly || source.DataSource.IsReadOnly || target.IsReadOnly || target.DataSource.IsReadOnly)
			{
				return false;
			}
			return source.Model.CanAddNewDependency(source, target);
		}
	}
}
