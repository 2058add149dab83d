namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на работу с отчетами по затратам
    /// </summary>
    public class EffortReportsPermission : ReadWritePermission
    {
        /// <summary>
        /// The parameterless constructor defaults to Deny.
        /// </summary>
        public EffortReportsPermission() : this(ReadWritePermissionValue.Deny)
        {
        }

        public EffortReportsPermission(ReadWritePermissionValue permissionValue) : base(
            PermissionType.EffortReports, permissionValue)
        {
        }

        /// <summary>
        /// True for both ReadOnly and ReadWrite; only Deny blocks reading.
        /// </summary>
        public bool CanReadEffortReports => (PermissionValue != ReadWritePermissionValue.Deny);

        /// <summary>
        /// Может управлять отчетами о работе ресурсов
        /// </summary>
        public bool CanEditEffortReports => PermissionValue == ReadWritePermissionValue.ReadWrite;
    }
}
