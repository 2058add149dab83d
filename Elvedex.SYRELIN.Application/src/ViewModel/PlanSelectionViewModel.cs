/*
 * Lists the plans a user may pick as a subplan or template, and validates that one was picked.
 * CreateAsync runs the private constructor and then InitPlans, so Plans is filled before the
 * instance is handed out; the constructor alone leaves Plans null. Candidates come either from the
 * template list or from PlanListViewModel.ActualPlans. They are filtered by access rights and, for
 * ordinary plans, by CanBeSubplan, then wrapped as PlanInfoViewModel. The selected item drives
 * SubPlanId, CanApplied and the IDataErrorInfo message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Application.Navigation;
using System.Linq;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class PlanSelectionViewModel : BaseViewModel, IDataErrorInfo
    {
        private WorkViewModel _workItem = new WorkViewModel();

        private PlanSelectionViewModel(List<object> subPlanIds, bool isTemplate, bool loadTemplates = false)
        {
            // Loading templates makes IsTemplate true even when isTemplate is false.
            IsTemplate = isTemplate || loadTemplates;
            SubplansIds = subPlanIds;
            _loadTemplates = loadTemplates;
        }

        public static async Task<PlanSelectionViewModel> CreateAsync(List<object> subPlanIds, bool isTemplate, bool loadTemplates = false)
        {
            var instance = new PlanSelectionViewModel(subPlanIds, isTemplate, loadTemplates);
            await instance.InitPlans();
            return instance;
        }

        private async Task InitPlans()
        {
            List<ShortPlanViewModel> actualPlans;
            if (_loadTemplates)
            {
                var templates = await NavigationManager.Instance.PlanList.GetTemplatesAsync();
                // Templates skip the CanBeSubplan check, so only access rights filter them.
                actualPlans = templates
                    .Where(IsAccessedPlan)
                    .ToList();
            }
            else
            {
                actualPlans = PlanListViewModel.ActualPlans
                    .Where(p => CanBeSubplan(p) && IsAccessedPlan(p))
                    .ToList();
            }

            Plans = actualPlans.Select(p => new PlanInfoViewModel(p)).ToList();
        }

        public bool IsTemplate { get; private set; }

        /// <summary>
        /// Null until a plan is selected, which keeps CanApplied false.
        /// </summary>
        public string SubPlanId => SelectedPlan == null ? null : SelectedPlan.Id;

        public bool CanApplied => SubPlanId != null;

        public bool NeedSaveReference { get; set; }

        public WorkViewModel WorkItem
        {
            get { return _workItem; }
            set { _workItem = value; }
        }

        public List<object> SubplansIds { get; private set; }

        /// <summary>
        /// Rejects a plan whose SaveId is already in SubplansIds, and also a plan whose task tree,
        /// followed through subplan links, reaches any of those ids.
        /// </summary>
        private bool CanBeSubplan(ShortPlanViewModel plan)
        {
            return !SubplansIds.Contains(plan.Model.SaveId)
                   && !ContainsPlanIds(plan, SubplansIds);
        }

        private static bool IsAccessedPlan(ShortPlanViewModel plan)
        {
            return !plan.IsDeniedFor(ResourceCache.CurrentUserId);
        }

        /// <summary>
        /// Walks the task items' non-null SubPlanId values depth first. It returns true at the
        /// first id found in subIds; otherwise it recurses into that id's plan when ActualPlans
        /// holds it. Example: subIds = {A}, plan B has a task with SubPlanId C, and C has a task
        /// with SubPlanId A, so B yields true. Ids absent from ActualPlans are not followed, and a
        /// null plan gives false.
        /// </summary>
        private static bool ContainsPlanIds(ShortPlanViewModel plan, ICollection<object> subIds)
        {
            if (plan != null)
            {
                foreach (var id in plan.Model.TaskItems.Select(task => task.SubPlanId).Where(id => id != null))
                {
                    if (subIds.Contains(id))
                    {
                        return true;
                    }

                    var subPlan = PlanListViewModel.ActualPlans.FirstOrDefault(p => p.Model.SaveId.Equals(id));
                    if (subPlan != null && ContainsPlanIds(subPlan, subIds))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public IEnumerable<PlanInfoViewModel> Plans { get; set; }

        public PlanInfoViewModel SelectedPlan { get; set; }

        /// <summary>
        /// Only "SelectedPlan" is validated, and an empty string means no error. A missing
        /// selection returns one of two localized messages chosen by ResourceHelper.PlanToProject.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;
                if (columnName== "SelectedPlan")
                {
                    if (SelectedPlan == null)
                    {
                        error = ResourceHelper.PlanToProject(Resources.YouMustChoosePlan, Resources.YouMustChoosePlanNetwork);
                    }
                }

                return error;
            }
        }

        public string Error
        {
            get;
            private set;
        }

        private PlanInfoViewModel _selectedPlan;
        private bool _loadTemplates;
    }
}
