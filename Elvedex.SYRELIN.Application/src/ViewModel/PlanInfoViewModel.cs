/*
 * Shows one plan's list information (name, base dates, state, id) over a PlanInfo model and finds
 * its initiator and responsible resources in the resource cache. An instance can be made in four
 * ways: from the model alone, from the model with a project, through CreateAsync, which loads the
 * project through the project service, or from an already loaded ShortPlanViewModel, whose project
 * and responsible person are reused.
 */
using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using PlanInfo = Elvedex.SYRELIN.Data.Models.PlanInfo;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    using Common = Elvedex.Common;

    public class PlanInfoViewModel : BaseViewModel, IShortPlan, Interfaces.IBaseDataHolder
    {
        private bool _isSelected;
        private IProjectService _projectService;
        public PlanInfoViewModel([Common.Annotations.NotNull] SYRELIN.Data.Models.PlanInfo model)
        {
            Model = model;
            // Responsible is optional; with no id it stays null.
            if (Model.ResponsibleId != null)
            {
                Responsible = ResourceCache.GetResourceById(Model.ResponsibleId.Value);
            }
            // An initiator id whose value is 0 counts as no initiator, and Iniciator stays null.
            if (Model.IniciatorId.Value != 0)
            {
                Iniciator = ResourceCache.GetResourceById(Model.IniciatorId);    
            }
        }

        public PlanInfoViewModel([Common.Annotations.NotNull] SYRELIN.Data.Models.PlanInfo model,
            ProjectViewModel project,
            IProjectService projectService)
            : this(model)
        {
            // A missing project is replaced by a view model over the empty project, so Project is
            // never null after this constructor.
            Project = project ?? new ProjectViewModel(SYRELIN.Data.Models.Project.Empty, projectService);
        }

        public static async Task<PlanInfoViewModel> CreateAsync(
            [Common.Annotations.NotNull] SYRELIN.Data.Models.PlanInfo model,
            IProjectService projectService)
        {
            // The service is kept on the instance. Without a ProjectId, Project stays null here,
            // unlike the constructor that takes a project.
            var newInstance = new PlanInfoViewModel(model) {_projectService = projectService};
            if(model.ProjectId != null)
            {
                newInstance.Project = new ProjectViewModel(await
                    newInstance._projectService.GetProjectAsync(model.ProjectId.Value), newInstance._projectService);
            }
            
            return newInstance;
        }

        public PlanInfoViewModel([Common.Annotations.NotNull] ShortPlanViewModel shotPlanModel)
        {
            // The same PlanInfo object is shared with the loaded plan, so a change through either
            // one is seen by both.
            var model = shotPlanModel.Model.PlanInfo;
            Model = model;
            Project = shotPlanModel.Project;
            Responsible = shotPlanModel.Responsible;
            if (model.IniciatorId.Value != 0)
            {
                Iniciator = ResourceCache.GetResourceById(model.IniciatorId);    
            }
        }   

        public Resource Iniciator { get; private set; }

        public Resource Responsible { get; private set; }

        public ProjectViewModel Project { get; private set; }

        #region Implementation of IShortPlan

        public string Name => Model.Name;

        public DateTime? BaseStartTime => Model.BaseStartTime;

        public DateTime? BaseEndTime => Model.BaseEndTime;

        #endregion

        #region Implementation of IData

        public string Id =>  Model.Id;

        #endregion

        #region Implementation of IBaseDataHolder

        [Common.Annotations.NotNull]
        public SYRELIN.Data.Models.PlanInfo Model { get; private set; }

        #endregion

        public PlanState State => Model.State;
        /// <summary>
        /// The setter raises a change every time, even when the value is the same.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
