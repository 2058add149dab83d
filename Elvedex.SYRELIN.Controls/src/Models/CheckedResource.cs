/*
 * Pairs a Resource with a checked flag and a display name for list binding, and raises change
 * notifications on IsChecked and Name.
 */
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Controls.Models
{
    public class CheckedResource : BaseViewModel
    {
        private bool _isChecked;
        private Resource _resource;
        private string _name;

        public CheckedResource(Resource resource, bool isChecked)
        {
            _resource = resource;
            // A null resource or an empty name shows the localized not-defined text. The check
            // state is set through the field, so construction raises no notification.
            Name = string.IsNullOrEmpty(_resource?.Name) ? Resources.NotDefined : _resource.Name;
            
            _isChecked = isChecked;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public Resource Resource => _resource;
    }
}
