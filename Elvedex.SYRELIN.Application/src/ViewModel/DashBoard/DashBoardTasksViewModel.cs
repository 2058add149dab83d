/*
 * Classifies a list of works into five state buckets for the current period and turns the bucket
 * sizes into pie chart slices with percentage labels. UpdateAsync runs synchronously and builds
 * fresh lists. It swaps them into the properties and then, through UpdateViewState, notifies each
 * list, rebuilds the chart and clears IsCalculating. One work may land in several buckets or in
 * none, so the chart total counts bucket entries rather than works.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// Sorts the works of the actual plans into state buckets for the chosen period (by
    /// TaskStateCalculator) and turns the bucket sizes into pie chart slices. A work is counted
    /// once in each bucket it falls into.
    /// </summary>
    public class DashBoardTasksViewModel : DashBoardItem, IDisposable
    {
        /// <summary>
        /// True from construction, so the view shows a busy state until the first update finishes.
        /// </summary>
        private bool _isCalculating = true;
        /// <summary>
        /// Sum of all bucket sizes and the denominator for slice percentages; a work in two buckets
        /// counts twice.
        /// </summary>
        private int _totalTasksCount;

        public DashBoardTasksViewModel()
        {
            TasksCollection = new ObservableCollection<PieChartDataModel>();
            AllTasks = new List<WorkViewModel>();
            NewTasks = new List<WorkViewModel>();
            OutdatedBeginTasks = new List<WorkViewModel>();
            StartedTasks = new List<WorkViewModel>();
            OutdatedEndTasks = new List<WorkViewModel>();
            CompletedTasks = new List<WorkViewModel>();
        }

        public List<WorkViewModel> AllTasks { get; private set; }
        public List<WorkViewModel> NewTasks { get; private set; }
        public List<WorkViewModel> OutdatedBeginTasks { get; private set; }
        public List<WorkViewModel> StartedTasks { get; private set; }
        public List<WorkViewModel> OutdatedEndTasks { get; private set; }
        public List<WorkViewModel> CompletedTasks { get; private set; }

        public ObservableCollection<PieChartDataModel> TasksCollection { get; private set; }

        public bool IsCalculating
        {
            get { return _isCalculating; }
            private set
            {
                if (value == _isCalculating) return;
                _isCalculating = value;
                OnPropertyChanged("IsCalculating");
            }
        }

        /// <summary>
        /// The buckets are rebuilt as new lists and swapped in; the bindings are notified in the
        /// finally, also after a cancellation.
        /// </summary>
        public Task UpdateAsync(List<WorkViewModel> taskList, CancellationToken token)
        {
            // Set before the loop; the finally clears it again even if classification throws.
            IsCalculating = true;
            try
            {
                var calculator = TaskStateCalculator.Instanse;
                var newTasks = new List<WorkViewModel>();
                var outdatedBeginTasks = new List<WorkViewModel>();
                var startedTasks = new List<WorkViewModel>();
                var outdatedEndTasks = new List<WorkViewModel>();
                var completedTasks = new List<WorkViewModel>();
                foreach (var task in taskList)
                {
                    // A cancellation leaves the previous lists and total untouched, since nothing
                    // is assigned until the loop ends; the finally still re-notifies and rebuilds
                    // the chart from the old values.
                    token.ThrowIfCancellationRequested();
                    // The new and outdated-end checks take only one bound of the period; the other
                    // three take the whole period.
                    if (calculator.IsNewTask(task, TimePeriod.EndDate))
                    {
                        newTasks.Add(task);
                    }
                    if (calculator.IsOutdateBeginTask(task, TimePeriod))
                    {
                        outdatedBeginTasks.Add(task);
                    }
                    if (calculator.IsStartedTask(task, TimePeriod))
                    {
                        startedTasks.Add(task);
                    }
                    if (calculator.IsOutdateEndTask(task, TimePeriod.BeginDate))
                    {
                        outdatedEndTasks.Add(task);
                    }
                    if (calculator.IsCompletedTask(task, TimePeriod))
                    {
                        completedTasks.Add(task);
                    }
                }

                // A copy, so later changes to the caller's list do not alter AllTasks.
                AllTasks = new List<WorkViewModel>(taskList);
                NewTasks = newTasks;
                OutdatedBeginTasks = outdatedBeginTasks;
                StartedTasks = startedTasks;
                OutdatedEndTasks = outdatedEndTasks;
                CompletedTasks = completedTasks;
                // Example: 3 new, 1 started and 1 completed works give a total of 5, so the
                // started slice reads 20%.
                _totalTasksCount = NewTasks.Count + OutdatedBeginTasks.Count + StartedTasks.Count +
                                   OutdatedEndTasks.Count + CompletedTasks.Count;
            }
            finally
            {
                UpdateViewState();
            }

            return Task.CompletedTask;
        }

        private void UpdateViewState()
        {
            OnPropertyChanged("AllTasks");
            OnPropertyChanged("NewTasks");
            OnPropertyChanged("OutdatedBeginTasks");
            OnPropertyChanged("StartedTasks");
            OnPropertyChanged("OutdatedEndTasks");
            OnPropertyChanged("CompletedTasks");
            UpdateDiagramData();
            // Notified after the rebuild, because the rebuild swaps in a new collection instance.
            OnPropertyChanged("TasksCollection");
            IsCalculating = false;
        }

        /// <summary>
        /// Whole percentage of all bucket entries; an empty chart or a share that rounds to 0 gives
        /// no label.
        /// </summary>
        private string PercentValue(int value)
        {
            if (_totalTasksCount == 0)
                return string.Empty;
            // Example: 1 of 3 gives 33.33, rounded to 33 and labelled "33%"; 1 of 300 rounds to 0
            // and gets no label.
            var percentValue = Math.Round((float)value / _totalTasksCount * 100).ToString(CultureInfo.InvariantCulture);
            return percentValue != "0" ? percentValue + "%" : string.Empty;
        }

        private void UpdateDiagramData()
        {
            // After Dispose the collection is null and the chart is no longer rebuilt.
            if (TasksCollection == null)
                return;
            // The chart collection is replaced, not changed item by item, because the update runs
            // on a worker thread.
            TasksCollection = new ObservableCollection<PieChartDataModel>
            {
                new PieChartDataModel(PercentValue(NewTasks.Count), Resources.InDeveloping, NewTasks.Count),
                new PieChartDataModel(PercentValue(OutdatedBeginTasks.Count), Resources.OutOfDateStartHeader, OutdatedBeginTasks.Count),
                new PieChartDataModel(PercentValue(StartedTasks.Count), Resources.InWork, StartedTasks.Count),
                new PieChartDataModel(PercentValue(OutdatedEndTasks.Count), Resources.OutOfDateEndHeader, OutdatedEndTasks.Count),
                new PieChartDataModel(PercentValue(CompletedTasks.Count), Resources.CompleteAllTasks, CompletedTasks.Count)
            };
        }

        /// <summary>
        /// Only drops the lists and the chart collection; a later update refills the lists, but no
        /// chart is built again.
        /// </summary>
        public void Dispose()
        {
            AllTasks = null;
            NewTasks = null;
            OutdatedBeginTasks = null;
            StartedTasks = null;
            OutdatedEndTasks = null;
            CompletedTasks = null;
            TasksCollection = null;
        }
    }
}
