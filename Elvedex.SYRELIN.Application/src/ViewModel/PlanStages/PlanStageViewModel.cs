/*
 * Wraps one plan stage model for binding. Each setter writes straight through to the wrapped model
 * and then raises a change notification. The resource is not stored here; it is looked up from the
 * resource cache by the stage's resource id each time it is read.
 */
using System;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.PlanStages
{
    public class PlanStageViewModel : BaseViewModel
    {
        private PlanStage _model;

        public PlanStageViewModel(PlanStage model)
        {
            _model = model;
        }

        public Guid WorkId
        {
            get
            {
                return _model.WorkId;
            }
            set
            {
                _model.WorkId = value;
                OnPropertyChanged("WorkId");
            }
        }
        public string Name
        {
            get
            {
                return _model.Name;
            }
            set
            {
                _model.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public double ComplitePercent
        {
            get
            {
                return _model.ComplitePercent;
            }
            set
            {
                _model.ComplitePercent = value;
                OnPropertyChanged("ComplitePercent");
            }
        }

        public DateTime EndTime
        {
            get
            {
                return _model.EndTime;
            }
            set
            {
                _model.EndTime = value;
                OnPropertyChanged("EndTime");
            }
        }

        public ResourceId ResourceId
        {
            get
            {
                return _model.ResourceId;
            }
            set
            {
                _model.ResourceId = value;
                // Resource is computed from ResourceId, so bindings to it are notified here as
                // well.
                OnPropertyChanged("ResourceId");
                OnPropertyChanged("Resource");
            }
        }

        public Resource Resource
        {
            get
            {
                // This looks the resource up again on every read, so the result follows the
                // current cache contents rather than a stored copy.
                return ResourceCache.GetResourceById(ResourceId);
            }
        }        
    }
}
