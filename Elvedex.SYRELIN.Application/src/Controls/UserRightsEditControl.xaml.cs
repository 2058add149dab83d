/*
 * Edits a list of user rights bound through ItemsSource and mirrors it into a view model held in
 * the control's XAML resources. The dependency properties carry the collection, owner id, project
 * and modification flag, and their change callbacks push each new value into that view model. The
 * two dialog handlers build one right per cached resource, and only a confirmed dialog result is
 * applied, through Model.UpdateUserRights and then UpdateItemsSource, which clears the selection.
 * The import handler merges the current rights with those of the parent project, which it loads
 * through the project service. Grid selection changes are copied into the view model's selected
 * set, which the remove commands use.
 */
using System.Collections.ObjectModel;
using Elvedex.Common.Annotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.DatabaseCache;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Data;

namespace Elvedex.SYRELIN.Application.Controls
{
    public partial class UserRightsEditControl
    {
        /// <summary>
        /// Resolved once in the constructor and used only by the import path; it is null when
        /// neither navigation instance provides the service.
        /// </summary>
        private readonly IProjectService _projectService;

        public UserRightsEditControl()
        {
            InitializeComponent();
            // The main navigation instance is tried first and the configurator instance second;
            // the null-conditionals let a missing instance or service container fall through to
            // the next.
            _projectService = NavigationManager.Instance?.Services?.GetService<IProjectService>() ?? NavigationManager.ConfiguratorInstance?.Services?.GetService<IProjectService>();
        }

        /// <summary>
        /// Cast with as, so it is null when the resource is absent; OnLoaded checks for that, but
        /// the other handlers use it directly.
        /// </summary>
        private UserRightsEditViewModel Model => Resources["viewModel"] as UserRightsEditViewModel;

        public bool EditPanelEnable
        {
            get { return (bool)GetValue(EditPanelEnableProperty); }
            set { SetValue(EditPanelEnableProperty, value); }
        }

        /// <summary>
        /// Only assigning a new collection fires OnItemSourceChanged; adding to or removing from
        /// the existing collection does not rebuild the view model's rights.
        /// </summary>
        public ObservableCollection<UserRight> ItemsSource
        {
            get { return (ObservableCollection<UserRight>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool CanBeModified
        {
            get { return (bool)GetValue(CanBeModifiedProperty); }
            set { SetValue(CanBeModifiedProperty, value); }
        }

        /// <summary>
        /// Null means no owner; the value flows to both dialogs, to the view model's OwnerId and to
        /// the edit and import checks.
        /// </summary>
        [CanBeNull]
        public ResourceId? OwnerResourceId
        {
            get { return (ResourceId?)GetValue(OwnerResourceIdProperty); }
            set { SetValue(OwnerResourceIdProperty, value); }
        }

        public Visibility EditPanelVisible
        {
            get { return (Visibility)GetValue(EditPanelVisibleProperty); }
            set { SetValue(EditPanelVisibleProperty, value); }
        }

        public ProjectViewModel Project
        {
            get { return (ProjectViewModel)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public bool ShowReadDecomposeAccess
        {
            get { return (bool)GetValue(ShowReadDecomposeAccessProperty); }
            set { SetValue(ShowReadDecomposeAccessProperty, value); }
        }

        /// <summary>
        /// Removals are applied before additions, and OfType skips any selected item that is not a
        /// UserRightViewModel.
        /// </summary>
        private void OnSelectedUserRightsChanged(object sender, SelectionChangeEventArgs e)
        {
            foreach (var removedItem in e.RemovedItems.OfType<UserRightViewModel>())
            {
                Model.SelectedUserRights.Remove(removedItem);
            }
            foreach (var addedItem in e.AddedItems.OfType<UserRightViewModel>())
            {
                Model.SelectedUserRights.Add(addedItem);
            }
        }

        /// <summary>
        /// Offers only the allowed resources, and reuses existing UserRight objects so their
        /// current settings appear in the dialog.
        /// </summary>
        private void OnUserRightsButtonClick(object sender, RoutedEventArgs e)
        {
            var allowedUserRights = ResourceCache.AllowedResourcesList.Select(GetUserRightForResourse).ToList();
            var userRightsViewModel = new UserRightsViewModel(allowedUserRights, OwnerResourceId);
            var editUserRightsDialog = new UserRightsDialog(userRightsViewModel, ShowReadDecomposeAccess);
            // A false or null result, such as a cancelled dialog, leaves both the view model and
            // ItemsSource unchanged.
            if (Helpers.Helper.LaunchDialog(editUserRightsDialog) == true)
            {
                var correctUserRights = userRightsViewModel.GetCorrectUserRights();

                Model.UpdateUserRights(correctUserRights);
                // The new collection instance fires OnItemSourceChanged, which rebuilds
                // Model.UserRights from the same list just passed to UpdateUserRights.
                UpdateItemsSource(correctUserRights);
            }
        }

        /// <summary>
        /// Unlike the handler above, this offers all cached resources, preselects a user and
        /// parents the dialog to the containing window before showing it.
        /// </summary>
        private void OnSelectUserRightsButtonClick(object sender, RoutedEventArgs e)
        {
            var allUserRights = ResourceCache.AllResourcesList.Select(GetUserRightForResourse).ToList();
            ResourceId? userRightsId = null;
            if (Model.SelectedUserRights != null && Model.SelectedUserRights.Count > 0)
            {
                // With several rows selected, First() picks the first element of
                // SelectedUserRights.
                userRightsId = Model.SelectedUserRights.First().UserRight.UserId;
            }
            // The owner id is passed as nullable here, as in the edit dialog.
            var userRightsViewModel = new UserRightsViewModel(allUserRights, OwnerResourceId, userRightsId);
            var editUserRightsDialog = new UserRightsDialog(userRightsViewModel, ShowReadDecomposeAccess) { Owner = Window.GetWindow(this) };

            if (editUserRightsDialog.ShowDialog() == true)
            {
                var correctUserRights = userRightsViewModel.GetCorrectUserRights();

                Model.UpdateUserRights(correctUserRights);
                UpdateItemsSource(correctUserRights);
            }
        }

        /// <summary>
        /// Matches on UserId against the resource id: a resource whose id is already in ItemsSource
        /// yields that same UserRight object, and any other resource yields a fresh UserRight built
        /// from it; ItemsSource must be set.
        /// </summary>
        private UserRight GetUserRightForResourse(Resource resource)
        {
            var userRight = ItemsSource.FirstOrDefault(right => right.UserId.Equals(resource.ResourceId)) ?? new UserRight(resource);
            return userRight;
        }

        private void OnRemoveUserRightButtonClick(object sender, RoutedEventArgs e)
        {
            Model.RemoveSelectedUserRights();
        }

        /// <summary>
        /// Any exception from the view model disables the command instead of propagating out of the
        /// command query.
        /// </summary>
        private void OnCanRemoveUserRight(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = Model.CanRemoveSelectedUserRights();
            }
            catch (Exception)
            {

                e.CanExecute = false;
            }
        }

        private void OnCanEditUserRightsExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                var canEdit = Model.CanEditUserRights();
                // Because of the ||, the owner comparison runs only when the view model refuses;
                // if OwnerResourceId then has no value, .Value throws and the catch disables the
                // command.
                e.CanExecute = canEdit || ResourceCache.IsSameEmployee(ResourceCache.CurrentUserId, OwnerResourceId.Value);

            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Requires a bound Project with an Id; OwnerResourceId must also have a value, because
        /// both filters read .Value.
        /// </summary>
        private async void OnImportUserRightsExecuteAsync(object sender, ExecutedRoutedEventArgs e)
        {
            if (Project == null || Project.Id == null)
                throw new Exception("План не имеет родительского проекта.");

            //загружаем родительский проект
            var project = await _projectService.GetProjectAsync(Project.Id.Value);

            // ToList copies the rights that are kept (owner, current user or non-deletable), so
            // ItemsSource itself is not modified here.
            var correctUserRights = ItemsSource.Where(x =>
                ResourceCache.IsSameEmployee(x.UserId, OwnerResourceId.Value) || ResourceCache.IsCurrentUser(x.User) || x.IsNotDeletingRight).ToList();
            //загружаем права проекта
            await LoadProjectUserRightsAsync(project);

            //добавляем права проекта
            correctUserRights.AddRange(project.UserRights.Where(x =>
                !ResourceCache.IsSameEmployee(x.UserId, OwnerResourceId.Value) && !ResourceCache.IsSameEmployee(x.UserId, ResourceCache.CurrentUserId)));

            //обновляем права плана
            Model.UpdateUserRights(correctUserRights);
            // Example: ItemsSource {owner, A} and project rights {owner, B} give {owner, B}; A
            // survives only if IsNotDeletingRight is set.
            UpdateItemsSource(correctUserRights);
        }

        /// <summary>
        /// Fetches rights only when the loaded project has none; a project without an Id gets an
        /// empty list, so the AddRange in the import handler always has a list.
        /// </summary>
        private async Task LoadProjectUserRightsAsync(Project project)
        {
            if (project.UserRights == null)
                project.UserRights = project.Id != null ? await _projectService.GetUserRightsForProjectAsync(project.Id.Value) : new List<UserRight>();
        }



        /// <summary>
        /// CanBeModified is pushed again here because its change callback never runs while the
        /// property keeps its default true.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                Model.CanBeModified = CanBeModified;
                Model.OnLoaded();
                // The selection is cleared on each load.
                Model.SelectedUserRights.Clear();
            }
        }

        /// <summary>
        /// A new instance is required so that the dependency property sees a change; the selection
        /// is cleared because the rebuilt view models replace the previously selected ones.
        /// </summary>
        private void UpdateItemsSource(IEnumerable<UserRight> userRights)
        {
            ItemsSource = new ObservableCollection<UserRight>(userRights);
            Model.SelectedUserRights.Clear();
        }

        private static void OnItemSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null or non-IList value leaves the view model's rights as they were.
            var userRights = e.NewValue as System.Collections.Generic.IList<UserRight>;
            if (d is UserRightsEditControl control && userRights != null)
            {
                control.Model.UserRights = userRights.Select(x => new UserRightViewModel(x)).ToArray();
            }
        }

        private static void OnOwnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UserRightsEditControl control)
            {
                // A null owner is passed through unchanged.
                control.Model.OwnerId = (ResourceId?)e.NewValue;
            }
        }

        private static void OnProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any value that is not a ProjectViewModel, including null, sets the view model's
            // Project to null.
            var project = e.NewValue as ProjectViewModel;
            if (d is UserRightsEditControl control)
            {
                control.Model.Project = project;
            }
        }

        private static void OnCanBeModifiedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UserRightsEditControl control)
            {
                // Only bool values are forwarded.
                if (e.NewValue is bool newValue)
                {
                    control.Model.CanBeModified = newValue;
                }
            }
        }

        /// <summary>
        /// Null by default, so the callback first runs when a collection is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<UserRight>), typeof(UserRightsEditControl),
                new PropertyMetadata(null, OnItemSourceChanged));

        public static readonly DependencyProperty OwnerResourceIdProperty =
            DependencyProperty.Register("OwnerResourceId", typeof(ResourceId?), typeof(UserRightsEditControl),
                new PropertyMetadata(null, OnOwnerChanged));

        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register("Project", typeof(ProjectViewModel), typeof(UserRightsEditControl),
                new PropertyMetadata(null, OnProjectChanged));

        /// <summary>
        /// This and EditPanelEnable have no change callback, and this code-behind never reads them.
        /// </summary>
        public static readonly DependencyProperty EditPanelVisibleProperty =
            DependencyProperty.Register("EditPanelVisible", typeof(Visibility), typeof(UserRightsEditControl),
                new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty EditPanelEnableProperty =
            DependencyProperty.Register("EditPanelEnable", typeof(bool), typeof(UserRightsEditControl),
                new PropertyMetadata(true));

        /// <summary>
        /// The default of true never reaches the callback; OnLoaded covers that case.
        /// </summary>
        public static readonly DependencyProperty CanBeModifiedProperty =
            DependencyProperty.Register("CanBeModified", typeof(bool), typeof(UserRightsEditControl),
                new PropertyMetadata(true, OnCanBeModifiedChanged));

        /// <summary>
        /// False by default; it is passed to the UserRightsDialog constructor in both dialog
        /// handlers.
        /// </summary>
        public static readonly DependencyProperty ShowReadDecomposeAccessProperty =
            DependencyProperty.Register("ShowReadDecomposeAccess", typeof(bool), typeof(UserRightsEditControl),
                new PropertyMetadata(false));
    }
}
