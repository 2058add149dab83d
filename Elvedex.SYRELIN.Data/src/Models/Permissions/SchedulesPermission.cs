/*
 * Calendar permission with a Read/Write value that defaults to Deny. CanReadSchedules is true for
 * any value other than Deny and CanEditSchedules only for ReadWrite, so ReadWrite grants both.
 */
namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на работу с календарями
    /// </summary>
    public class SchedulesPermission : ReadWritePermission
    {
        public SchedulesPermission() : this(ReadWritePermissionValue.Deny)
        {
        }

        public SchedulesPermission(ReadWritePermissionValue permissionValue) : base(
            PermissionType.Schedules, permissionValue)
        {
        }

        public bool CanReadSchedules => (PermissionValue != ReadWritePermissionValue.Deny);

        /// <summary>
        /// Может редактировать календари
        /// </summary>
        public bool CanEditSchedules => PermissionValue == ReadWritePermissionValue.ReadWrite;
    }
}
