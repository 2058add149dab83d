/*
 * A time slot for the baseline bar that reads the planned start and end from its activity on every
 * access and passes the same index as both slot indices.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Models;
using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class BaselineEventInfo : SlotInfo
	{

        public DateTime StartPlanned => _task.StartPlanned;

	    public DateTime EndPlanned => _task.EndPlanned;

	    readonly DataBoundPlanActivity _task;

		public BaselineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task) : base(timeRange, index, index)
		{
			_task = task;
		}
	}
}
