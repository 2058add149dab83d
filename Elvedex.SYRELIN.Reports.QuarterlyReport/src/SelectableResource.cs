/*
 * Pairs a Resource with a selection flag for binding.
 */
using System.Linq.Expressions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Reports.QuarterlyReport
{
    public class SelectableResource : BaseViewModel
    {
        bool _isSelected;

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
                // Notification is raised on every set, including when the value did not change.
                OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => IsSelected));
            }
        }
    }
}
