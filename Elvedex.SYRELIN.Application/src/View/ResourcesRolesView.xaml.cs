using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Configurator page "Users": the resource tree with its roles, pool flag and calendar; the
    /// view answers the view model's requests to expand or collapse the tree, to filter it and
    /// to ask the dismissal date of a resource.
    /// </summary>
    public partial class ResourcesRolesView : Page, ISyrelinPage
    {
        private ResourcesRolesViewModel _viewModel;

        public ResourcesRolesView()
        {
            InitializeComponent();
        }

        public NavigationTargetViewModel GetViewModel()
        {
            return _viewModel;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unsubscribe();
            _viewModel = DataContext as ResourcesRolesViewModel;
            if (_viewModel != null)
            {
                _viewModel.ExpandAllResources += OnExpandAll;
                _viewModel.CollapseAllResources += OnCollapseAll;
                _viewModel.FilterResources += OnFilter;
                _viewModel.DismissResource += OnDismissResource;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.ExpandAllResources -= OnExpandAll;
            _viewModel.CollapseAllResources -= OnCollapseAll;
            _viewModel.FilterResources -= OnFilter;
            _viewModel.DismissResource -= OnDismissResource;
        }

        private void OnExpandAll(object sender, EventArgs e)
        {
            ResourcesTree.ExpandAllHierarchyItems();
        }

        /// <summary>
        /// Rows are made anew collapsed when the tree is bound again.
        /// </summary>
        private void OnCollapseAll(object sender, EventArgs e)
        {
            var resources = ResourcesTree.ItemsSource;
            ResourcesTree.ItemsSource = null;
            ResourcesTree.ItemsSource = resources;
        }

        /// <summary>
        /// Shows the resources whose name holds the text, any case.
        /// </summary>
        private void OnFilter(object sender, EventArg<string> e)
        {
            var text = e.Data ?? string.Empty;
            CollectionViewSource.GetDefaultView(_viewModel.Resources).Filter = item => text.Length == 0 ||
                ((item as ResourceSheetViewModel)?.Name ?? string.Empty).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void OnDismissResource(object sender, EventArg<ResourceSheetViewModel> e)
        {
            Helper.LaunchDialog(new DismissResourceDialog(e.Data) { Owner = Window.GetWindow(this) });
        }

        /// <summary>
        /// The pool flags of the whole tree are stored together, as dismissing does.
        /// </summary>
        private async void OnPoolClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.Services.GetService<IUserService>().SaveGlobalResourcePoolAsync(_viewModel.GetGlobalResourcePool());
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// The resource's role list assigns or unassigns the role itself when it changes.
        /// </summary>
        private void OnAddRole(object sender, RoutedEventArgs e)
        {
            var role = AvailableRolesList.SelectedItem as RoleViewModel;
            var resource = _viewModel?.SelectedResource;
            if (role != null && resource != null && !resource.AssignedRoles.Contains(role))
            {
                resource.AssignedRoles.Add(role);
            }
        }

        private void OnRemoveRole(object sender, RoutedEventArgs e)
        {
            if (AssignedRolesList.SelectedItem is RoleViewModel role)
            {
                _viewModel?.SelectedResource?.AssignedRoles.Remove(role);
            }
        }
    }
}
