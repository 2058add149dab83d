/*
 * Wraps a Project so it can be shown as a leaf in the projects tree and edited in the project
 * dialog. Name writes through to the wrapped Project, and FullName is derived from the same value.
 * Selection and expansion flags exist only in this view model. Children starts empty, and HasChild
 * is recomputed on each read.
 */
using System.Collections.Generic;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// A project as a leaf of the projects tree and as the model of the project dialog. Without a
    /// project it starts over a new unnamed one.
    /// </summary>
    public class ProjectViewModel : BaseViewModel, IProjectTreeItem
    {
        private readonly IProjectService _projectService;
        private bool _isSelected;
        private bool _isExpanded;

        /// <summary>
        /// Chains to the main constructor with a new Project built from an empty string, so Project
        /// is never null on this path.
        /// </summary>
        public ProjectViewModel(IProjectService projectService)
            : this(new Project(string.Empty), projectService)
        {
        }

        public ProjectViewModel(Project project, IProjectService projectService)
        {
            Project = project;
            _projectService = projectService;
            Children = new ObservableCollection<IProjectTreeItem>();
        }

        public Project Project { get; }

        public Id? Id => Project.Id;

        public string Name
        {
            get => Project.Name;
            set
            {
                // An unchanged value returns early and raises no notifications.
                if (Project.Name == value)
                {
                    return;
                }

                Project.Name = value;
                OnPropertyChanged(nameof(Name));
                // FullName reads Project.Name, so it must be re-announced as well.
                OnPropertyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// Other projects of the list the dialog was opened from.
        /// </summary>
        public IEnumerable<ProjectViewModel> Projects { get; set; }

        /// <summary>
        /// A null name shows as an empty string.
        /// </summary>
        public string FullName => Project.Name ?? string.Empty;

        public ObservableCollection<IProjectTreeItem> Children { get; }

        public bool HasChild => Children.Count > 0;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }
}
