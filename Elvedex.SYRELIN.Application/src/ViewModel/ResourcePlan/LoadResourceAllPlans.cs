/*
 * Collects, for one resource, every actual plan that counts toward resource load and holds one of
 * its leaf tasks. Each such plan is wrapped as a LoadResourceConcretePlan. CreateAsync does the
 * filtering and loading; Days and Name pass through to the resource view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Common.Collections;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class LoadResourceAllPlans
    {
        private readonly ResourceViewModel _resourceViewModel;

        private LoadResourceAllPlans(ResourceViewModel resourceViewModel)
        {
            _resourceViewModel = resourceViewModel;
        }

        public static async Task<LoadResourceAllPlans> CreateAsync(ResourceViewModel resourceViewModel)
        {
            var instance = new LoadResourceAllPlans(resourceViewModel);

            // The query is lazy. Task.WhenAll enumerates it once and starts every plan load before
            // awaiting them together. Its results come back in the order of the filtered plans.
            var planTasks = PlanListViewModel.ActualPlans
                .Where(instance.PlanContainsResourceTask)
                .Select(shortPlanViewModel => PlanViewModel.CreateAsync(shortPlanViewModel, false, NavigationManager.Instance.Services));
            var plans = await Task.WhenAll(planTasks);
            List<LoadResourceConcretePlan> loadResourceConcretePlans = new List<LoadResourceConcretePlan>(plans.Length);
            foreach (var thePlan in plans)
            {
                loadResourceConcretePlans.Add(new LoadResourceConcretePlan(resourceViewModel, thePlan));
            }

            instance.LoadResourceConcretePlan = loadResourceConcretePlans;

            return instance;
        }

        public List<LoadResourceConcretePlan> LoadResourceConcretePlan { get; set; }

        public ObservableDictionary<DateTime, WorkDay> Days => _resourceViewModel.Days;

        public string Name => _resourceViewModel.Resource.Name;

        /// <summary>
        /// True only when the plan is counted in resource load and has a non-parent task whose
        /// resource equals this one. Tasks without a resource are passed over.
        /// </summary>
        private bool PlanContainsResourceTask(ShortPlanViewModel p)
        {
            return p.IsCountingInResourseLoad
                   && p.TaskItems
                       .Any(t => t.Resource != null
                                 && t.Resource.Equals(_resourceViewModel.Resource)
                                 && !t.IsParent);
        }
    }
}
