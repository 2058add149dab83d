/*
 * Predicates that classify a task against today's date and a reporting period, shared through one
 * instance. The period checks go to IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds.
 * Completed tasks are further split by status into ready and finished.
 */
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Data.Models;
using System;

namespace Elvedex.SYRELIN.Application.Tools.StateCalculators
{
    public class TaskStateCalculator : ITaskStateCalculator
    {
        private static readonly TaskStateCalculator _instanse = new TaskStateCalculator();

        private TaskStateCalculator()
        {
        }

        public static TaskStateCalculator Instanse => _instanse;

        public bool IsNewTask(ITask task, DateTime periodEnd)
        {
            // A new task has not really started, and its planned start falls between today and
            // periodEnd, inclusive.
            return task.RealStartTime == null &&
                   task.StartTime.Date >= DateTime.Today &&
                   task.StartTime.Date <= periodEnd;
        }

        public bool IsWaitingTask(ITask task)
        {
            // A task is waiting if its planned start is today, it has not really started and it
            // was not given out.
            return task.StartTime.Date == DateTime.Today &&
                   task.RealStartTime == null && !task.TaskWasGiven;
        }

        public bool IsOutdateBeginTask(ITask task, SyrelinTimePeriod period)
        {
            return task.RealStartTime == null &&
                   task.StartTime.Date < DateTime.Today &&
                   IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(task, period);
        }

        public bool IsStartedTask(ITask task, SyrelinTimePeriod period)
        {
            // The earlier of the real and planned start dates must be on or before today, and the
            // task must have no real end yet.
            return task.RealStartTime != null &&
                       task.RealEndTime == null &&
                       DateTimeExtendion.GetMin(task.RealStartTime.Value.Date, task.StartTime.Date) <=
                       DateTime.Today &&
                       IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(task, period);
        }

        public bool IsOutdateEndTask(ITask task, DateTime periodStart)
        {
            // The task is running with a planned end before today but not before periodStart; the
            // interval check is not used here.
            return task.RealStartTime != null &&
                   task.RealEndTime == null &&
                   task.EndTime.Date >= periodStart &&
                   task.EndTime.Date < DateTime.Today;
        }

        public bool IsCompletedTask(ITask task, SyrelinTimePeriod period)
        {
            return task.IsCompleted && IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(task, period);
        }

        public bool IsReadyTask(ITask task, SyrelinTimePeriod period)
        {
            // Ready and Finished split completed tasks in the period by Status.
            return IsCompletedTask(task, period) && task.Status == TaskStatus.Ready;
        }

        public bool IsFinishedTask(ITask task, SyrelinTimePeriod period)
        {
            return IsCompletedTask(task, period) && task.Status == TaskStatus.Finish;
        }
    }
}
