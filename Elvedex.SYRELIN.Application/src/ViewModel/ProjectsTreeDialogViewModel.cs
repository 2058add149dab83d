/*
 * Edits a list of projects in a dialog and holds the edits until the user saves. The add,
 * properties and remove commands change the visible list and record each change as a pending
 * create, update or delete in name-keyed dictionaries. Saving sends creates, then updates, then
 * deletes to the project service, reloads the project tree, restores the selection and clears the
 * pending sets. The Save command is enabled only while something is pending, and Dispose releases
 * the commands made by the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class
        ProjectsTreeDialogViewModel : BaseViewModel, IDisposable
    {
        private readonly IServiceProvider _services;
        private readonly IProjectService _projectService;
        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// Pending creates, keyed by project name, so a rename must re-key the entry.
        /// </summary>
        private readonly Dictionary<string, Project> _addedProjects = new Dictionary<string, Project>();
        /// <summary>
        /// Pending updates of projects that existed before this session, keyed by their current
        /// name.
        /// </summary>
        private readonly Dictionary<string, Project> _updatedProjects = new Dictionary<string, Project>();
        /// <summary>
        /// Pending deletes; only projects that were not added in this session land here.
        /// </summary>
        private readonly Dictionary<string, Project> _deletedProjects = new Dictionary<string, Project>();
        /// <summary>
        /// Creates every command of this view model; Dispose uses it to release them.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        public ProjectsTreeDialogViewModel(IList<IProjectTreeItem> projectTreeItems, IServiceProvider services)
        {
            _services = services;

            _projectService = services.GetService<IProjectService>();
            _messageBoxService = services.GetService<IMessageBoxService>();

            ProjectTreeItems = projectTreeItems;

            // IsNetworkVersion is always false, so this branch never runs and ProjectListItems
            // starts as an empty list.
            if(IsNetworkVersion)
            {
                // Takes the first root of the service's tree; with as, any child that is not a
                // ProjectViewModel becomes a null entry.
                IProjectTreeItem searchAreaProjectTreeItem = _projectService.GetProjectTreeItems()
                    .Select(p => Helper.GetTreeItemModel(p, _projectService)).First();
                ProjectListItems = new ObservableCollection<ProjectViewModel>(searchAreaProjectTreeItem.Children.Select(item => item as ProjectViewModel));
            }
            else
            {
                ProjectListItems = new ObservableCollection<ProjectViewModel>(Enumerable.Empty<ProjectViewModel>());
            }

            AddProjectCommand = _commandsFactory.CreateRelayCommand(o => OnAddProjectCommand());
            // Properties and Remove need a selected list item; Save needs at least one pending
            // change.
            ProjectPropertiesCommand =
                _commandsFactory.CreateRelayCommand(o => OnProjectPropertiesCommand(), o => CanExecuteProjectPropertiesCommand());
            RemoveProjectCommand = _commandsFactory.CreateRelayCommand(o => OnRemoveProjectCommand(),
                o => CanExecuteRemoveProjectCommand());
            SaveCommand = _commandsFactory.CreateRelayCommand(o => OnSaveCommand(), o => CanExecuteSaveCommand());
        }

        public static bool IsNetworkVersion { get; } = false;

        public IList<IProjectTreeItem> ProjectTreeItems { get; private set; }

        public IProjectTreeItem SelectedProjectTreeItem { get; set; }

        public ObservableCollection<ProjectViewModel> ProjectListItems { get; private set; }

        public ProjectViewModel SelectedProjectListItem { get; set; }

        public RelayCommand AddProjectCommand { get; private set; }

        private void OnAddProjectCommand()
        {
            // The dialog receives the current list and the service, and returns the new project in
            // its Project property when confirmed.
            ProjectDialog projectDialog = new ProjectDialog(ProjectListItems, _projectService)
            {
                Title = ResourceHelper.ProjectToProjectStructure(Resources.AddProjectTitle, Resources.AddProjectStructureTitle)
            };
            if(projectDialog.ShowDialog() == true)
            {
                Project project = projectDialog.Project;
                // Dictionary.Add throws if a project with the same name is already pending
                // creation.
                _addedProjects.Add(project.Name, project);
                ProjectListItems.Add(new ProjectViewModel(project, _projectService));
                // Marks the newly added item as selected by finding it by name.
                SelectProject(project.Name);
            }
        }

        public RelayCommand ProjectPropertiesCommand { get; private set; }

        private void OnProjectPropertiesCommand()
        {
            string initialName = SelectedProjectListItem.Name;
            ProjectDialog projectDialog = new ProjectDialog(SelectedProjectListItem.Project, ProjectListItems, _projectService)
            {
                Title = ResourceHelper.ProjectToProjectStructure(Resources.ProjectPropertiesTitle, Resources.ProjectStructurePropertiesTitle)
            };
            if(projectDialog.ShowDialog() == true)
            {
                Project project = projectDialog.Project;
                SelectedProjectListItem.Name = project.Name;
                // Example: a project added this session as "A" and renamed to "B" is removed under
                // "A" and re-added as "B", so Save creates it once as "B". An existing project
                // renamed from "A" to "B" drops any update under "A" and is recorded under "B".
                if(_addedProjects.Remove(initialName))
                {
                    _addedProjects.Add(project.Name, project);
                }
                else
                {
                    _updatedProjects.Remove(initialName);
                    _updatedProjects.Add(project.Name, project);
                }
            }
        }

        private bool CanExecuteProjectPropertiesCommand()
        {
            return SelectedProjectListItem != null;
        }

        public RelayCommand RemoveProjectCommand { get; private set; }

        private void OnRemoveProjectCommand()
        {
            // The confirmation text is formatted with the item's FullName, while the pending
            // dictionaries use Name.
            string projectStructureName = string.Format(ResourceHelper.ProjectToProjectStructure(Resources.RemoveProjectConfirm, Resources.RemoveProjectStructureConfirm), SelectedProjectListItem.FullName);
            if(_messageBoxService.ShowQuestion(ResourceHelper.ProjectToProjectStructure(Resources.RemoveProjectTitle, Resources.RemoveProjectStructureTitle), projectStructureName) == MessageBoxResult.Yes)
            {
                // A project added in this session and removed before saving just disappears and is
                // never sent to the service; any other project is queued for deletion and loses
                // its pending update.
                if(!_addedProjects.Remove(SelectedProjectListItem.Name))
                {
                    _deletedProjects.Add(SelectedProjectListItem.Name, SelectedProjectListItem.Project);
                    _addedProjects.Remove(SelectedProjectListItem.Name);
                    _updatedProjects.Remove(SelectedProjectListItem.Name);
                }
                // Removed from the visible list whichever case applied.
                ProjectListItems.Remove(SelectedProjectListItem);
            }
        }

        private bool CanExecuteRemoveProjectCommand()
        {
            return SelectedProjectListItem != null;
        }

        public RelayCommand SaveCommand { get; private set; }

        private void OnSaveCommand()
        {
            // Creates go first, then updates, then deletes, each set in its dictionary's order.
            foreach(Project project in _addedProjects.Values)
            {
                _projectService.CreateProject(project);
            }
            foreach(Project project in _updatedProjects.Values)
            {
                _projectService.UpdateProject(project);
            }
            foreach(Project project in _deletedProjects.Values)
            {
                _projectService.DeleteProject(project);
            }
            // The selection is captured before the tree reload and re-applied afterwards by name.
            ProjectViewModel selectedProject = SelectedProjectListItem;
            UpdateProjects();
            if(selectedProject != null)
            {
                SelectProject(selectedProject.Name);
            }
            // Clearing all three sets disables Save until the next change.
            _addedProjects.Clear();
            _updatedProjects.Clear();
            _deletedProjects.Clear();
        }

        private bool CanExecuteSaveCommand()
        {
            return _addedProjects.Count != 0 || _updatedProjects.Count != 0 || _deletedProjects.Count != 0;
        }

        /// <summary>
        /// Walks every root of the tree passed to the constructor.
        /// </summary>
        private void UpdateProjects()
        {
            foreach(IProjectTreeItem iProjectTreeItem in ProjectTreeItems)
            {
                UpdateProjectsTreeItems(iProjectTreeItem);
            }
        }

        /// <summary>
        /// Only group nodes are refreshed: each reloads its children from the source and then
        /// recurses into the reloaded children, so the whole subtree below each group is rebuilt.
        /// Other nodes are left unchanged.
        /// </summary>
        private static void UpdateProjectsTreeItems(IProjectTreeItem projectTreeItem)
        {
            if(projectTreeItem is ProjectGroupViewModel projectGroupViewModel)
            {
                projectGroupViewModel.LoadChildren();
                foreach(IProjectTreeItem iProjectTreeItem in projectGroupViewModel.Children)
                {
                    UpdateProjectsTreeItems(iProjectTreeItem);
                }
            }
        }

        /// <summary>
        /// Selects only the first item with a matching name and leaves IsSelected on the other
        /// items as it is.
        /// </summary>
        private void SelectProject(string name)
        {
            foreach(ProjectViewModel item in ProjectListItems)
            {
                if(item.Name == name)
                {
                    item.IsSelected = true;
                    break;
                }
            }
        }

        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }
    }
}
