/*
 * Maps each custom event info produced by SyrelinTimeLineBehavior to the container type that
 * renders it. Any other item goes to Telerik's default selector.
 */
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Rendering.Virtualization;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class SyrelinTimeLineContainerSelector : DefaultTimeLineContainerSelector
	{
		/// <summary>
		/// Each identifier is created once per container type and shared by all calls to
		/// GetContainerType.
		/// </summary>
		protected static readonly ContainerTypeIdentifier BaselineContainerType = ContainerTypeIdentifier.FromType<BaselineContainer>();
		protected static readonly ContainerTypeIdentifier TaskProgressContainerType = ContainerTypeIdentifier.FromType<TaskProgressContainer>();
		protected static readonly ContainerTypeIdentifier LeftTaskCompletionContainerType = ContainerTypeIdentifier.FromType<LeftTaskCompletionContainer>();
		protected static readonly ContainerTypeIdentifier RightTaskCompletionContainerType = ContainerTypeIdentifier.FromType<RightTaskCompletionContainer>();
		protected static readonly ContainerTypeIdentifier TodayLineContainerType = ContainerTypeIdentifier.FromType<TodayLineContainer>();
		protected static readonly ContainerTypeIdentifier DeadLineContainerType = ContainerTypeIdentifier.FromType<DeadLineContainer>();
		protected static readonly ContainerTypeIdentifier TextPercentageContainerType = ContainerTypeIdentifier.FromType<PercentTextBlockContainer>();
		protected static readonly ContainerTypeIdentifier TextResourceContainerType = ContainerTypeIdentifier.FromType<ResourceTextBlockContainer>();
		protected static readonly ContainerTypeIdentifier TextProjectCostContainerType = ContainerTypeIdentifier.FromType<ProjectCostTextBlockContainer>();
        protected static readonly ContainerTypeIdentifier StartTimeBlockedForCorrectionContainerType = ContainerTypeIdentifier.FromType<StartTimeBlockedForCorrectionContainer>();
        protected static readonly ContainerTypeIdentifier EndTimeBlockedForCorrectionContainerType = ContainerTypeIdentifier.FromType<EndTimeBlockedForCorrectionContainer>();

        public override ContainerTypeIdentifier GetContainerType(object item)
		{
			// Checks use "is", so an item whose type derives from a listed type matches the first
			// check it satisfies. Placing a derived type after its base would therefore route it
			// to the base's container.
			if (item is BaselineEventInfo)
			{
				return BaselineContainerType;
			}
			else if (item is TaskProgressEventInfo)
			{
				return TaskProgressContainerType;
			}
			else if (item is LeftTaskCompletionEventInfo)
			{
				return LeftTaskCompletionContainerType;
			}
			else if (item is RightTaskCompletionEventInfo)
			{
				return RightTaskCompletionContainerType;
			}
			else if (item is TodayLineEventInfo)
			{
				return TodayLineContainerType;
			}
			else if (item is DeadLineEventInfo)
			{
				return DeadLineContainerType;
			}
			else if (item is RecouceLineEventInfo)
			{
				return TextResourceContainerType;
			}
			else if (item is ProjectCostLineEventInfo)
			{
				return TextProjectCostContainerType;
			}
			else if (item is TextPercentLineEventInfo)
			{
				return TextPercentageContainerType;
			}
			else if (item is StartTimeBlockedForCorrectionEventInfo)
			{
				return StartTimeBlockedForCorrectionContainerType;
			}
			else if (item is EndTimeBlockedForCorrectionEventInfo)
			{
				return EndTimeBlockedForCorrectionContainerType;
			}
			// Unlisted items, including the default behavior's event infos, are handled by the
			// base selector.
			return base.GetContainerType(item);
		}
	}
}
