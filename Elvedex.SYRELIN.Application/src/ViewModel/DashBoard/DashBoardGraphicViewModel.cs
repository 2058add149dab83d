using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// Line chart of the works over the chosen period: how many works are planned to end and how
    /// many actually ended on each day. Periods longer than a quarter are drawn by month.
    /// </summary>
    public class DashBoardGraphicViewModel : DashBoardItem
    {
        private const int MAX_DAYS_BY_DAY = 92;

        public DashBoardGraphicViewModel()
        {
            Lines = new ObservableCollection<LineSeriesViewModel>();
        }

        public ObservableCollection<LineSeriesViewModel> Lines { get; private set; }

        /// <summary>
        /// For the whole-history period the chart spans the dates of the works themselves.
        /// </summary>
        public Task UpdateAsync(List<WorkViewModel> taskList)
        {
            var period = GetChartPeriod(taskList);
            var planned = new TaskDistribution();
            var finished = new TaskDistribution();
            if (period != null)
            {
                foreach (var task in taskList)
                {
                    if (task.EndTime.Date >= period.BeginDate && task.EndTime.Date <= period.EndDate)
                    {
                        planned.AddValue(task.EndTime.Date, 1);
                    }
                    if (task.RealEndTime.HasValue && task.RealEndTime.Value.Date >= period.BeginDate && task.RealEndTime.Value.Date <= period.EndDate)
                    {
                        finished.AddValue(task.RealEndTime.Value.Date, 1);
                    }
                }
                planned.FillToPeriod(period);
                finished.FillToPeriod(period);
                if (period.DaysCount > MAX_DAYS_BY_DAY)
                {
                    planned = planned.MonthTaskDistribution();
                    finished = finished.MonthTaskDistribution();
                }
            }

            Lines = new ObservableCollection<LineSeriesViewModel>
            {
                CreateLine(Resources.PlannedEffort, planned),
                CreateLine(Resources.Finished, finished)
            };
            OnPropertyChanged(nameof(Lines));
            return Task.CompletedTask;
        }

        private static LineSeriesViewModel CreateLine(string name, TaskDistribution distribution)
        {
            var line = new LineSeriesViewModel(name);
            foreach (var point in distribution)
            {
                line.Points.Add(new CartesianChartDataModel(point.Key, point.Value));
            }
            return line;
        }

        /// <summary>
        /// Null when the period is the whole history and there are no works to take dates from.
        /// </summary>
        private SyrelinTimePeriod GetChartPeriod(List<WorkViewModel> taskList)
        {
            if (TimePeriodType != TimePeriodType.None)
            {
                return new SyrelinTimePeriod(TimePeriod.BeginDate.Date, TimePeriod.EndDate.Date, TimePeriodType);
            }
            if (taskList.Count == 0)
            {
                return null;
            }
            var begin = taskList.Min(t => t.EndTime.Date);
            var end = taskList.Max(t => t.RealEndTime.HasValue && t.RealEndTime.Value > t.EndTime ? t.RealEndTime.Value.Date : t.EndTime.Date);
            return new SyrelinTimePeriod(begin, end, TimePeriodType.None);
        }
    }
}
