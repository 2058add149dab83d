/*
 * Base for permissions with a two-way Access/Deny value fixed at construction. InnerValue exposes
 * the value as an int, which BasePermission's Equals and GetHashCode combine with the permission
 * kind, and IsGreaterThan orders two permissions by it.
 */
using System;
using System.Diagnostics;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Базовый класс для разрешений типа Deny/Access 
    /// </summary>
    [DebuggerDisplay("Type={PermissionType};Value={PermissionValue}")]
    public abstract class AccessDenyPermission : BasePermission
    {
        protected AccessDenyPermission(PermissionType permissionType, AccessDenyPermissionValue permissionValue)
            : base(permissionType)
        {
            PermissionValue = permissionValue;
        }

        /// <summary>
        /// Возвращает значение разрешения
        /// </summary>
        public AccessDenyPermissionValue PermissionValue { get; }

        public override int InnerValue
        {
            get { return (int) PermissionValue; }
        }

        /// <summary>
        /// Compares the enum values numerically, and only between objects of the exact same runtime
        /// class, such as two FutureEffortsPermission instances. A different class throws
        /// InvalidOperationException, and a null argument throws NullReferenceException at the
        /// GetType call.
        /// </summary>
        public override bool IsGreaterThan(BasePermission permission)
        {
            if (GetType() != permission.GetType())
                throw new InvalidOperationException(String.Format("Невозможно сравнить разрешение {0} с разрешением {1}", GetType(),
                    permission.GetType()));

            return PermissionValue > ((AccessDenyPermission) permission).PermissionValue;
        }
    }
}
