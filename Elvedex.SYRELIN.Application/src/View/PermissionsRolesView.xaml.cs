using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Common;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Configurator page "Roles": the roles (reordered by dragging) and the permissions of the
    /// selected one; the view filters the roles and selects the role the view model names.
    /// </summary>
    public partial class PermissionsRolesView : Page, ISyrelinPage
    {
        private PermissionsRolesViewModel _viewModel;

        public PermissionsRolesView()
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
            _viewModel = DataContext as PermissionsRolesViewModel;
            if (_viewModel != null)
            {
                _viewModel.FilterRoles += OnFilterRoles;
                _viewModel.NeedSelectRole += OnNeedSelectRole;
            }
        }

        /// <summary>
        /// The roles are read each time the page is shown.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                await _viewModel.RefreshRolesAsync();
            }
        }

        /// <summary>
        /// A valid new name of a role that may be renamed is saved when the name box is left.
        /// </summary>
        private async void OnRoleNameLostFocus(object sender, RoutedEventArgs e)
        {
            var role = _viewModel?.SelectedRole;
            if (role == null || role.CannotRename || !string.IsNullOrEmpty(role[nameof(RoleViewModel.Name)]))
            {
                return;
            }
            try
            {
                await role.SaveRoleNameAsync();
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// A value chosen by the user (not the first one shown) is saved at once.
        /// </summary>
        private async void OnPermissionChanged(object sender, SelectionChangedEventArgs e)
        {
            var role = _viewModel?.SelectedRole;
            if (e.RemovedItems.Count == 0 || role == null || !((sender as FrameworkElement)?.DataContext is IPermissionViewModel permission))
            {
                return;
            }
            try
            {
                await role.SavePermissionAsync(permission.PermissionType);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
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
            _viewModel.FilterRoles -= OnFilterRoles;
            _viewModel.NeedSelectRole -= OnNeedSelectRole;
        }

        /// <summary>
        /// Shows the roles whose name holds the text, any case.
        /// </summary>
        private void OnFilterRoles(object sender, EventArg<string> e)
        {
            var text = e.Data ?? string.Empty;
            CollectionViewSource.GetDefaultView(_viewModel.Roles).Filter = item => text.Length == 0 ||
                ((item as RoleViewModel)?.Name ?? string.Empty).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void OnNeedSelectRole(object sender, EventArg<RoleViewModel> e)
        {
            RolesGrid.SelectedItem = e.Data;
            RolesGrid.ScrollIntoView(e.Data);
        }
    }
}
