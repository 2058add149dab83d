/*
 * Keeps a list of stage view models in step with the stage list of a plan model. The view list is
 * rebuilt from the model, ordered by end time, when the viewmodel is constructed and after every
 * call to UpdatePlanStages. Adding, updating and removing a work changes both the model list and
 * the view list together, matching stages by work id.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.PlanStages
{
    public class PlanStagesViewModel
    {
        private readonly Elvedex.SYRELIN.Data.Models.PlanStages _model;
        private readonly ObservableCollection<PlanStageViewModel> _stages;

        public PlanStagesViewModel(Elvedex.SYRELIN.Data.Models.PlanStages model)
        {
            _model = model;
            _stages = new ObservableCollection<PlanStageViewModel>();
            InitPlanStages();
        }

        public ObservableCollection<PlanStageViewModel> Stages
        {
            get
            {
                return _stages;
            }
        }

        private void InitPlanStages()  
        {
            _stages.Clear();
            // The model's list is replaced with a copy sorted by end time, so both lists share the
            // same order after every rebuild. Stages added later through AddStage are appended at
            // the end and are not sorted.
            _model.Stages = new ObservableCollection<PlanStage>(_model.Stages.OrderBy(stage => stage.EndTime));
            foreach (var stage in _model.Stages)
            {
                _stages.Add(new PlanStageViewModel(stage));
            }
        }

        public void UpdatePlanStages(ObservableCollection<Work> works)
        {
            _model.UpdatePlanStages(works);
            InitPlanStages();
        }

        public void AddStage(WorkViewModel workViewModel)
        {
            // If a stage already exists for the work, its fields are overwritten from the work.
            // Otherwise a new stage is built from the work's model and added to both lists.
            var stage = Stages.FirstOrDefault(x => x.WorkId == workViewModel.GuidId);
            if (stage != null)
            {
                stage.Name = workViewModel.TaskName;
                stage.EndTime = workViewModel.EndTime;
                stage.ComplitePercent = workViewModel.ComplitePercent;
                // A work with no resource gets a default ResourceId instead of null.
                stage.ResourceId = workViewModel.Resource?.ResourceId ?? new ResourceId();
            }
            else
            {
				var planStage = new PlanStage(workViewModel.Model);
				_model.Stages.Add(planStage);
				Stages.Add(new PlanStageViewModel(planStage));
            }
        }

        public void RemoveStage(WorkViewModel workViewModel)
        {
            var stage = Stages.FirstOrDefault(x => x.WorkId == workViewModel.GuidId);
            if (stage != null)
            {
                // The model stage is found by its work, since a Reset of the works clears only the
                // view list.
                _model.Stages.Remove(_model.Stages.FirstOrDefault(x => x.WorkId == stage.WorkId));
                Stages.Remove(stage);
            }            
        }

        public  void UpdateStage(WorkViewModel workViewModel)
        {
            // Updating uses the same upsert path as adding, so updating a work that has no stage
            // creates one.
            AddStage(workViewModel);
        }
    }
}
