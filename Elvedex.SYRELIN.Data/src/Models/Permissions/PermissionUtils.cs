/*
 * Maps permission kinds to their concrete permission classes and back, and lists which kinds and
 * values belong to the Read/Write and Access/Deny families. CreatePermission with an int is the
 * single factory; the two typed overloads first check the family through IsReadWritePermission or
 * IsAccessDenyPermission, which search the fixed lists, and then delegate to it. GetPermissionType
 * reverses the factory through a static type map, which must be kept in step with the switch and
 * the lists when a permission kind is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Утилитный класс для работы прав пользователя
    /// </summary>
    public static class PermissionUtils
    {
        /// <summary>
        /// Возвращает доступные типы ReadWritePermission
        /// </summary>
        [NotNull]
        public static IEnumerable<PermissionType> GetAvailableReadWriteTypes()
        {
            // A new array is built on each call. These seven kinds are exactly the ones the int
            // factory turns into ReadWritePermission subclasses.
            return new[]
            {
                PermissionType.PlanDefaultAccess,
                PermissionType.Finance,
                PermissionType.Schedules,
                PermissionType.WorkDictionary,
                PermissionType.Templates,
                PermissionType.CustomFields,
                PermissionType.EffortReports
            };
        }

        /// <summary>
        /// Возвращает доступные типы AccessDenyPermission
        /// </summary>
        [NotNull]
        public static IEnumerable<PermissionType> GetAvailableAccessDenyTypes()
        {
            // FutureEfforts is the only Access/Deny kind, matching the single AccessDenyPermission
            // case in the factory.
            return new[]
            {
                PermissionType.FutureEfforts,
            };
        }

       
        /// <summary>
        /// Возвращает доступные типы ReadWritePermissionValue
        /// </summary>
        [NotNull]
        public static IEnumerable<ReadWritePermissionValue> GetAvailableReadWriteValues()
        {
            // Enum.GetValues lists the members sorted by underlying value, and ToArray hands the
            // caller a finished array rather than a lazy sequence.
            return Enum.GetValues(typeof(ReadWritePermissionValue)).Cast<ReadWritePermissionValue>().ToArray();
        }
        
        /// <summary>
        /// Возвращает доступные типы AccessDenyPermissionValue
        /// </summary>
        [NotNull]
        public static IEnumerable<AccessDenyPermissionValue> GetAvailableAccessDenyValues()
        {
            // Same approach as the Read/Write list: all members of AccessDenyPermissionValue,
            // sorted by underlying value and copied into an array.
            return Enum.GetValues(typeof(AccessDenyPermissionValue)).Cast<AccessDenyPermissionValue>().ToArray();
        }

        /// <summary>
        /// Создает разрешение необходимого типп на основнии целочисленно значения
        /// </summary>
        [NotNull]
        public static BasePermission CreatePermission(PermissionType permissionType, int permissionValue = 0)
        {
            // The int is cast to the target enum without a range check, so a number outside the
            // enum's members still yields a permission carrying that raw value. A kind not listed
            // here throws a plain Exception. Calling with only the kind uses the default of 0.
            switch (permissionType)
            {                
                case PermissionType.PlanDefaultAccess:
                    return new PlanDefaultAccessPermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.Finance:
                    return new FinancePermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.Schedules:
                    return new SchedulesPermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.WorkDictionary:
                    return new WorkDictionaryPermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.Templates:
                    return new TemplatesPermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.CustomFields:
                    return new CustomFieldsPermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.EffortReports:
                    return new EffortReportsPermission((ReadWritePermissionValue) permissionValue);
                case PermissionType.FutureEfforts:
                    return new FutureEffortsPermission((AccessDenyPermissionValue) permissionValue);
                default:
                    throw new Exception("Неподдерживаемое значение permissionType = " + permissionType);
            }
        }

        /// <summary>
        /// Создает разрешение необходимого типп на основнии значения ReadWritePermissionValue
        /// </summary>
        [NotNull]
        public static ReadWritePermission CreatePermission(PermissionType permissionType,
            ReadWritePermissionValue permissionValue)
        {
            // The family check stops FutureEfforts from being built through this overload; without
            // it, the cast of the FutureEffortsPermission result to ReadWritePermission would fail
            // with InvalidCastException.
            if (permissionType.IsReadWritePermission())
                return (ReadWritePermission) CreatePermission(permissionType, (int) permissionValue);

            throw new Exception("Значение ReadWritePermissionValue не поддерживается для типа разрешения permissionType = " + permissionType);
        }

       
        /// <summary>
        /// Создает разрешение необходимого типп на основнии значения AccessDenyPermissionValue
        /// </summary>
        [NotNull]
        public static AccessDenyPermission CreatePermission(PermissionType permissionType,
            AccessDenyPermissionValue permissionValue)
        {
            // Only FutureEfforts passes this check; any Read/Write kind throws a plain Exception
            // before the factory runs.
            if (permissionType.IsAccessDenyPermission())
                return (AccessDenyPermission)CreatePermission(permissionType, (int)permissionValue);

            throw new Exception("Значение ReadWritePermissionValue не поддерживается для типа разрешения permissionType = " + permissionType);
        }

        /// <summary>
        /// Возвращает true, если тип соответствует ReadWritePermission
        /// </summary>
        public static bool IsReadWritePermission(this PermissionType permissionType)
        {
            // Linear search over a freshly built seven-item array on each call.
            return GetAvailableReadWriteTypes().Contains(permissionType);
        }

        /// <summary>
        /// Возвращает true, если тип соответствует AccessDenyPermission
        /// </summary>
        public static bool IsAccessDenyPermission(this PermissionType permissionType)
        {
            return GetAvailableAccessDenyTypes().Contains(permissionType);
        }

        /// <summary>
        /// Возвращает тип разрешения, приспособленный к обобщенному типу
        /// </summary>
        public static PermissionType GetPermissionType<T>() where T : BasePermission
        {
            // Throws KeyNotFoundException for any class missing from the map, including the
            // abstract bases such as ReadWritePermission or AccessDenyPermission.
            return PermissionTypes[typeof(T)];
        }

        /// <summary>
        /// One entry per concrete permission class. Each pair mirrors the kind that class's
        /// constructor passes to its base, so a lookup gives the same kind that an instance's
        /// PermissionType reports.
        /// </summary>
        private static readonly Dictionary<Type, PermissionType> PermissionTypes = new Dictionary<Type, PermissionType>
        {
            { typeof(PlanDefaultAccessPermission) , PermissionType.PlanDefaultAccess },
            { typeof(FinancePermission) , PermissionType.Finance },
            { typeof(SchedulesPermission) , PermissionType.Schedules },
            { typeof(WorkDictionaryPermission) , PermissionType.WorkDictionary },
            { typeof(TemplatesPermission) , PermissionType.Templates },
            { typeof(CustomFieldsPermission) , PermissionType.CustomFields },
            { typeof(EffortReportsPermission) , PermissionType.EffortReports },
            { typeof(FutureEffortsPermission) , PermissionType.FutureEfforts }
        };

    }
}
