/*
 * Wraps a Role for permission editing. The constructor splits the model's permissions into
 * read-write and access-deny view models, each list sorted by permission type, and Permissions
 * holds both lists with the read-write entries first. The indexer validates the name and also sets
 * Error, and the save methods write the name and permissions through IUserService. Three commands
 * set every read-write permission to one value, derive the access-deny values from it, and save
 * both lists. IsBusy guards these commands and re-raises their CanExecute. Equality and hashing go
 * through Model, and ordering goes through SortOrder.
 */
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.WpfTools.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
    public class RoleViewModel : BaseViewModel, IDataErrorInfo, IComparable<RoleViewModel>, IDisposable
    {
        private readonly IUserService _userService;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private bool _isBusy;

        public RoleViewModel(IUserService userService, Role model)
        {
            Model = model;
            _userService = userService;

            Permissions = new List<IPermissionViewModel>();

            // Permissions are filtered by kind before the cast, so each cast matches its list; the
            // lists are ordered by PermissionType.
            ReadWritePermissions = model.Permissions.Values
                .Where(permission => permission.PermissionType.IsReadWritePermission())
                .OrderBy(permission => permission.PermissionType)
                .Select(permission => new ReadWritePermissionViewModel((ReadWritePermission)permission))
                .ToList();
            Permissions.AddRange(ReadWritePermissions);

            AccessDenyPermissions = model.Permissions.Values
                .Where(permission => permission.PermissionType.IsAccessDenyPermission())
                .OrderBy(permission => permission.PermissionType)
                .Select(permission => new AccessDenyPermissionViewModel((AccessDenyPermission)permission))
                .ToList();
            Permissions.AddRange(AccessDenyPermissions);

            // The three commands are disabled while an update is running and for the admin role;
            // only IsBusy raises CanExecuteChanged, because the role type does not change.
            AllReadWritePermissionsToDeniedCommand = _commandsFactory.CreateAsyncRelayCommand(() =>
                SetAllPermissionsToAsync(ReadWritePermissionValue.Deny),
                () => !IsBusy && !CannotChangePermissions, GetType().FullName, nameof(AllReadWritePermissionsToDeniedCommand));

            AllReadWritePermissionsToReadCommand = _commandsFactory.CreateAsyncRelayCommand(() =>
                SetAllPermissionsToAsync(ReadWritePermissionValue.Read),
                () => !IsBusy && !CannotChangePermissions, GetType().FullName, nameof(AllReadWritePermissionsToReadCommand));

            AllReadWritePermissionsToWriteCommand = _commandsFactory.CreateAsyncRelayCommand(() =>
                SetAllPermissionsToAsync(ReadWritePermissionValue.ReadWrite),
            () => !IsBusy && !CannotChangePermissions, GetType().FullName, nameof(AllReadWritePermissionsToWriteCommand));
        }

        public Role Model { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Returns early when the value is unchanged, so no property or CanExecute events
                // fire.
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));

                AllReadWritePermissionsToDeniedCommand.RaiseCanExecuteChanged();
                AllReadWritePermissionsToReadCommand.RaiseCanExecuteChanged();
                AllReadWritePermissionsToWriteCommand.RaiseCanExecuteChanged();
            }
        }

        public string Name
        {
            get
            {
                // Default and admin roles show localized resource text in place of Model.Name.
                switch (Model.RoleType)
                {
                    case RoleType.Default:
                        return Ru.SYRELIN.Localization.Properties.Resources.DefaultRoleName;
                    case RoleType.Admin:
                        return Ru.SYRELIN.Localization.Properties.Resources.AdminRoleName;
                    default:
                        return Model.Name;
                }
            }

            set
            {
                // The new value is compared with the displayed name, so for default and admin
                // roles the comparison is against the resource text, not Model.Name.
                if (Name == value) return;
                Model.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// When this is null, the uniqueness check is skipped; if it holds this role's own name,
        /// that name is reported as a duplicate.
        /// </summary>
        public HashSet<string> ExistingNames { get; set; }

        public int SortOrder => Model.SortOrder;

        public List<ReadWritePermissionViewModel> ReadWritePermissions { get; }

        public List<AccessDenyPermissionViewModel> AccessDenyPermissions { get; }

        public List<IPermissionViewModel> Permissions { get; }

        public bool IsDefaultRole => Model.IsDefaultRole;
        public bool IsAdminRole => Model.IsAdminRole;
        public bool IsRegularRole => Model.IsRegularRole;

        public bool CannotRename => IsDefaultRole || IsAdminRole;
        public bool CannotDelete => IsDefaultRole || IsAdminRole;
        public bool CannotChangePermissions => IsAdminRole;
        public bool CannotChangeSortOrder => IsDefaultRole || IsAdminRole;

        public AsyncRelayCommand AllReadWritePermissionsToDeniedCommand { get; }
        public AsyncRelayCommand AllReadWritePermissionsToReadCommand { get; }
        public AsyncRelayCommand AllReadWritePermissionsToWriteCommand { get; }

        public string this[string propertyName]
        {
            get
            {
                // Checks run in order (empty, then too long, then duplicate) and the first failure
                // wins. Error is set as a side effect, so it reflects the last property queried,
                // and querying any other property clears it.
                if (propertyName == nameof(Name))
                {
                    if (string.IsNullOrEmpty(Name))
                        Error = Ru.SYRELIN.Localization.Properties.Resources.RoleNameCannotBeEmpty;
                    else if (Name.Length > Role.MaxNameLength)
                        Error = string.Format(Ru.SYRELIN.Localization.Properties.Resources.RoleNameTooLong, Role.MaxNameLength);
                    else if (ExistingNames != null && ExistingNames.Contains(Name))
                        Error = Ru.SYRELIN.Localization.Properties.Resources.RoleNameMustBeUnique;
                    else
                        Error = string.Empty;
                }
                else
                    Error = string.Empty;

                return Error;
            }
        }

        public string Error { get; private set; }

        public async Task SaveRoleNameAsync()
        {
            // Saves the displayed Name, which for default and admin roles is the resource text.
            await _userService.SetRoleNameAsync(Model, Name);
        }

        public async Task SavePermissionAsync(PermissionType permissionType)
        {
            // Looks for the type in both lists and saves whichever is found; SingleOrDefault
            // throws if one list holds the type twice, and a type found in neither list saves
            // nothing.
            var readWritePermission = ReadWritePermissions.SingleOrDefault(p => p.PermissionType == permissionType);
            if (readWritePermission != null)
                await _userService.SetRolePermissionAsync(Model, readWritePermission.Model);

            var accessDenyPermission = AccessDenyPermissions.SingleOrDefault(p => p.PermissionType == permissionType);
            if (accessDenyPermission != null)
                await _userService.SetRolePermissionAsync(Model, accessDenyPermission.Model);
        }

        public int CompareTo(RoleViewModel role)
        {
            // Sorts by ascending SortOrder, and equal orders compare as 0.
            if (SortOrder > role.SortOrder) return 1;
            if (SortOrder < role.SortOrder) return -1;
            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so an instance of a subclass never equals a
            // RoleViewModel.
            if (GetType() != obj.GetType()) return false;
            var other = (RoleViewModel)obj;

            return Model.Equals(other.Model);
        }

        public override int GetHashCode()
        {
            return Model.GetHashCode();
        }

        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }

        private async Task SetAllPermissionsToAsync(ReadWritePermissionValue permissionValue)
        {
            // Setting IsBusy first disables all three commands while the saves run.
            IsBusy = true;

            try
            {
                foreach (var permission in ReadWritePermissions)
                {
                    if (permission.PermissionValue == permissionValue)
                        continue;
                    permission.PermissionValue = permissionValue;
                }

                // All read-write models are sent in one call, including those that were already at
                // the target value.
                await _userService.SetRolePermissionsAsync(Model, ReadWritePermissions.Select(permission => permission.Model));

                foreach (var permission in AccessDenyPermissions)
                {
                    // Read maps to Deny, and any value ordered above Read in the enum maps to
                    // Access; the comparison depends on the enum's declaration order.
                    permission.PermissionValue = permissionValue <= ReadWritePermissionValue.Read
                        ? AccessDenyPermissionValue.Deny
                        : AccessDenyPermissionValue.Access;
                }
                
                await _userService.SetRolePermissionsAsync(Model, AccessDenyPermissions.Select(permission => permission.Model));
            }
            catch (Exception e)
            {
                // An error from either save is reported and swallowed, and the local view models
                // keep their new values. If the second save fails, the read-write permissions may
                // be saved while the access-deny ones are not.
                ErrorHandler.HandleError(Ru.SYRELIN.Localization.Properties.Resources.Error, e);
            }

            IsBusy = false;
        }
    }
}
