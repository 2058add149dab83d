/*
 * Manages the list of user roles: loads them through IUserService, keeps them sorted in an
 * observable collection, and adds, deletes and reorders them. Each operation runs inside
 * BusyActionAsync, which sets IsBusy while it runs and passes any exception to ErrorHandler
 * instead of rethrowing it. Selection is not changed directly after an operation; the
 * NeedSelectRole event asks a subscriber to select a role, and FilterRoles leaves the filtering to
 * a subscriber as well. Roles stays null until RefreshRolesAsync has run, and adding, reordering
 * and deleting all read it.
 */
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Ribbon;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
    public class PermissionsRolesViewModel : NavigationTargetViewModel, IDisposable
    {
        /// <summary>
        /// Creates the async commands and disposes them in Dispose.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private readonly IUserService _userService;
        private bool _isBusy;
        private string _roleFilterString;
        private ObservableCollection<RoleViewModel> _roles;
        private RoleViewModel _selectedRole;
        private GroupViewModel _databaseTab;

        public event EventHandler<EventArg<string>> FilterRoles;
        public event EventHandler<EventArg<RoleViewModel>> NeedSelectRole;

        public PermissionsRolesViewModel(IServiceProvider services) : base(NavigationType.Configurator, services)
        {
            _userService = Services.GetService<IUserService>();
            IsNetworkConfigurator = false;

            // Both commands can run only while no busy action is in progress.
            AddRoleCommand = _commandsFactory.CreateAsyncRelayCommand(AddRoleAsync, () => !IsBusy,
                GetType().FullName, nameof(AddRoleCommand), false);
            DeleteRoleCommand = _commandsFactory.CreateAsyncRelayCommand(DeleteRoleAsync, () => !IsBusy,
                GetType().FullName, nameof(DeleteRoleCommand), false);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                // Makes bound controls re-read whether AddRoleCommand can run, so adding is
                // blocked during an operation.
                AddRoleCommand.RaiseCanExecuteChanged();
            }
        }

        public GroupViewModel DatabaseTab
        {
            get { return _databaseTab; }
            set
            {
                _databaseTab = value;
                OnPropertyChanged(nameof(DatabaseTab));
            }
        }

        public string RoleFilterString
        {
            get { return _roleFilterString; }
            set
            {
                if (_roleFilterString != value)
                {
                    _roleFilterString = value;
                    OnPropertyChanged(nameof(RoleFilterString));
                    // Raised only when the text actually changes, including changes to null or
                    // empty; the subscriber does the filtering.
                    FilterRoles?.Invoke(this, new EventArg<string>(value));
                }
            }
        }

        public bool IsNetworkConfigurator { get; }

        public AsyncRelayCommand AddRoleCommand { get; }
        public AsyncRelayCommand DeleteRoleCommand { get; }

        public ObservableCollection<RoleViewModel> Roles
        {
            get { return _roles; }
            private set
            {
                if (!ReferenceEquals(_roles, value))
                {
                    _roles = value;
                    OnPropertyChanged(nameof(Roles));
                }
            }
        }

        /// <summary>
        /// Requires Roles to be loaded; it is read lazily on each enumeration.
        /// </summary>
        public IEnumerable<string> RoleNames => Roles.Select(role => role.Name);

        public RoleViewModel SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                if (Equals(_selectedRole, value))
                {
                    return;
                }

                _selectedRole = value;
                OnPropertyChanged(nameof(SelectedRole));
            }
        }

        public async Task RefreshRolesAsync()
        {
            await BusyActionAsync(async () =>
            {
                var roleListTask = await _userService.GetRolesAsync();

                var roleViewModels = roleListTask.Select(role => new RoleViewModel(_userService, role)).ToList();

                // Uses the ordering that RoleViewModel defines, so the list shows in sort order
                // from the start.
                roleViewModels.Sort();

                Roles = new ObservableCollection<RoleViewModel>(roleViewModels);

                // If the service returns no roles, Roles[0] throws and the error goes to
                // ErrorHandler through BusyActionAsync.
                NeedSelectRole?.Invoke(this, new EventArg<RoleViewModel>(Roles[0]));
            });
        }

        public async Task ReorderRole(RoleViewModel reorderedRole, RoleViewModel afterRole)
        {
            await BusyActionAsync(async () =>
            {
                // Makes room after afterRole: if afterRole has order 3, the moved role gets 4 and
                // every other movable role at 4 or above moves up by one (4 to 5, 5 to 6). Roles
                // marked CannotChangeSortOrder keep their order.
                int newSortOrder = afterRole.SortOrder + 1;
                var changeSortOrders = new Dictionary<Role, int> { { reorderedRole.Model, newSortOrder } };

                foreach (var otherRole in Roles)
                {
                    if (!otherRole.CannotChangeSortOrder && !Equals(otherRole, reorderedRole)
                        && otherRole.SortOrder >= newSortOrder)
                    {
                        changeSortOrders.Add(otherRole.Model, otherRole.SortOrder + 1);
                    }
                }

                // Only the changed orders are sent; the local collection is then rearranged in
                // place instead of being reloaded.
                await _userService.SetRoleSortOrdersAsync(changeSortOrders);
                SortRoles();
                NeedSelectRole?.Invoke(this, new EventArg<RoleViewModel>(reorderedRole));
            });
        }

        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
            // Setting null raises PropertyChanged so that bindings release the collection.
            Roles = null;
            SelectedRole = null;
        }

        private async Task AddRoleAsync()
        {
            await BusyActionAsync(async () =>
            {
                // Сброс фильтра для отображения нового элемента.
                RoleFilterString = string.Empty;
                string roleName = GetNewRoleName();
                // The new role goes after the current highest order, e.g. highest 7 gives 8; on an
                // empty list Max throws and the error is handled by BusyActionAsync.
                int roleSortOrder = Roles.Max(role => role.SortOrder) + 1;
                var newRole = await _userService.CreateRoleAsync(roleName, roleSortOrder);

                // Добавить дефолтные разрешения (по умолчанию - запреты доступа или только просмотр).
                var readWriteTypes = PermissionUtils.GetAvailableReadWriteTypes();
                var accessDenyTypes = PermissionUtils.GetAvailableAccessDenyTypes();
                // Every read/write permission type starts as Deny, and every access-deny type is
                // added as Deny as well.
                var newPermissions = readWriteTypes
                    .Select<PermissionType, BasePermission>(permissionType =>
                        PermissionUtils.CreatePermission(permissionType, ReadWritePermissionValue.Deny))
                    .ToList();

                newPermissions.AddRange(accessDenyTypes
                    .Select(permissionType =>
                        PermissionUtils.CreatePermission(permissionType, AccessDenyPermissionValue.Deny)));

                await _userService.SetRolePermissionsAsync(newRole, newPermissions);

                var newModelView = new RoleViewModel(_userService, newRole);
                // Appended at the end without re-sorting, and the role is selected through
                // NeedSelectRole.
                Roles.Add(newModelView);

                NeedSelectRole?.Invoke(this, new EventArg<RoleViewModel>(newModelView));
            });
        }

        private string GetNewRoleName()
        {
            // Finds the highest number among names that start with Resources.NewRole; a name
            // without digits counts as 1. With names N, N (2) and N (5), where N is
            // Resources.NewRole, the numbers are 1, 2 and 5, so the result is N (6).
            var rolesWithSameBaseName = RoleNames
                .Where(name => name.StartsWith(Resources.NewRole))
                .Select(name =>
                {
                    int number;
                    return int.TryParse(NewRoleSuffixRegex.Match(name).Value, out number) ? number : 1;
                })
                .ToList();

            return rolesWithSameBaseName.Count == 0
                ? Resources.NewRole
                : string.Format("{0} ({1})", Resources.NewRole, rolesWithSameBaseName.Max() + 1);
        }

        private async Task DeleteRoleAsync()
        {
            // Skips deletion while the selected role itself reports busy.
            if (SelectedRole.IsBusy)
            {
                return;
            }

            // Confirmation is asked before the busy state is entered, so declining changes
            // nothing.
            var confirmation = MessageBox.Show(
                string.Format(Resources.DeleteRoleConfirm, SelectedRole.Name), Resources.Confirm,
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (confirmation != MessageBoxResult.Yes)
            {
                return;
            }

            await BusyActionAsync(async () =>
            {
                await _userService.DeleteRoleAsync(SelectedRole.Model);
                // The index is taken before removal so a neighbour can be selected afterwards.
                var deletedIndex = Roles.IndexOf(SelectedRole);
                Roles.RemoveAt(deletedIndex);

                if (Roles.Count != 0)
                {
                    // Keeps the selection at the same position, or on the new last item: removing
                    // index 4 of 5 selects index Min(4, 3) = 3, and removing index 1 selects the
                    // role that moved into index 1.
                    NeedSelectRole?.Invoke(this, new EventArg<RoleViewModel>(Roles[Math.Min(deletedIndex, Roles.Count - 1)]));
                }
            });
        }

        private void SortRoles()
        {
            // Sorts a copy, then moves each item to its target index with Move, so that after step
            // i the first i+1 positions are final. This raises move notifications instead of
            // replacing the collection.
            var sortedRoles = new List<RoleViewModel>(Roles);
            sortedRoles.Sort();

            for (int i = 0; i < sortedRoles.Count; i++)
            {
                Roles.Move(Roles.IndexOf(sortedRoles[i]), i);
            }
        }

        /// <summary>
        /// Выполняет указанное в <paramref name="action"/> действие, устанавливая
        /// свойство <see cref="IsBusy"/> на его время.
        /// </summary>
        /// <param name="action">Делегат, определяющий действие для выполнения.</param>
        /// <returns>Объект для асинхронного ожидания завершения действия.</returns>
        private async Task BusyActionAsync(Func<Task> action)
        {
            // Set before the action starts so that the commands are blocked for its whole
            // duration.
            IsBusy = true;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                // The exception is handled here and not rethrown, so callers' awaits complete
                // normally.
                ErrorHandler.HandleError(Resources.Error, ex);
            }

            // Reached after success and after a handled failure, so IsBusy is reset either way.
            IsBusy = false;
        }

        /// <summary>
        /// Matches the first run of digits anywhere in a role name, which GetNewRoleName reads as
        /// the copy number.
        /// </summary>
        private static readonly Regex NewRoleSuffixRegex = new Regex(@"\d+", RegexOptions.Compiled);
    }
}
