/*
 * Extends Telerik's default Gantt timeline behavior with extra markers for each row. The default
 * event infos are yielded first. For rows backed by a DataBoundPlanActivity, the method then
 * lazily adds further items, each only when it intersects the visible time range: a today line,
 * the parent plan's base deadline, the planned baseline, the real-duration bar, a percent label,
 * and a cost or resource label at the end date. It also adds the completed and remaining segments
 * and the start or end correction-block markers. Each item carries the row index so it lands on
 * the task's row. SyrelinTimeLineContainerSelector maps each item type to its visual.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class SyrelinTimeLineBehavior:DefaultGanttTimeLineVisualizationBehavior
	{
		protected override IEnumerable<IEventInfo> GetEventInfos(TimeLineVisualizationState state, HierarchicalItem hierarchicalItem)
		{

			foreach (var item  in base.GetEventInfos(state, hierarchicalItem))
				yield return item;

            // Rows whose source is not a DataBoundPlanActivity receive only the default items.
            var task = hierarchicalItem.SourceItem as DataBoundPlanActivity;
            if(task == null)
                yield break;


            //Дата "Сегодня"
            var today = new Range<long>(DateTime.Now.Ticks);
			// This is a single-tick range at local DateTime.Now, taken anew on each enumeration.
			if (today.IntersectsWith(state.VisibleTimeRange))
			{
                yield return  new TodayLineEventInfo(today, hierarchicalItem.Index,task);
			}

            //Базовый срок сдачи проекта
            var parentPlan = task.DataSource?.ParentPlan as IBaseDataHolder;
            // Skipped when the data source, its parent plan or the base end time is missing, or
            // when the plan is not an IBaseDataHolder.
            if (parentPlan != null && parentPlan.BaseEndTime != null)
            {
                var planEnd = new Range<long>(parentPlan.BaseEndTime.Value.Ticks);
                if (planEnd.IntersectsWith(state.VisibleTimeRange))
                {
                    yield return new DeadLineEventInfo(planEnd, hierarchicalItem.Index, task);
                }
            }


            //Бейзлайн
            if (task.StartPlanned != DateTime.MinValue && task.EndPlanned != DateTime.MinValue)
			{
				// DateTime.MinValue marks an unset date, so the baseline appears only when both
				// planned dates are set. The dates go through the view's Rounder before conversion
				// to ticks.
				var rounded = state.Rounder.Round(new DateRange(task.StartPlanned, task.EndPlanned));
				Range<long> baseline = new Range<long>(rounded.Start.Ticks, rounded.End.Ticks);

				//The method will return true if the current Range object has any part in the passed range.
				if (baseline.IntersectsWith(state.VisibleTimeRange))
				{
					yield return new BaselineEventInfo(baseline, hierarchicalItem.Index, task);
				}
			}



			//Линия - фактическая длительность задачи
			if (task.RealStart != DateTime.MinValue && task.RealEnd != DateTime.MinValue)
			{
				var rounded = state.Rounder.Round(new DateRange(task.RealStart, task.RealEnd));
				Range<long> progress = new Range<long>(rounded.Start.Ticks, rounded.End.Ticks);

				if (progress.IntersectsWith(state.VisibleTimeRange))
				{
					yield return new TaskProgressEventInfo(progress, hierarchicalItem.Index, task);
				}
			}

			//Линия - процент выполнения
			if (task.Start != DateTime.MinValue	&& task.End != DateTime.MinValue )
			{
				// A zero-length range at the task start that serves as the percent label's anchor.
				Range<long> timePercent = new Range<long>(task.Start.Ticks);
				if (timePercent.IntersectsWith(state.VisibleTimeRange))
				{
					yield return new TextPercentLineEventInfo(timePercent, hierarchicalItem.Index, task);
				}
			}

			//Линия дата окончания работ или дата освобождения ресурсов
			if (task.IsProjectActivity)
			{
				// Project activities get a cost label and all other tasks get a resource label.
				// Both use the same zero-length range at the task end.
				if (task.Start != DateTime.MinValue
					&& task.End != DateTime.MinValue)
				{
					Range<long> resourceSet = new Range<long>(task.End.Ticks);
					if (resourceSet.IntersectsWith(state.VisibleTimeRange))
					{
						yield return new ProjectCostLineEventInfo(resourceSet, hierarchicalItem.Index, task);
					}
				}
			}
			else
			{
				if (task.Start != DateTime.MinValue
					&& task.End != DateTime.MinValue)
				{
					Range<long> resourceSet = new Range<long>(task.End.Ticks);
					if (resourceSet.IntersectsWith(state.VisibleTimeRange))
					{
						yield return new RecouceLineEventInfo(resourceSet, hierarchicalItem.Index, task);
					}
				}
			}

			if (task.ShowCompletedWork)
			{
				DateTime start = task.Start;
				// Progress of 100 or more treats the task as complete up to End, so the right
				// segment becomes End to End. Example: start day 1, end day 10, progress 40 and
				// completed-work date day 5 give a left segment from day 1 to 5 and a right
				// segment from day 5 to 10.
				DateTime completionDate = task.Progress >= 100 ? task.End : task.CompletedWorkDate;
				DateTime end = task.End;

				var rounded = state.Rounder.Round(new DateRange(start, completionDate));
				Range<long> lefTaskCompletion = new Range<long>(rounded.Start.Ticks, rounded.End.Ticks);
				if (lefTaskCompletion.IntersectsWith(state.VisibleTimeRange))
				{
					yield return new LeftTaskCompletionEventInfo(lefTaskCompletion, hierarchicalItem.Index, task);
				}

				var rounded1 = state.Rounder.Round(new DateRange(completionDate, end));
				Range<long> rightTaskCompletion = new Range<long>(rounded1.Start.Ticks, rounded1.End.Ticks);
				if (rightTaskCompletion.IntersectsWith(state.VisibleTimeRange))
				{
					yield return new RightTaskCompletionEventInfo(rightTaskCompletion, hierarchicalItem.Index, task);
				}
			}



			// Ability to determine tasks that are time-blocked for corrections
			if (task.IsStartTimeBlockedForCorrection)
			{
                // The check uses the raw tick rather than a rounded range, and the marker receives
                // the unrounded date.
                if (state.VisibleTimeRange.ContainsValue(task.Start.Ticks))
                {
                    yield return new StartTimeBlockedForCorrectionEventInfo(task.Start, hierarchicalItem.Index, task);
                }
			}

			if (task.IsEndTimeBlockedForCorrection)
			{
                if (state.VisibleTimeRange.ContainsValue(task.End.Ticks))
                {
                    yield return new EndTimeBlockedForCorrectionEventInfo(task.End, hierarchicalItem.Index, task);
                }
			}
		}
	}
}
