using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Data.Models;
using BaseViewModel = Elvedex.SYRELIN.WpfTools.Mvvm.BaseViewModel;

namespace Elvedex.SYRELIN.Reports.HoursWorkedForResources
{
    /// <summary>
    /// Settings of the employees-load report: the resources and plans to report, each with a tick;
    /// the report holds the same lists, so the ticks reach it without reassignment.
    /// </summary>
    public class ReportViewModel : BaseViewModel
    {
        private readonly HoursWorkedForResourcesReport _report;

        public ReportViewModel(HoursWorkedForResourcesReport report, IEnumerable<Resource> resources,
            IEnumerable<ShortPlanViewModel> plans)
        {
            _report = report;
            AllResources = resources.Select(resource => new SelectableResource(resource)).ToList();
            AllPlans = plans.Select(plan => new PlanInfoViewModel(plan)).ToList();
            _report.Resources = AllResources;
            _report.Plans = AllPlans;
        }

        public IEnumerable<SelectableResource> AllResources { get; }

        public IEnumerable<PlanInfoViewModel> AllPlans { get; }

        public bool SelectAllResources
        {
            // An empty list shows the box unticked rather than vacuously ticked.
            get { return AllResources.Any() && AllResources.All(x => x.IsSelected); }
            set
            {
                foreach (var resource in AllResources)
                {
                    resource.IsSelected = value;
                }

                OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllResources));
            }
        }

        public bool SelectAllPlans
        {
            get { return AllPlans.Any() && AllPlans.All(x => x.IsSelected); }
            set
            {
                foreach (var plan in AllPlans)
                {
                    plan.IsSelected = value;
                }

                OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllPlans));
            }
        }

        /// <summary>
        /// Call after a single resource tick changes so the header box re-reads its state.
        /// </summary>
        public void UpdateSelectAllProperty()
        {
            OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllResources));
        }

        /// <summary>
        /// Call after a single plan tick changes so the header box re-reads its state.
        /// </summary>
        public void UpdateSelectAllPlanProperty()
        {
            OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllPlans));
        }
    }

    /// <summary>
    /// Wraps a resource with the tick state used by the report's selection list.
    /// </summary>
    public class SelectableResource : BaseViewModel
    {
        private bool _isSelected;

        public SelectableResource(Resource resource)
        {
            Resource = resource;
        }

        public Resource Resource { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => IsSelected));
            }
        }
    }
}
