/*
 * A project tree node for a group id whose children come from the project service. With lazy
 * loading on, the node starts with one placeholder child so the tree shows it as expandable. The
 * first expansion then replaces the placeholder with the real children.
 */
using System.Linq;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class ProjectGroupViewModel : BaseViewModel, IProjectTreeItem
    {
        private bool _isExpanded;
        private readonly IProjectTreeItem DummyChild;

        private static bool LazyChildrenLoad => true;
        private readonly IProjectService _projectService;

        public ProjectGroupViewModel(Id? id, IProjectService projectService)
        {
            Id = id;
            _projectService = projectService;
            DummyChild = new ProjectViewModel(_projectService);
            Children = new global::Elvedex.Common.Collection.ObservableCollection<IProjectTreeItem>();

            if (LazyChildrenLoad)
            {
                Children.Add(DummyChild);
            }
            else
            {
                _isExpanded = true;
                LoadChildren();
            }
        }

        public Id? Id { get; set; }

        public string FullName { get; set; }

        public ObservableCollection<IProjectTreeItem> Children { get; protected set; }

        /// <summary>
        /// Also true while only the placeholder is there.
        /// </summary>
        public bool HasChild => Children.Count > 0;

        public bool IsSelected { get; set; }

        public bool IsExpanded
        {
            get => _isExpanded;

            set
            {
                _isExpanded = value;

                if (LazyChildrenLoad)
                {
                    // Loads only while the placeholder is still the only child, so later
                    // expansions keep the loaded list. A group with no children ends up empty
                    // after loading.
                    if (value && Children.Count == 1 && Children[0] == DummyChild)
                    {
                        LoadChildren();
                    }
                }
            }
        }

        public void LoadChildren()
        {
            // Clearing first removes the placeholder.
            Children.Clear();

            Children.AddRange(_projectService.GetTreeItemChildren(Id)
                .Select(p => p.GetTreeItemModel(_projectService)));
        }
    }
}
