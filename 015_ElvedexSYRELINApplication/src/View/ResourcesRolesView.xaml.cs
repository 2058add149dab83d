using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.Common;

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
    }
}
