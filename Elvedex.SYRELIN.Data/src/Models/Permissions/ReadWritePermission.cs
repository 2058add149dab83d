/*
 * Base for permissions with a Deny/ReadOnly/ReadWrite value fixed at construction. InnerValue
 * exposes the value as an int so BasePermission's Equals and GetHashCode combine it with the kind,
 * and IsGreaterThan orders two permissions by it.
 */
using System;
using System.Diagnostics;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Базовый класс для разрешений типа Deny/ReadOnly/ReadWrite
    /// </summary>
    [DebuggerDisplay("Type={PermissionType};Value={PermissionValue}")]
    public abstract class ReadWritePermission : BasePermission
    {
        protected ReadWritePermission(PermissionType permissionType, ReadWritePermissionValue permissionValue)
            : base(permissionType)
        {
            PermissionValue = permissionValue;
        }

        /// <summary>
        /// Возвращает значение разрешения
        /// </summary>
        public ReadWritePermissionValue PermissionValue { get; }

        public override int InnerValue
        {
            get { return (int) PermissionValue; }
        }

        /// <summary>
        /// Orders by the enum's numeric value, and only between objects of the exact same runtime
        /// class. A FinancePermission compared with a SchedulesPermission throws
        /// InvalidOperationException even though both derive from this class, and a null argument
        /// throws NullReferenceException.
        /// </summary>
        public override bool IsGreaterThan(BasePermission permission)
        {
            if (GetType() != permission.GetType())
                throw new InvalidOperationException(String.Format("Невозможно сравнить разрешение {0} с разрешением {1}", GetType(),
                    permission.GetType()));

            return PermissionValue > ((ReadWritePermission) permission).PermissionValue;
        }
    }
}
