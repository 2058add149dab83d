/*
 * Holds a list of CheckedResource items sorted by name, with a tri-state select-all flag and a
 * text filter that drives the check states. Setting FilterText first checks every item, then
 * unchecks those whose name does not contain the text. It then calls the FilterTextChanged
 * callback and raises notifications. Copy and SetState move check states between instances by
 * matching equal Resource objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Controls.Models
{
    public class CheckedResources : BaseViewModel
    {
        private string _filterText;
        private List<CheckedResource> _resources;

        public CheckedResources()
        {
            _resources = new List<CheckedResource>();
            _filterText = string.Empty;
        }

        public CheckedResources(IEnumerable<Resource> resources, bool isAllChecked)
        {
            _resources = CreateCollection(resources, isAllChecked)
                .OrderBy(x => x.Name)
                .ToList();

            _filterText = string.Empty;
        }

        private List<CheckedResource> CreateCollection(IEnumerable<Resource> resources, bool? isAllChecked)
        {
            return resources.Select(resource => new CheckedResource(resource, isAllChecked.GetValueOrDefault()))
                .ToList();
        }

        public bool? IsAllChecked
        {
            get
            {
                // Returns true when every item is checked, including for an empty list. Returns
                // null when only some are checked or when Resources is null, and false when none
                // are.
                if (Resources?.All(x => x.IsChecked) == true)
                {
                    return true;
                }
                if (Resources?.Any(x => x.IsChecked) != false)
                {
                    return null;
                }
                return false;
            }
            set
            {
                // False and null both uncheck every item, and each item raises its own IsChecked
                // notification.
                if (value == true)
                {
                    foreach (var checkedResource in Resources)
                    {
                        checkedResource.IsChecked = true;
                    }
                }
                else
                {
                    foreach (var checkedResource in Resources)
                    {
                        checkedResource.IsChecked = false;
                    }
                }
                    OnPropertyChanged("IsAllChecked");
            }
        }

        public void IsFilterTextChanged()
        {
            // Clears the text without reapplying the filter or calling FilterTextChanged, so the
            // check states stay as they are.
            _filterText = string.Empty;
            OnPropertyChanged("FilterText");
        }
        public void IsAllCheckedChanged()
        {
            OnPropertyChanged("IsAllChecked");
        }

        public List<CheckedResource> Resources
        {
            get { return _resources; }
            set
            {
                _resources = value;
                OnPropertyChanged("Resources");
            }
        }

        public Action FilterTextChanged { private get; set; }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText == value)
                {
                    return;
                }

                _filterText = value;
                SelectResourcesByFilterText();
                FilterTextChanged?.Invoke();
                OnPropertyChanged("FilterText");
                OnPropertyChanged("IsAllChecked");
            }
        }

        private void SelectResourcesByFilterText()
        {
            IsAllChecked = true;

            if (string.IsNullOrEmpty(FilterText))
            {
                return;
            }

            // Matching ignores case: the filter "ab" keeps "Abc" checked and unchecks "Xyz". Any
            // checks set by hand are replaced each time the filter changes.
            foreach (var resource in Resources.Where(resource => !resource.Name.ToLower().Contains(FilterText.ToLower())))
            {
                resource.IsChecked = false;
            }
        }

        public CheckedResources Copy()
        {
            // The new list is built unchecked and sorted by name on its own, so states are copied
            // by matching Resource rather than by position. With duplicate resources the first
            // match wins.
            var result = new CheckedResources(Resources.Select(r => r.Resource), false);

            foreach (var resource in Resources)
            {
                var findedResource = result.Resources.FirstOrDefault(r => Equals(r.Resource, resource.Resource));
                if (findedResource != null)
                {
                    findedResource.IsChecked = resource.IsChecked;
                }
            }
            // A non-empty filter differs from the copy's empty one, so assigning it reapplies the
            // filter, and its check states replace the copied ones.
            result.FilterText = FilterText;

            return result;
        }

        public void SetState(CheckedResources value)
        {
            foreach (var resource in Resources)
            {
                var findedResource = value.Resources.FirstOrDefault(r => Equals(r.Resource, resource.Resource));
                if (findedResource != null)
                {
                    resource.IsChecked = findedResource.IsChecked;
                }
            }
            // If the filter text differs from the current one, assigning it reapplies the filter
            // on top of the states copied above.
            FilterText = value.FilterText;
        }
    }
}
