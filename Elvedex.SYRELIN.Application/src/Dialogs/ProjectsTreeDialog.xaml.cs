/*
 * Shows the project tree for one of two uses fixed at construction: picking a project (selection
 * mode) or editing and saving the tree. The constructor loads tree items from IProjectService,
 * wraps them in ProjectsTreeDialogViewModel and sets it as DataContext. The command handlers
 * delegate saving to that view model's SaveCommand and read the pick from the flat list or the
 * tree, chosen by the static IsNetworkVersion flag. GetTreeViewItem finds the tree container of a
 * data item, realizing virtualized levels as it descends. Dispose disposes the view model.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Converters;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    public partial class ProjectsTreeDialog : IDisposable
    {
        private readonly IServiceProvider _services;
        /// <summary>
        /// Decides which button is visible and default, whether Select saves and records a project,
        /// and whether saving closes the dialog.
        /// </summary>
        private readonly bool _selectionMode;
        private readonly ProjectsTreeDialogViewModel _viewModel;

        /// <summary>
        /// Открыть новое окно
        /// </summary>
        /// <param name="services">Провайдер сервисов, используемых диалогом</param>
        public ProjectsTreeDialog(Id? selectedId, IServiceProvider services, bool selectionMode)
        {
            _services = services;
            _selectionMode = selectionMode;

            var projService = _services.GetService<IProjectService>();
            // Each project tree item from the service becomes a view model through
            // Helper.GetTreeItemModel, keeping the service's order.
            var projectsViewModels = projService.GetProjectTreeItems()
                .Select(p => Helper.GetTreeItemModel(p, projService))
                .ToList();

            _viewModel = new ProjectsTreeDialogViewModel(projectsViewModels, _services);

            // The DataContext is set before InitializeComponent, so the bindings in the markup
            // find the view model as soon as they are created.
            DataContext = _viewModel;
            InitializeComponent();
            ProjectStructureToProjectChecking();
            // In selection mode only Select is shown and is the default button, so Enter picks the
            // project; otherwise only Save is shown and Enter saves.
            SelectButton.Visibility = selectionMode ? Visibility.Visible : Visibility.Collapsed;
            SelectButton.IsDefault = selectionMode ;
            SaveButton.Visibility = selectionMode ? Visibility.Collapsed : Visibility.Visible;
            SaveButton.IsDefault = !selectionMode;                       
        }

        public ProjectViewModel SelectedProject { get; private set; }

        private void ProjectStructureToProjectChecking()
        {
            var converter = new ProjectToProjectStructureConverter();
            // The title is whatever ProjectToProjectStructureConverter returns for the project
            // title as value and the project structure title as parameter, with a null culture.
            // The cast needs a string or null.
            Title = (string)converter.Convert(Ru.SYRELIN.Localization.Properties.Resources.ProjectTitle, typeof(string), Ru.SYRELIN.Localization.Properties.Resources.ProjectStructureTitle, null);
        }

        void OnSelectProject(object sender, ExecutedRoutedEventArgs e)
        {                
            if (_selectionMode)
            {
                // Pending edits are saved before the pick is read, when the view model allows it.
                if (_viewModel.SaveCommand.CanExecute(null))
                {
                    _viewModel.SaveCommand.Execute(null);
                }
                // The network version reads the flat ProjectsList, the other ProjectsTree. A
                // selected node that is not a ProjectViewModel gives a null SelectedProject.
                if (ProjectsTreeDialogViewModel.IsNetworkVersion)
                {
                    SelectedProject = ProjectsList.SelectedItem as ProjectViewModel;
                }
                else
                {
                    SelectedProject = ProjectsTree.SelectedItem as ProjectViewModel;
                }
            }
            // Outside selection mode the dialog closes with true, without saving or recording a
            // project.
            DialogResult = true;
        }

        void OnCanSelectProject(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ProjectsTreeDialogViewModel.IsNetworkVersion)
            {
                e.CanExecute = _selectionMode && ProjectsList.SelectedItem != null;
            }
            else
            {
                // In the tree only a ProjectViewModel node enables Select, while in the list any
                // selected item does.
                e.CanExecute = _selectionMode && ProjectsTree.SelectedItem is ProjectViewModel;
            }
        }

        void OnSaveCommand(object sender, ExecutedRoutedEventArgs args)
        {
            _viewModel.SaveCommand.Execute(null);            
            // In selection mode saving keeps the dialog open.
            if (!_selectionMode)
            {
                DialogResult = true;
            }
        }

        void CanExecuteSaveCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = _viewModel.SaveCommand.CanExecute(null);
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The command is looked up in the resources by key, so a SelectCommand resource must
            // exist. A double click runs it only when it can execute.
            var cmd = (ICommand)FindResource("SelectCommand");
            if (cmd.CanExecute(null))
            {
                cmd.Execute(null);
            }
        }

        private void Tree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            // A selection that is not an IProjectTreeItem sets the view model's selection to null.
            _viewModel.SelectedProjectTreeItem = args.NewValue as IProjectTreeItem;
        }
       
        /// <summary>
        /// Depth-first search for the TreeViewItem whose DataContext is the same object as item,
        /// starting at container. Returns null when container is null or the item is not found
        /// below it.
        /// </summary>
        private TreeViewItem GetTreeViewItem(ItemsControl container, object item)
        {
            if (container != null)
            {
                if (container.DataContext == item)
                {
                    return container as TreeViewItem;
                }

                // Expand the current container
                if (container is TreeViewItem && !((TreeViewItem)container).IsExpanded)
                {
                    container.SetValue(TreeViewItem.IsExpandedProperty, true);
                }

                // Try to generate the ItemsPresenter and the ItemsPanel.
                // by calling ApplyTemplate.  Note that in the
                // virtualizing case even if the item is marked
                // expanded we still need to do this step in order to
                // regenerate the visuals because they may have been virtualized away.

                container.ApplyTemplate();
                var itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    // The Tree template has not named the ItemsPresenter,
                    // so walk the descendents and find the child.
                    itemsPresenter = Helper.FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        // UpdateLayout forces the template to be realized when the presenter is
                        // not yet in the visual tree.
                        container.UpdateLayout();

                        itemsPresenter = Helper.FindVisualChild<ItemsPresenter>(container);
                    }
                }

                var itemsHostPanel = (Panel) VisualTreeHelper.GetChild(itemsPresenter, 0);

                // Ensure that the generator for this panel has been created.
                var children = itemsHostPanel.Children;

                var myVirtualizingStackPanel = itemsHostPanel as MyVirtualizingStackPanel;
                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    TreeViewItem subContainer;
                    // With MyVirtualizingStackPanel, index i is brought into view first, so a
                    // container virtualized away is generated before ContainerFromIndex asks for
                    // it.
                    if (myVirtualizingStackPanel != null)
                    {
                        // Bring the item into view so 
                        // that the container will be generated.
                        myVirtualizingStackPanel.BringIntoView(i);

                        subContainer =
                            (TreeViewItem) container.ItemContainerGenerator.
                                               ContainerFromIndex(i);
                    }
                    else
                    {
                        subContainer =
                            (TreeViewItem) container.ItemContainerGenerator.
                                               ContainerFromIndex(i);

                        // Bring the item into view to maintain the 
                        // same behavior as with a virtualizing panel.
                        subContainer.BringIntoView();
                    }

                    // Subcontainers that do not hold the item are collapsed again, so only the
                    // path to the found item stays expanded.
                    if (subContainer != null)
                    {
                        // Search the next level for the object.
                        TreeViewItem resultContainer = GetTreeViewItem(subContainer, item);
                        if (resultContainer != null)
                        {
                            return resultContainer;
                        }
                        
                            // The object is not under this TreeViewItem
                            // so collapse it.
                            subContainer.IsExpanded = false;                       
                    }
                }
            }           

            return null;
        }

        public void Dispose()
        {
            _viewModel.Dispose();
        }
    }

    /// <summary>
    /// A virtualizing class that provides the ability to bring into
    /// view the children that are being virtualized away.
    /// </summary>
    public class MyVirtualizingStackPanel : VirtualizingStackPanel
    {
        /// <summary>
        /// Exposes the protected BringIndexIntoView so GetTreeViewItem can realize the child
        /// container at an index.
        /// </summary>
        public void BringIntoView(int index)
        {
            BringIndexIntoView(index);
        }
    }
}
