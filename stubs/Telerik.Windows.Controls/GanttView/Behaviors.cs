// Stand-in for Telerik UI for WPF: RadGanttView behaviours (Telerik.Windows.Controls.GanttView) that 023 derives from.
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;
using Telerik.Windows.Rendering.Virtualization;

namespace Telerik.Windows.Controls.GanttView
{
    /// <summary>
    /// Decides whether tasks may be dragged and dropped and applies the drop.
    /// </summary>
    public class GanttDragDropBehavior
    {
        protected virtual bool CanStartDrag(SchedulingDragDropState state)
        {
            return state?.DraggedItem != null;
        }

        protected virtual bool CanDrop(SchedulingDragDropState state)
        {
            return state?.DestinationSlot != null;
        }

        protected virtual void Drop(SchedulingDragDropState state)
        {
        }
    }

    /// <summary>
    /// Decides whether a dependency may be drawn between two tasks.
    /// </summary>
    public class GanttDragDependenciesBehavior
    {
        protected virtual bool CanLink(SchedulingLinkState state)
        {
            return state?.DestinationSlot is RelationSlot slot && slot.Source != null && slot.Target != null && slot.Source != slot.Target;
        }
    }

    /// <summary>
    /// Gives the items that the time line shows for a row. The stand-in draws no bars of its own.
    /// </summary>
    public class DefaultGanttTimeLineVisualizationBehavior
    {
        protected virtual IEnumerable<IEventInfo> GetEventInfos(TimeLineVisualizationState state, HierarchicalItem hierarchicalItem)
        {
            return Enumerable.Empty<IEventInfo>();
        }
    }

    /// <summary>
    /// Maps time-line items to container kinds; items it does not know get none.
    /// </summary>
    public class DefaultTimeLineContainerSelector
    {
        public virtual ContainerTypeIdentifier GetContainerType(object item)
        {
            return null;
        }
    }
}

namespace Telerik.Windows.Rendering.Virtualization
{
    /// <summary>
    /// Identifies a kind of container; one identifier per container type.
    /// </summary>
    public sealed class ContainerTypeIdentifier
    {
        private static readonly Dictionary<System.Type, ContainerTypeIdentifier> Identifiers = new Dictionary<System.Type, ContainerTypeIdentifier>();

        private ContainerTypeIdentifier(System.Type containerType)
        {
            ContainerType = containerType;
        }

        public System.Type ContainerType { get; }

        public static ContainerTypeIdentifier FromType<T>()
        {
            lock (Identifiers)
            {
                if (!Identifiers.TryGetValue(typeof(T), out var identifier))
                {
                    identifier = new ContainerTypeIdentifier(typeof(T));
                    Identifiers[typeof(T)] = identifier;
                }
                return identifier;
            }
        }
    }
}
