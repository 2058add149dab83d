/*
 * Prepares the data for a single resource's load dialog. A static CreateAsync picks one of two
 * private constructors. Both constructors read the current user's finance permission, and the
 * hot-chart variant also stores its date range and turns ShowHotChart on. CreateAsync then awaits
 * InitializeAsync, which stores the resource and schedule and fills ItemSource.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class ResourceLoadDialogViewModel
    {
        public bool CanReadFinance { get; private set; }

        /// <summary>
        /// Without hot-chart dates, ShowHotChart stays false and both dates keep their default
        /// value.
        /// </summary>
        private ResourceLoadDialogViewModel()
        {
            CanReadFinance = ResourceCache.CurrentUserInfo.GetPermission<Data.Models.Permissions.FinancePermission>().CanReadFinances;
        }

        private ResourceLoadDialogViewModel(DateTime hotChartStart, DateTime hotChartEnd)
        {
            HotChartStart = hotChartStart;
            CanReadFinance = ResourceCache.CurrentUserInfo.GetPermission<Data.Models.Permissions.FinancePermission>().CanReadFinances;
            HotChartEnd = hotChartEnd;
            ShowHotChart = true;
        }

        private async Task InitializeAsync(ResourceViewModel resourceViewModel, WorkTimeSchedule schedule)
        {

            Resource = resourceViewModel.Resource;
            Schedule = schedule;
            // A resource with children becomes a group tree and any other resource a flat plan
            // list. Either way ItemSource holds exactly one item, which the template selector
            // tells apart by type.
            if (resourceViewModel.HasChild)
            {
                var group = await LoadGroupAllPlans.CreateAsync(resourceViewModel);
                ItemSource = new List<object> { group };
            }
            else
            {
                var item = await LoadResourceAllPlans.CreateAsync(resourceViewModel);
                ItemSource = new List<object> { item };
            }
        }
        /// <summary>
        /// The factories exist because a constructor cannot await the plan loading in
        /// InitializeAsync.
        /// </summary>
        public static async Task<ResourceLoadDialogViewModel> CreateAsync(ResourceViewModel resourceViewModel, WorkTimeSchedule schedule)
        {
            var newInstance = new ResourceLoadDialogViewModel();
            await newInstance.InitializeAsync(resourceViewModel, schedule);
            return newInstance;
        }

        public static async Task<ResourceLoadDialogViewModel> CreateAsync(ResourceViewModel resourceViewModel, WorkTimeSchedule schedule, DateTime hotChartStart, DateTime hotChartEnd)
        {
            var newInstance = new ResourceLoadDialogViewModel(hotChartStart, hotChartEnd);
            await newInstance.InitializeAsync(resourceViewModel, schedule);
            return newInstance;
        }

        public Resource Resource { get; private set; }

        public List<object> ItemSource { get; set; }

        public WorkTimeSchedule Schedule { get; private set; }

        public DateTime HotChartStart { get; private set; }

        public DateTime HotChartEnd { get; private set; }

        public bool ShowHotChart { get; private set; }
    }
}
