/*
 * Completion event info for the finished part of a task bar. Its Start is the task start and its
 * End is the task's completed-work date.
 */
using System;
using Telerik.Windows.Core;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class LeftTaskCompletionEventInfo:TaskCompletionEventInfo
	{
		public LeftTaskCompletionEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task)
			: base(timeRange, index, task)
		{
		}

		public override DateTime Start
		{
			get
			{
				return Task.Start;
			}
		}

		public override DateTime End
		{
			get
			{
				return Task.CompletedWorkDate;
			}
		}
	}
}
