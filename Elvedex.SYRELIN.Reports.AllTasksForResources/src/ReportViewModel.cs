/*
 * Backs the report's options view: it wraps the supplied resources as selectable items, narrows
 * them by name, division and position filters into FilteredResources, and passes dates and flags
 * straight through to the report object. The constructor must build AllResources before
 * FilterInit, because OnApplyFilter reads it. FilteredResources must also exist before any filter
 * runs. The report's Resources starts as the filtered collection itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.WpfTools.Mvvm;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.Common.Collection;

namespace Elvedex.SYRELIN.Reports.AllTasksForResources
{
	public class ReportViewModel: BaseViewModel
	{
		/// <summary>
		/// Added to a date to reach that day's last second, so a day D end becomes D 23:59:59.
		/// </summary>
		private static readonly TimeSpan DayDuration = new TimeSpan(0, 23, 59, 59);
		private string _nameFilter;
		private List<string> _divisionFilter = new List<string>();
		private List<string> _positionFilter = new List<string>();
		private readonly AllTasksForResoucesReport _report;

		public ReportViewModel(AllTasksForResoucesReport report, IEnumerable<Resource> resources)
		{
			_report = report;

			AllResources = resources.Select(resource => new SelectableResource(resource)).ToList();
			FilterInit();
			_report.Resources = FilteredResources;
		}

		public IEnumerable<SelectableResource> AllResources { get; set; }

		public ObservableCollection<SelectableResource> FilteredResources { get; set; }

		public IEnumerable<SelectableResource> SelectedResources
		{
			get { return _report.Resources; }
			set { _report.Resources = value; }
		}

		public DateTime? StartTime
		{
			get { return _report.StartTime; }
			set
			{
				// A null value is ignored, so a start time, once set, can't be cleared here.
				if (_report.StartTime == value || !value.HasValue)
					return;

				_report.StartTime = value;
				OnPropertyChanged("StartTime");

				// If EndTime is null, the lifted comparison is false and the end date stays unset.
				if (_report.EndTime < _report.StartTime)
				{
					_report.EndTime = _report.StartTime.Value + DayDuration;
					OnPropertyChanged("EndTime");
				}
			}
		}

		public DateTime? EndTime
		{
			// Only the date part is shown, since the setter stores the end as that day plus
			// DayDuration.
			get { return _report.EndTime?.Date; }
			set
			{
				if (_report.EndTime == value || !value.HasValue)
					return;

				_report.EndTime = value + DayDuration;
				OnPropertyChanged("EndTime");

				// Choosing an end day before the start day pulls the start back to that end day's
				// midnight.
				if (_report.StartTime > _report.EndTime)
				{
					_report.StartTime = _report.EndTime.Value.Date;
					OnPropertyChanged("StartTime");
				}
			}
		}

		public bool SelectAllResources
		{
			get
			{
				// Returns false for an empty list, because All would return true on no items.
				if (FilteredResources.Count == 0)
					return false;

				return FilteredResources.All(x => x.IsSelected);
			}
			set
			{
				foreach (var r in FilteredResources)
				{
					r.IsSelected = value;
				}

				OnPropertyChanged("SelectAllResources");
			}
		}
	 
		public bool IsEmptyResourceOnly
		{
			get { return _report.IsEmptyResourceOnly; }
			set
			{
				_report.IsEmptyResourceOnly = value;
				OnPropertyChanged("IsEmptyResourceOnly");
			}
		}
		
		#region FILTERS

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
			set { 
				_positionFilter = value; 
				OnApplyFilter();
			}
		}

		private void OnApplyFilter()
		{
			// Clears the selection on the currently visible items before the list is rebuilt.
			SelectAllResources = false;

			var lowerName = _nameFilter?.ToLower();

			// A null list or name filter passes every resource, while an empty list passes none.
			// The name match is a case-insensitive substring test, and a resource with a null name
			// fails it.
			var filter = AllResources.Where(r => 
					(_divisionFilter == null || _divisionFilter.Contains(r.Resource.Department)) && 
					(_positionFilter == null || _positionFilter.Contains(r.Resource.Description)) && 
					(lowerName == null || (r.Resource.Name != null && r.Resource.Name.ToLower().Contains(lowerName))));

			// Removes every known item and then re-adds the matches, so the same collection
			// instance that the report holds gets updated.
			foreach (var r in AllResources)
			{
				FilteredResources.Remove(r);
			}
			foreach (var r in filter)
			{
				FilteredResources.Add(r);
			}

			// When the filter hides any resource, every visible one is selected; with no filter,
			// selection stays cleared.
			if (FilteredResources.Count < AllResources.Count())
				SelectAllResources = true;

			OnPropertyChanged("SelectAllResources");
		}

		private void FilterInit()
		{
			FilteredResources = new ObservableCollection<SelectableResource>();
			// Null filters mean no restriction, so the first pass shows all resources.
			_divisionFilter = null;
			_positionFilter = null;

			OnApplyFilter();
		}

		#endregion
		/// <summary>
		/// Item IsSelected changes don't notify this property, so callers invoke this to make
		/// bindings re-read the aggregate.
		/// </summary>
		public void UpdateSelectAllProperty()
		{
			OnPropertyChanged("SelectAllResources");
		}
 	}
}
