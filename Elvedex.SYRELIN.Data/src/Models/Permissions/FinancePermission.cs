/*
 * Finance permission with a Deny/ReadOnly/ReadWrite value that defaults to Deny. Reading is
 * allowed for any value other than Deny and editing only for ReadWrite. PermissionHelper checks
 * the read flag when exporting and the edit flag when importing finance data.
 */
namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на работу с финансами
    /// </summary>
    public class FinancePermission : ReadWritePermission
    {
        public FinancePermission() : this(ReadWritePermissionValue.Deny)
        {
        }

        public FinancePermission(ReadWritePermissionValue permissionValue) : base(
            PermissionType.Finance, permissionValue)
        {
        }

        public bool CanReadFinances => (PermissionValue != ReadWritePermissionValue.Deny);

        /// <summary>
        /// Может изменять финансы
        /// </summary>
        public bool CanEditFinances => PermissionValue == ReadWritePermissionValue.ReadWrite;
    }
}
