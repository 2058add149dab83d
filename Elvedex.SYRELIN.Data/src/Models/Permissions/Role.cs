using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Роль пользователя в системе
    /// </summary>
    [DebuggerDisplay("Name={Name}")]
    public class Role
    {
        /// <summary>
        /// Максимальная длина имени роли
        /// </summary>
        public const int MaxNameLength = 1024;

        /// <summary>
        /// Backing field for Name; the setter enforces the length limit.
        /// </summary>
        private string _name;

        private bool _isFakeRole;

        /// <summary>
        /// Starts with an empty name, sort order 2 and no permissions. RoleType stays at the enum
        /// default unless the second constructor is used.
        /// </summary>
        public Role(Id id)
        {
            Id = id;
            Name = String.Empty;
            SortOrder = 2; 

            Permissions = new Dictionary<PermissionType, BasePermission>();
        }

        public Role(Id id, RoleType roleType) : this(id)
        {
            RoleType = roleType;
        }

        /// <summary>
        /// Уникальный идентификатор роли
        /// </summary>
        public Id Id { get; }

        /// <summary>
        /// Название роли
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return _name; }
            set
            {
                // A null value throws NullReferenceException here. Names up to 1024 characters are
                // accepted, and 1025 throws.
                if (value.Length > MaxNameLength)
                    throw new ArgumentOutOfRangeException("Name");

                _name = value;
            }
        }

        /// <summary>
        /// Тип роли
        /// </summary>
        public RoleType RoleType { get; }

        /// <summary>
        /// Является ли данная роль ролью по умолчанию для ресурсов без ролей
        /// </summary>
        public bool IsDefaultRole => RoleType == RoleType.Default;

        /// <summary>
        /// Является ли данная роль роль администратора РПМ
        /// </summary>
        public bool IsAdminRole => RoleType == RoleType.Admin;

        /// <summary>
        /// Является ли роль "фейковой". Фейковой называется роль с типом RoleType.Regular, но не присутствующая в базе данных.
        /// </summary>
        public bool IsFakeRole
        {
            get { return _isFakeRole; }
            set { _isFakeRole = value; }
        }

        /// <summary>
        /// Является ли данная роль обычной
        /// </summary>
        public bool IsRegularRole => RoleType == RoleType.Regular;


        public int SortOrder { get; set; }

        /// <summary>
        /// Коллекция имеющихся разрешений
        /// </summary>
        [NotNull]
        public Dictionary<PermissionType, BasePermission> Permissions { get; }

        #region Overrides

        /// <summary>
        /// Fake roles have no stored Id, so if either side is fake, roles compare by RoleType
        /// instead.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (GetType() != obj.GetType())
                return false;

            var role = (Role) obj;

            // A fake role equals any role of the same type, so GetHashCode uses RoleType to keep
            // equal roles in the same hash bucket.
            if (IsFakeRole || role.IsFakeRole)
                return RoleType == role.RoleType;
            
            return Id.Equals(role.Id);
        }

        /// <summary>
        /// Возвращает хэш роли на основе ее типа
        /// </summary>
        public override int GetHashCode()
        {
            return RoleType.GetHashCode();
        }

        #endregion
    }

    #region BasePermission
    
    /// <summary>
    /// Базовый класс для разрешений
    /// </summary> 
    public abstract class BasePermission
    {
        /// <summary>
        /// The permission's enum value as an int; Equals and GetHashCode use it.
        /// </summary>
        public abstract int InnerValue { get; }

        public abstract bool IsGreaterThan([NotNull] BasePermission permission);

        protected BasePermission(PermissionType permissionType)
        {
            PermissionType = permissionType;
        }
        
        /// <summary>
        /// Возвращает тип разрешения
        /// </summary>
        public PermissionType PermissionType { get; }

        #region Overrides

        /// <summary>
        /// Возвращает true, если разрешения равны
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (GetType() != obj.GetType())
                return false;

            var permission = (BasePermission) obj;
            // Equal when the runtime class, type and value all match; two instances with the same
            // settings are interchangeable.
            return (PermissionType == permission.PermissionType && InnerValue == permission.InnerValue);
        }

        /// <summary>
        /// Возвращает хэш разрешения на основе его типа и значения
        /// </summary>
        public override int GetHashCode()
        {
            // Combines type and value, e.g. type 1 with value 2 gives 397 ^ 2 = 399.
            return (int)PermissionType*397 ^ InnerValue;
        }

        #endregion
    }

    #endregion

}
