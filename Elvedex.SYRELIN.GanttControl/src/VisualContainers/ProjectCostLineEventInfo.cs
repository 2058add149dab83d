/*
 * Event info for a project activity's cost label, anchored at the task end date. The constructor
 * computes everything once: the difference between PlannedCost and Budget, its color, the
 * formatted texts and the tooltip. Equality compares the two texts in addition to the base slot.
 */
using System;
using System.Windows.Media;
using Telerik.Windows.Core;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class ProjectCostLineEventInfo:DateLineEventInfo
	{

		public ProjectCostLineEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task)
			:base(timeRange,index,task)
		{
			this.Date = task.End;

			double cost = task.PlannedCost ?? 0;
			// A null PlannedCost counts as 0. Example: PlannedCost 1200 and Budget 1000 give tCost
			// 200, shown as 200.00 in the current culture's format and colored green. A negative
			// tCost is red, and exactly zero stays black.
			double tCost = cost - task.Budget;

			// Resolves to false when the task has no DataSource.
			this.CanReadFinance = task.DataSource?.CanReadFinance ??false;

			this.TextActualCost = Convert.ToDecimal(tCost).ToString("#,##0.00");
			this.TextPlannedCost = string.Format("{0:#,##0.00} /", Convert.ToDecimal(cost));


			TextActualCostColor = Colors.Black;
			if (tCost > 0)
			{
				TextActualCostColor = Colors.Green;
			}
			else if (tCost < 0)
			{
				TextActualCostColor = Colors.Red;
			}


			// The planned text already ends in " /", so the tooltip reads planned cost, then a
			// slash, then the difference.
			this.TooltipText = this.TextPlannedCost + this.TextActualCost;
		}

		#region Public Properties

		public override DateTime Date { get; }
		public string TextPlannedCost { get; }
		public string TextActualCost { get; }
		public bool CanReadFinance { get; }
		public string TooltipText { get; }
		public Color TextActualCostColor { get; }

		#endregion

		public override bool Equals(object obj)
		{
			return obj is ProjectCostLineEventInfo other && base.Equals(other)
				&& TextPlannedCost == other.TextPlannedCost && TextActualCost == other.TextActualCost;
		}

		public override int GetHashCode()
		{
			// Combines the same values that Equals compares, so equal instances hash alike.
			return base.GetHashCode()
				 + TextPlannedCost.GetHashCode()
				 + TextActualCost.GetHashCode();
		}
	}
}
