/*
 * Shows how loaded the employee resources are for a chosen loading state and time period, with
 * filter buttons to change either. Creation goes through CreateAsync, which waits for the
 * dashboard's work list, runs a cancellable recalculation on the shared calculator, reads the
 * resulting collection and only then builds the filter buttons. A state filter re-reads the
 * collection from the calculator. A period filter changes the period, reruns the recalculation and
 * then refreshes, keeping the current state. The calculator instance, _timePeriod and _resources
 * are the state these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.Application.ViewModel.DashBoard;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Commands;
using Task = System.Threading.Tasks.Task;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class NavigationResourcesLoadViewModel : ResourcesLoadViewModel, IHaveCancellableActivities, IDisposable
    {
        /// <summary>
        /// Shared singleton: Calculate writes into it and GetResourcesCollection reads back from
        /// it, so a collection only reflects the period of the last finished recalculation.
        /// </summary>
        private readonly ResourcesLoadCalculator _resourcesLoadCalculator = ResourcesLoadCalculator.Instance;
        /// <summary>
        /// Read by RecalculateResourcesAsync when it runs, so it must be assigned before the
        /// recalculation starts.
        /// </summary>
        private SyrelinTimePeriod _timePeriod;
        /// <summary>
        /// Last collection read from the calculator; its ResourceLoadingState decides which state
        /// button starts checked and is reused when only the period changes.
        /// </summary>
        private DashBoardResourcesCollection _resources;
        /// <summary>
        /// Wraps RecalculateResourcesAsync so CancelActivitiesAsync can stop a running
        /// recalculation.
        /// </summary>
        private readonly CancellableTask<List<WorkViewModel>> _resourcesLoadRecalculationTask;

        /// <summary>
        /// Private so that callers go through CreateAsync and receive an instance only after its
        /// data and filter buttons are ready.
        /// </summary>
        private NavigationResourcesLoadViewModel(SyrelinTimePeriod timePeriod, IServiceProvider services)
            : base(NavigationType.Launcher, services)
        {
            _timePeriod = timePeriod;
            _resourcesLoadRecalculationTask =
                new CancellableTask<List<WorkViewModel>>(RecalculateResourcesAsync);
        }

        /// <summary>
        /// The order matters: the calculator must be recalculated before UpdateDataAsync reads the
        /// collection, and InitFilterCommands reads _resources, which is null until UpdateDataAsync
        /// has run.
        /// </summary>
        private async Task InitializeAsync(ResourceLoadingState resourceLoadingState, SyrelinTimePeriod timePeriod)
        {
            List<WorkViewModel> allWorks = await DashBoardViewModel.AllWorksTask;

            await _resourcesLoadRecalculationTask.ExecuteAsync(allWorks);

            await UpdateDataAsync(resourceLoadingState, timePeriod);

            InitFilterCommands();
        }

        public static async Task<NavigationResourcesLoadViewModel> CreateAsync(ResourceLoadingState resourceLoadingState, SyrelinTimePeriod timePeriod, IServiceProvider services)
        {
            NavigationResourcesLoadViewModel newInstance = new NavigationResourcesLoadViewModel(timePeriod, services);

            await newInstance.InitializeAsync(resourceLoadingState, timePeriod);

            return newInstance;
        }
        
        /// <summary>
        /// Rebuilds the displayed data: reads the collection for the given state, keeps only
        /// employees, fills the plan list, reapplies grouping and filtering, sets the chart range,
        /// then notifies the view that FilteredResources changed.
        /// </summary>
        private async Task UpdateDataAsync(ResourceLoadingState resourceLoadingState, SyrelinTimePeriod timePeriod)
        {
            _resources = _resourcesLoadCalculator.GetResourcesCollection(resourceLoadingState);

            // Resources that are not employees are dropped here and never reach the view.
            Resources = _resources.Where(r => r.IsEmployee).Select(r => new ResourceViewModel(r)).ToList();

            // Uses the navigation close token, so filling can stop when the view is closed.
            await FillResourceListAsync(PlanListViewModel.ActualPlans, NavigationManager.GetOnCloseCancellationToken());

            GroupInit();
            FilterInit();
            // The chart spans exactly the period, for example BeginDate through EndDate of the
            // selected month.
            HotChartStart = timePeriod.BeginDate;
            HotChartEnd = timePeriod.EndDate;

            OnPropertyChanged("FilteredResources");
        }

        private void InitFilterCommands()
        {
            // A button starts checked only when its Parameter matches the current collection's
            // state, so exactly one of the four is checked; the Parameter is what
            // FilterByStateAsync receives back.
            CommandGroupViewModel stateGroup = new CommandGroupViewModel
            {
                Name = Ru.SYRELIN.Localization.Properties.Resources.Resources1,
                Items = new List<object>
                {
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.All, FilterByStateAsync, _resources.ResourceLoadingState  == ResourceLoadingState.All)
                    {
                        Parameter = ResourceLoadingState.All
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Underused1, FilterByStateAsync, _resources.ResourceLoadingState  == ResourceLoadingState.Underused)
                    {
                        Parameter = ResourceLoadingState.Underused
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Overloaded1, FilterByStateAsync, _resources.ResourceLoadingState  == ResourceLoadingState.Overloaded)
                    {
                        Parameter = ResourceLoadingState.Overloaded
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Free1, FilterByStateAsync, _resources.ResourceLoadingState  == ResourceLoadingState.Free)
                    {
                        Parameter = ResourceLoadingState.Free
                    },
                }
            };

            // Same pattern for periods: the button whose TimePeriodType equals
            // _timePeriod.PeriodType starts checked and its Parameter is passed to
            // FilterByPeriodAsync.
            CommandGroupViewModel periodGroup = new CommandGroupViewModel
            {
                Name = Ru.SYRELIN.Localization.Properties.Resources.Period,
                Items = new List<object>
                {
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.NotDefined1, FilterByPeriodAsync, _timePeriod.PeriodType == TimePeriodType.None)
                    {
                        Parameter = TimePeriodType.None
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Week, FilterByPeriodAsync, _timePeriod.PeriodType == TimePeriodType.Week)
                    {
                        Parameter = TimePeriodType.Week
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Month, FilterByPeriodAsync, _timePeriod.PeriodType == TimePeriodType.Month)
                    {
                        Parameter = TimePeriodType.Month
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Quarter, FilterByPeriodAsync, _timePeriod.PeriodType == TimePeriodType.Quarter)
                    {
                        Parameter = TimePeriodType.Quarter
                    },
                    new StateViewModel(Ru.SYRELIN.Localization.Properties.Resources.Year, FilterByPeriodAsync, _timePeriod.PeriodType == TimePeriodType.Year)
                    {
                        Parameter = TimePeriodType.Year
                    },
                },
            };

            // Called from InitializeAsync, so both groups are added once for each instance.
            CommandGroups.Add(stateGroup);
            CommandGroups.Add(periodGroup);
        }

        private async void FilterByStateAsync(StateViewModel sender, object parameter)
        {
            // The parameter is the ResourceLoadingState set as Parameter on the clicked button;
            // any other type would make this cast throw.
            ResourceLoadingState resourceLoadingState = (ResourceLoadingState) parameter;

            _resources = _resourcesLoadCalculator.GetResourcesCollection(resourceLoadingState);

            await UpdateDataAsync(resourceLoadingState, _timePeriod);
        }

        private async void FilterByPeriodAsync(StateViewModel sender, object parameter)
        {
            // The new period is derived from the chosen type alone and must be stored before the
            // recalculation, which reads _timePeriod.
            _timePeriod = ResourcesLoadCalculator.TimePeriodForResources((TimePeriodType) parameter);

            List<WorkViewModel> allWorks = await DashBoardViewModel.AllWorksTask;

            // Recalculates with the full work list for the new period before the refreshed
            // collection is read.
            await _resourcesLoadRecalculationTask.ExecuteAsync(allWorks);
            
            // The loading state stays as it was; only the period changes.
            await UpdateDataAsync(_resources.ResourceLoadingState, _timePeriod);
        }

        /// <summary>
        /// Пересчитывает ресурсы
        /// </summary>
        private Task RecalculateResourcesAsync(List<WorkViewModel> allWorks, CancellationToken token)
        {
            // Runs on the thread pool. If the token is already cancelled, Task.Run returns a
            // cancelled task without running the calculation; once running, cancellation is left
            // to Calculate.
            return Task.Run(() =>
            {
                _resourcesLoadCalculator.Calculate(allWorks, _timePeriod, token);

            }, token);
        }
        
        /// <summary>
        /// Lets the navigation stop the background recalculation through
        /// IHaveCancellableActivities.
        /// </summary>
        public Task CancelActivitiesAsync()
        {
            return _resourcesLoadRecalculationTask.CancelAsync();
        }

        /// <summary>
        /// Drops the reference only: the collection belongs to the shared calculator, which other
        /// views still show. Later reads of _resources would then fail.
        /// </summary>
        public void Dispose()
        {
            _resources = null;
        }
    }
}
