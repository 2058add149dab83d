/*
 * Backs the settings of the time-sheet records report. It wraps resources and plans in selectable
 * view models and narrows the resource list by name, division and position filters. It also keeps
 * a date range. The date, resource and plan properties read and write straight through to the
 * report object. Filter setters rerun OnApplyFilter, which rebuilds FilteredResources, and plan
 * tick changes go through UpdateSelectAllPlanProperty, which rebuilds SelectedPlans and the joined
 * plan names. The constructor must call FilterInit before handing FilteredResources to the report,
 * because FilterInit creates that collection.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Mvvm;
using BaseViewModel = Elvedex.SYRELIN.WpfTools.Mvvm.BaseViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PlanInfo = Elvedex.SYRELIN.Data.Models.PlanInfo;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Reports.TimeSheetRecords
{
    public class ReportViewModel : BaseViewModel
    {
        /// <summary>
        /// One second short of a day: added to a date, it gives that day's last second, so an end
        /// date covers the whole day.
        /// </summary>
        private static readonly TimeSpan _dayDuration = new TimeSpan(23, 59, 59);

        private readonly TimeSheetRecordsReport _report;

        private List<string> _divisionFilter = new List<string>();
        private string _nameFilter;
        private List<string> _positionFilter = new List<string>();

        private string _selectedItemsName;

        public ReportViewModel(TimeSheetRecordsReport report, IEnumerable<Resource> resources,
            IEnumerable<PlanInfo> plans, IEnumerable<ProjectViewModel> projects)
        {
            _report = report;

            AllResources = resources.Select(resource => new SelectableResource(resource)).ToList();
            // Each plan is paired with the first project whose Id matches its ProjectId, or with
            // null if none matches.
            AllPlans = plans.Select(plan => new PlanInfoViewModel(plan, projects.Where(x => x.Id == plan.ProjectId)
                                                                                .FirstOrDefault(), null))
                            .ToList();
            SelectedPlans = new ObservableCollection<PlanInfoViewModel>(AllPlans);
            // Unticks every plan. Through UpdateSelectedPlans, an empty tick set still leaves all
            // plans in SelectedPlans, so by default the report covers every plan with none ticked.
            SelectAllPlans = false;

            FilterInit();

            var now = DateTime.Now;
            // The default range is the current month: StartTime is the 1st, and AddMonths(1)
            // followed by AddDays(-1) finds the month's last day whatever the month's length.
            StartTime = new DateTime(now.Year, now.Month, 1);
            EndTime = StartTime.AddMonths(1)
                               .AddDays(-1);

            _report.Resources = FilteredResources;
            _report.Plans = SelectedPlans;
        }

        public IEnumerable<SelectableResource> AllResources { get; set; }
        public ObservableCollection<SelectableResource> FilteredResources { get; set; }

        public IEnumerable<SelectableResource> SelectedResources
        {
            get { return _report.Resources; }
            set { _report.Resources = value; }
        }

        public DateTime StartTime
        {
            get { return _report.StartTime; }
            set
            {
                if (_report.StartTime != value)
                {
                    _report.StartTime = value;
                    OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => StartTime));

                    // If the new start passes the end, the end moves to the start plus 23:59:59,
                    // so the range stays valid.
                    if (_report.EndTime < _report.StartTime)
                    {
                        _report.EndTime = _report.StartTime + _dayDuration;
                        OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => EndTime));
                    }
                }
            }
        }

        public DateTime EndTime
        {
            // Exposes only the date part, since the stored end carries the 23:59:59 added by the
            // setter.
            get { return _report.EndTime.Date; }
            set
            {
                // The value is a bare date while the stored end has the time added, so this check
                // is usually true even when the same date is picked again.
                if (_report.EndTime != value)
                {
                    _report.EndTime = value + _dayDuration;
                    OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => EndTime));

                    if (_report.StartTime > _report.EndTime)
                    {
                        // The start is pulled back to midnight of the end day; for example, an end
                        // set before the start leaves a one-day range.
                        _report.StartTime = _report.EndTime.Date;
                        OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => StartTime));
                    }
                }
            }
        }

        public bool SelectAllResources
        {
            // An empty filtered list counts as not all selected, since All would otherwise return
            // true.
            get { return FilteredResources.Count != 0 && FilteredResources.All(x => x.IsSelected); }
            set
            {
                foreach (var resource in FilteredResources)
                {
                    resource.IsSelected = value;
                }

                OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllResources));
            }
        }

        public IEnumerable<PlanInfoViewModel> AllPlans { get; set; }

        public ObservableCollection<PlanInfoViewModel> SelectedPlans
        {
            get { return _report.Plans; }
            set { _report.Plans = value; }
        }

        public bool SelectAllPlans
        {
            // Unlike SelectAllResources, this returns true when there are no plans.
            get { return AllPlans.All(x => x.IsSelected); }
            set
            {
                foreach (var plan in AllPlans)
                {
                    plan.IsSelected = value;
                }

                OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllPlans));
                UpdateSelectedPlans();
            }
        }

        public PlanInfoViewModel SelectedPlan { get; set; }

        public string SelectedItemsName
        {
            get { return _selectedItemsName; }
            set
            {
                // Only the not-defined marker is stored, and it unticks every plan. Any other
                // value is dropped, yet the plan list is still rebuilt and the change raised.
                if (value == Resources.NotDefined)
                {
                    _selectedItemsName = value;

                    foreach (var plan in AllPlans)
                    {
                        plan.IsSelected = false;
                    }
                }

                UpdateSelectedPlans();
                OnPropertyChanged("SelectedItemsName");
            }
        }

        public bool HasSelection
        {
            get { return AllPlans.Any(p => p.IsSelected); }
        }

        public string NameFilter
        {
            get { return _nameFilter; }
            set
            {
                _nameFilter = value;
                OnApplyFilter();
            }
        }

        public List<string> DivisionFilter
        {
            get { return _divisionFilter; }
            set
            {
                _divisionFilter = value;
                OnApplyFilter();
            }
        }

        public List<string> PositionFilter
        {
            get { return _positionFilter; }
            set
            {
                _positionFilter = value;
                OnApplyFilter();
            }
        }

        /// <summary>
        /// Rebuilds FilteredResources from AllResources. A null division or position list means no
        /// limit, while an empty list matches nothing. The name test is a case-insensitive
        /// substring test, and once a name filter is set it skips resources without a name.
        /// </summary>
        private void OnApplyFilter()
        {
            // Unticks the resources shown under the old filter before they are removed.
            SelectAllResources = false;

            var lowerName = _nameFilter?.ToLower();

            var filteredResources = AllResources.Where(r => (_divisionFilter == null || _divisionFilter.Contains(r.Resource.Department)) &&
                                                            (_positionFilter == null || _positionFilter.Contains(r.Resource.Description)) &&
                                                            (lowerName == null || r.Resource.Name != null && r.Resource.Name.ToLower().Contains(lowerName)));

            // The existing collection is edited in place rather than replaced with a new one.
            foreach (var resource in AllResources)
            {
                FilteredResources.Remove(resource);
            }

            foreach (var filteredResource in filteredResources)
            {
                FilteredResources.Add(filteredResource);
              
            }

            // A narrowed list is ticked as a whole. For example, if 3 of 10 resources match, all 3
            // are selected, while a filter that keeps all 10 leaves them unticked.
            if (FilteredResources.Count < AllResources.Count())
            {
                SelectAllResources = true;
            }

            OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllResources));
        }

        private void FilterInit()
        {
            FilteredResources = new ObservableCollection<SelectableResource>();
            // Null filters mean no limit, so the first pass shows every resource.
            _divisionFilter = null;
            _positionFilter = null;
            OnApplyFilter();
        }

        /// <summary>
        /// Raises the SelectAllResources change so a bound check box reflects ticks made on single
        /// resources.
        /// </summary>
        public void UpdateSelectAllProperty()
        {
            OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => SelectAllResources));
        }

        /// <summary>
        /// Meant to run after plan ticks change. It refreshes the select-all state, rebuilds
        /// SelectedPlans, and then rebuilds the names, which read the rebuilt SelectedPlans.
        /// </summary>
        public void UpdateSelectAllPlanProperty()
        {
            OnPropertyChanged("SelectAllPlans");
            UpdateSelectedPlans();
            UpdateSelectedPlanNames();
        }

        private void UpdateSelectedPlans()
        {
            // Clears the collection the report currently holds before a new one is assigned.
            SelectedPlans.Clear();

            if (SelectAllPlans)
            {
                SelectedPlans = new ObservableCollection<PlanInfoViewModel>(AllPlans);
            }
            else
            {
                // No ticked plan means all plans, so the plan list is empty only when there are no
                // plans at all.
                SelectedPlans = HasSelection
                    ? new ObservableCollection<PlanInfoViewModel>(AllPlans.Where(plan => plan.IsSelected))
                    : new ObservableCollection<PlanInfoViewModel>(AllPlans);
            }

            OnPropertyChanged("HasSelection");
        }

        private void UpdateSelectedPlanNames()
        {
            _selectedItemsName = "";

            // Names are joined with semicolons, so ticked plans A and B give "A; B". With nothing
            // ticked, the not-defined text is shown.
            if (AllPlans.Any(plan => plan.IsSelected))
            {
                foreach (var plan in SelectedPlans)
                {
                    _selectedItemsName = string.IsNullOrEmpty(_selectedItemsName)
                        ? $"{plan.Name}"
                        : $"{_selectedItemsName}; {plan.Name}";
                }
            }
            else
            {
                _selectedItemsName = Resources.NotDefined;
            }

            OnPropertyChanged("SelectedItemsName");
        }
    }

    /// <summary>
    /// Pairs a resource with a check state for the list. IsSelected raises a change on every set,
    /// even when the value is the same.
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
