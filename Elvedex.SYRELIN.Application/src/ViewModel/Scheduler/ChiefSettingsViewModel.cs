/*
 * Holds a ChiefSettings model and an optional ResourceId so a view can bind to both. Each setter
 * stores the new value and then calls OnPropertyChanged for that property. The parameterless
 * constructor starts from a new ChiefSettings, and the other constructor keeps the instance it is
 * given.
 */
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class ChiefSettingsViewModel : BaseViewModel
    {
        private ResourceId? _resourceId;
        private ChiefSettings _model;

        public ChiefSettingsViewModel()
        {
            _model = new ChiefSettings();
        }

        public ChiefSettingsViewModel(ChiefSettings setting)
        {
            _model = setting;
        }

        public ChiefSettings Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }

        public ResourceId? ResourceId
        {
            get
            {
                return _resourceId;
            }
            set
            {
                _resourceId = value;
                // Unlike Model, which passes the property name as a string, this setter names the
                // property through an expression.
                this.OnPropertyChanged(() => ResourceId);
            }
        }
    }
}
