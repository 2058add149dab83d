/*
 * Holds column filter predicates for the plan list and a loader for plan rows. Each predicate
 * turns one field of a plan row into text, upper-cases it and checks whether it contains the
 * shared NameFilterState text. The custom-field predicate also reads FilterColumnGuid. The owner
 * predicates keep only plans that are not denied to the current user. CollectForPlanInfos builds
 * row view models by fetching plans one project group at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Services;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Common;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public partial class PlanListViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
    {
        /// <summary>
        /// Date columns are formatted as day.month.year, so a filter of ".03." matches any date in
        /// March. A row with no date, or a null row, passes only when the filter is blank or
        /// whitespace.
        /// </summary>
        private bool BaseEndfilter(ShortPlanViewModel x)
        {
            return x?.BaseEndTime?.ToString("dd.MM.yyyy").ToUpper().Contains(NameFilterState.ToUpper()) ?? string.IsNullOrWhiteSpace(NameFilterState);
        }
        private bool BaseDurationfilter(ShortPlanViewModel x)
        {
            // Numeric columns compare the value's default string form, so a value of 1500 matches
            // the filter "50". A null row never passes, even when the filter is empty.
            return x?.BaseDuration.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool TasksStartfilter(ShortPlanViewModel x)
        {
            return x?.TasksStartTime?.ToString("dd.MM.yyyy").ToUpper().Contains(NameFilterState.ToUpper()) ?? string.IsNullOrWhiteSpace(NameFilterState);
        }
        private bool TasksEndfilter(ShortPlanViewModel x)
        {
            return x?.TasksEndTime?.ToString("dd.MM.yyyy").ToUpper().Contains(NameFilterState.ToUpper()) ?? string.IsNullOrWhiteSpace(NameFilterState);
        }
        private bool TasksDurationfilter(ShortPlanViewModel x)
        {
            return x?.TasksDuration.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool ProjectSortfilter(ShortPlanViewModel x)
        {
            return x?.Project.FullName.ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool AutorSortfilter(ShortPlanViewModel x)
        {
            // A row with no author is filtered out whatever the filter text is.
            return x?.Autor?.Name.ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool ResponsibleSortfilter(ShortPlanViewModel x)
        {
            return x?.Responsible?.Name.ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool CompliteSortfilter(ShortPlanViewModel x)
        {
            return x?.ComplitePercent.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool ProjectRealStartfilter(ShortPlanViewModel x)
        {
            return x?.ProjectRealStartTime?.ToString("dd.MM.yyyy").ToUpper().Contains(NameFilterState.ToUpper()) ?? string.IsNullOrWhiteSpace(NameFilterState);
        }
        private bool ProjectRealEndfilter(ShortPlanViewModel x)
        {
            return x?.ProjectRealEndTime?.ToString("dd.MM.yyyy").ToUpper().Contains(NameFilterState.ToUpper()) ?? string.IsNullOrWhiteSpace(NameFilterState);
        }
        private bool PlannedCostSortfilter(ShortPlanViewModel x)
        {
            return x?.PlannedCost.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool PaidCostSortfilter(ShortPlanViewModel x)
        {
            return x?.PaidCost.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool EffortSortfilter(ShortPlanViewModel x)
        {
            return x?.BaseEffort.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }
        private bool PrioritySortfilter(ShortPlanViewModel x)
        {
            return x?.Priority.ToString().ToUpper().Contains(NameFilterState.ToUpper()) ?? false;
        }

        private bool Customfilter(ShortPlanViewModel x)
        {
            // Custom field values are keyed by the string form of FilterColumnGuid. Rows without a
            // dictionary, or without that key, are always filtered out.
            return x?.CustomFieldsDictionary != null && x.CustomFieldsDictionary.ContainsKey(FilterColumnGuid.ToString())
                ? x.CustomFieldsDictionary[FilterColumnGuid.ToString()].Value.ToString().ToUpper().Contains(NameFilterState.ToUpper())
                : false;
        }

        private bool OwnerFilter(Plan x)
        {
            // Returns true when the plan is not denied for the user id held in the resource cache.
            return !IsDeniedFor(x, ResourceCache.CurrentUserId);
        }
        private bool DetailedOwnerFilter(Plan x)
        {
            return !IsDeniedFor(x, ResourceCache.CurrentUserId);
        }



        private async Task<ObservableCollection<ShortPlanViewModel>> CollectForPlanInfos(IEnumerable<PlanInfo> planInfos)
        {
            List<ShortPlanViewModel> plans = new List<ShortPlanViewModel>();

            // Grouping by project name gives one plan query per project, carrying that group's
            // plan ids. The query is deferred, so each request is made only when the loop below
            // reaches its group.
            IEnumerable<Task<Plan[]>> createingCollection = from planInfo in planInfos
                                                            group planInfo by planInfo.ProjectName into g
                                                            select DataManager.Current.PlanQuery.GetPlanForProjectAsync((from plan in g select plan.Plan.PlId).ToArray());
            foreach (Task<Plan[]> item in createingCollection)
            {
                // Null entries in the query result are dropped before view models are built.
                IEnumerable<Plan> plansForAdd = (await item.ConfigureAwait(false)).Where(plan => plan != null);

                IEnumerable<PlanInfoViewModel> PlanInfoListnew = (from x in plansForAdd select new PlanInfoViewModel(x.PlanInfo));

                // ConfigureAwait(false) means the rest of the method, including building the
                // returned collection, may run off the caller's context.
                IEnumerable<ShortPlanViewModel> currentPlans = await EngineeringService.GetShortPlans(PlanInfoListnew).ConfigureAwait(false);

                plans.AddRange(currentPlans);
            }

            // Rows keep the order of the project groups, and within a group the order the short
            // plans were returned.
            return new ObservableCollection<ShortPlanViewModel>(plans);
        }
    }
}
