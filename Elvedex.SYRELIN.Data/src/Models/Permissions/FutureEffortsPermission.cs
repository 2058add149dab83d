namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на отчетность в будущие периоды
    /// </summary>
    public class FutureEffortsPermission : AccessDenyPermission
    {
        /// <summary>
        /// The parameterless constructor defaults to Deny, so reporting into the future must be
        /// granted explicitly.
        /// </summary>
        public FutureEffortsPermission() : this(AccessDenyPermissionValue.Deny)
        {
        }

        public FutureEffortsPermission(AccessDenyPermissionValue permissionValue) : base(
            PermissionType.FutureEfforts, permissionValue)
        {
        }

        /// <summary>
        /// Может отчитываться в будущее
        /// </summary>
        public bool CanReportToFuture => (PermissionValue == AccessDenyPermissionValue.Access);
    }
}
