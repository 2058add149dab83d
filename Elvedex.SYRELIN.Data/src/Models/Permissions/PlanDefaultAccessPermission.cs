/*
 * Plan access permission with a Read/Write value that defaults to Deny. CanReadPlan is true for
 * any value other than Deny and CanEditPlan only for ReadWrite, so ReadWrite grants both.
 */
namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на работу с планом
    /// </summary>
    public class PlanDefaultAccessPermission : ReadWritePermission
    {
        public PlanDefaultAccessPermission() : this(ReadWritePermissionValue.Deny)
        {
        }

        public PlanDefaultAccessPermission(ReadWritePermissionValue permissionValue) : base(
            PermissionType.PlanDefaultAccess, permissionValue)
        {
        }

        public bool CanReadPlan => (PermissionValue != ReadWritePermissionValue.Deny);

        /// <summary>
        /// Может изменять план
        /// </summary>
        public bool CanEditPlan => PermissionValue == ReadWritePermissionValue.ReadWrite;
    }
}
