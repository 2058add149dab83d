/*
 * Slot info for a task's completion segment, placed on the row given by index. It holds the task
 * so containers can read its progress. Start and End default to the task's own dates, and
 * subclasses narrow them.
 */
using System;
using Telerik.Windows.Core;
using Telerik.Windows.Controls.Scheduling;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class  TaskCompletionEventInfo:SlotInfo
	{
		protected readonly DataBoundPlanActivity Task;

		public TaskCompletionEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task)
			: base(timeRange, index, index)
		{
			Task = task;
		}

		public double Progress
		{
			get
			{
				return Task.Progress;
			}
		}

		public virtual DateTime Start
		{
			get
			{
				return Task.Start;
			}
		}

		public virtual DateTime End
		{
			get
			{
				return Task.End;
			}
		}
	}
}
