using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// The not yet completed works of the period that the current user has initiated.
    /// </summary>
    public class DashBoardCurrentIniciatorTaskViewModel : DashBoardItem, IDisposable
    {
        public DashBoardCurrentIniciatorTaskViewModel()
        {
            Tasks = new List<WorkViewModel>();
        }

        public List<WorkViewModel> Tasks { get; private set; }

        public int TasksCount => Tasks?.Count ?? 0;

        public Task UpdateAsync(List<WorkViewModel> taskList, CancellationToken token)
        {
            var currentUserId = ResourceCache.CurrentUserId;
            var tasks = new List<WorkViewModel>();
            foreach (var task in taskList)
            {
                token.ThrowIfCancellationRequested();
                if (task.Model.InitiatorId == currentUserId && !task.IsCompleted &&
                    IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(task, TimePeriod))
                {
                    tasks.Add(task);
                }
            }

            Tasks = tasks;
            OnPropertyChanged(nameof(Tasks));
            OnPropertyChanged(nameof(TasksCount));
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Tasks = null;
        }
    }
}
