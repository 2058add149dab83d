using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models.Permissions;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Текущий пользователь SYRELIN и его разрешения, сведённые из назначенных ролей.
    /// </summary>
    public class SyrelinUserInfo
    {
        private readonly Dictionary<PermissionType, BasePermission> _permissions = new Dictionary<PermissionType, BasePermission>();

        public ResourceId Id { get; set; }

        public string Name { get; set; }

        public string Login { get; set; }

        public bool IsAdmin { get; set; }

        /// <summary>
        /// Основной ресурс пользователя
        /// </summary>
        public ResourceId PrimaryResourceId { get; set; }

        /// <summary>
        /// Есть ли среди ролей пользователя роль администратора
        /// </summary>
        public bool HasAdminRole { get; private set; }

        /// <summary>
        /// Replaces the permissions with those of the given roles: for each permission type the
        /// greatest value over all roles wins.
        /// </summary>
        public void AggregatePermissions(IEnumerable<Role> roles)
        {
            _permissions.Clear();
            HasAdminRole = false;

            foreach (var role in roles)
            {
                if (role.IsAdminRole)
                {
                    HasAdminRole = true;
                }

                foreach (var permission in role.Permissions.Values)
                {
                    BasePermission current;
                    if (!_permissions.TryGetValue(permission.PermissionType, out current) || permission.IsGreaterThan(current))
                    {
                        _permissions[permission.PermissionType] = permission;
                    }
                }
            }
        }

        /// <summary>
        /// A type that no role grants gives the lowest value of that permission.
        /// </summary>
        public T GetPermission<T>() where T : BasePermission
        {
            var permissionType = PermissionUtils.GetPermissionType<T>();
            BasePermission permission;
            if (_permissions.TryGetValue(permissionType, out permission))
            {
                return (T)permission;
            }

            return (T)PermissionUtils.CreatePermission(permissionType);
        }
    }
}
