/*
 * Exposes the resource-load results of the shared ResourcesLoadCalculator to the dashboard through
 * four collection properties that read straight from the calculator. UpdateAsync runs the
 * calculation on a worker thread for the given task list, the current TimePeriod and a
 * cancellation token. Afterwards it always raises notifications and clears IsCalculating, even
 * when the run fails or is cancelled. The period setters override the base versions so that each
 * period comes from the calculator.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    public class DashBoardResourcesViewModel : DashBoardItem, IDisposable
    {
        /// <summary>
        /// Captured once from the singleton at construction. The four properties below read through
        /// it, so they show whatever this shared instance last computed.
        /// </summary>
        private readonly ResourcesLoadCalculator _resourcesLoadCalculator;

        private bool _isCalculating = true;

        public DashBoardResourcesViewModel()
        {
            _resourcesLoadCalculator = ResourcesLoadCalculator.Instance;
        }

        public DashBoardResourcesCollection AllResources => _resourcesLoadCalculator.AllResources;
        public DashBoardResourcesCollection OverloadedResources => _resourcesLoadCalculator.OverloadedResources;
        public DashBoardResourcesCollection UnderusedResources => _resourcesLoadCalculator.UnderusedResources;
        public DashBoardResourcesCollection FreeResources => _resourcesLoadCalculator.FreeResources;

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
        /// The token is passed to Task.Run, so an already cancelled token skips the work, and also
        /// to Calculate so it can stop mid-run. Any exception, including cancellation, reaches the
        /// caller after the finally block has run.
        /// </summary>
        public async Task UpdateAsync(List<WorkViewModel> taskList, CancellationToken token)
        {
            IsCalculating = true;
            try
            {
                await Task.Run(() =>
                {
                    _resourcesLoadCalculator.Calculate(taskList, TimePeriod, token);
                }, token);
            }
            finally
            {
                // Running this in finally ensures the busy indicator is cleared and bindings
                // refresh whether or not the calculation succeeded.
                UpdateViewState();
            }
        }

        private void UpdateViewState()
        {
            OnPropertyChanged("AllResources");
            OnPropertyChanged("OverloadedResources");
            OnPropertyChanged("UnderusedResources");
            OnPropertyChanged("FreeResources");
            IsCalculating = false;
        }

        #region Текущие рамки периода
        
        protected override void SetNoneTimePeriod()
        {
            // Each setter asks the calculator for the period matching its type, instead of using
            // the base class computation.
            TimePeriod = ResourcesLoadCalculator.TimePeriodForResources(TimePeriodType.None);
        }

        protected override void SetWeekTimePeriod()
        {
            TimePeriod = ResourcesLoadCalculator.TimePeriodForResources(TimePeriodType.Week);
        }

        protected override void SetMonthTimePeriod()
        {
            TimePeriod = ResourcesLoadCalculator.TimePeriodForResources(TimePeriodType.Month);
        }

        protected override void SetQuarterTimePeriod()
        {
            TimePeriod = ResourcesLoadCalculator.TimePeriodForResources(TimePeriodType.Quarter);
        }

        protected override void SetYearTimePeriod()
        {
            TimePeriod = ResourcesLoadCalculator.TimePeriodForResources(TimePeriodType.Year);
        }

        #endregion

        #region Dispose

        private void ReleaseUnmanagedResources()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (disposing)
            {
                // The field was taken from Instance, so the shared singleton is skipped here and
                // is not disposed by this view model.
                if (!ReferenceEquals(_resourcesLoadCalculator, ResourcesLoadCalculator.Instance))
                    _resourcesLoadCalculator?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DashBoardResourcesViewModel()
        {
            // The finalizer passes false, so only the empty release method runs and the calculator
            // is left untouched.
            Dispose(false);
        }

        #endregion
    }
}
