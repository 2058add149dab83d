/*
 * Slot descriptions for the lines and labels drawn on a task row, each holding its activity and
 * exposing the Date where it sits. Subclasses take that Date from the current time, the parent
 * plan's base end time, the task start or the task end. The text variants also carry a label that
 * takes part in equality and hashing.
 */
using System;
using System.Windows;

using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;

using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class DateLineEventInfo : SlotInfo
	{
		public DateLineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task) : base(timeRange, index, index)
		{
			_task = task;
		}
		
        protected readonly DataBoundPlanActivity _task;

	    /// <summary>
	    /// There is no setter here, so the base Date is always default(DateTime), and each subclass
	    /// overrides it.
	    /// </summary>
	    public virtual DateTime Date { get; }

        public override bool Equals(object obj)
        {
            return base.Equals(obj as DateLineEventInfo);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
	}

	public class TodayLineEventInfo : DateLineEventInfo
	{
		public TodayLineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task) : base(timeRange, index, task)
		{
		}

	    /// <summary>
	    /// Read anew on every access, so the line follows the clock rather than the moment of
	    /// construction.
	    /// </summary>
	    public override DateTime Date => DateTime.Now;
	}

	public class DeadLineEventInfo : DateLineEventInfo
	{
		public DeadLineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task) : base(timeRange, index, task)
		{
			// Resolved at run time: when DataSource is null, its ParentPlan is not an
			// IBaseDataHolder, or BaseEndTime has no value, Date falls back to DateTime.MinValue.
			dynamic myTask = task.DataSource;

			
			if (myTask?.ParentPlan is Data.Interfaces.IBaseDataHolder parentPlan)
			{
			    if (parentPlan.BaseEndTime != null)
			    {
			        Date = parentPlan.BaseEndTime.Value;
			        return;
			    }
			}
            Date = DateTime.MinValue;
		}

	    public override DateTime Date { get; }
	}

	public class TextPercentLineEventInfo : DateLineEventInfo
	{
		public TextPercentLineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task) : base(timeRange, index, task)
		{
			Date = task.Start;
			// Format "0" rounds to a whole number, e.g. 42.6 gives "43%".
			Text = string.Format("{0:0}%", task.ComplitePercent);
		}
	    
	    public override DateTime Date { get; }

	    public string Text { get; }
        
        public override bool Equals(object obj)
		{
			return obj is TextPercentLineEventInfo other && base.Equals(other) && Text == other.Text;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() + Text.GetHashCode();
		}
	}

	public class RecouceLineEventInfo : DateLineEventInfo
	{
	    public RecouceLineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task) : base(timeRange, index, task)
	    {
	        Date = task.End;
	        var units = string.Empty;
	        // A suffix appears only when the first assignment's units differ from 100 by more than
	        // 0.0001, e.g. 50 gives the resource name followed by " [50%]", while 100 gives the
	        // name alone.
	        if (task.Assignments.Count > 0 && Math.Abs(task.Assignments[0].AllocationUnits - 100) > 0.0001)
	        {
	            units = $" [{task.Assignments[0].AllocationUnits:0}%]";
	        }
	        Text = task.ResourceName + units;
	    }

	    public override DateTime Date { get; }

	    public string Text { get; }

	    public override bool Equals(object obj)
	    {
	        return obj is RecouceLineEventInfo other && base.Equals(other) && Text == other.Text;
	    }

	    public override int GetHashCode()
	    {
	        // Text comes from string concatenation, which never yields null.
	        return base.GetHashCode() + Text.GetHashCode();
	    }
	}
}
