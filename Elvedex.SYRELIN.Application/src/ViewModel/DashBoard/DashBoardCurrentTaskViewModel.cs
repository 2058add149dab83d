using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// The not yet completed works of the period that belong to the current user; the heirs say how
    /// a work belongs to the user.
    /// </summary>
    public abstract class DashBoardCurrentTaskViewModel : DashBoardItem, IDisposable
    {
        protected DashBoardCurrentTaskViewModel()
        {
            Tasks = new List<WorkViewModel>();
        }

        public List<WorkViewModel> Tasks { get; private set; }

        public int TasksCount => Tasks?.Count ?? 0;

        /// <summary>
        /// Whether the work belongs to the user with the given id.
        /// </summary>
        protected abstract bool BelongsToUser(WorkViewModel task, ResourceId userId);

        public Task UpdateAsync(List<WorkViewModel> taskList, CancellationToken token)
        {
            var currentUserId = ResourceCache.CurrentUserId;
            var tasks = new List<WorkViewModel>();
            foreach (var task in taskList)
            {
                token.ThrowIfCancellationRequested();
                if (BelongsToUser(task, currentUserId) && !task.IsCompleted &&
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
