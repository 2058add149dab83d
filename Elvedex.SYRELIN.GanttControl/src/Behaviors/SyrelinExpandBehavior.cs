/*
 * An item is expanded at first when its IPlanActivity source says so; items with another source
 * type or no source start expanded.
 */
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;

namespace Elvedex.SYRELIN.GanttControl.Behaviors
{
	public class SyrelinExpandBehavior : IInitialExpandBehavior
	{
		public bool ShouldExpandItemByDefault(HierarchicalItem item)
		{
			return (item.SourceItem as IPlanActivity)?.IsExpanded ?? true;
		}
	}
}
