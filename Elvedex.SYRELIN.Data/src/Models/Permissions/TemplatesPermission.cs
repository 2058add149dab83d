/*
 * Template permission with a Read/Write value that defaults to Deny. CanReadTemplates is true for
 * any value other than Deny and CanEditTemplates only for ReadWrite, so ReadWrite grants both.
 */
namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на работу с шаблонами
    /// </summary>
    public class TemplatesPermission : ReadWritePermission
    {
        public TemplatesPermission() : this(ReadWritePermissionValue.Deny)
        {
        }

        public TemplatesPermission(ReadWritePermissionValue permissionValue) : base(
            PermissionType.Templates, permissionValue)
        {
        }

        public bool CanReadTemplates => (PermissionValue != ReadWritePermissionValue.Deny);

        /// <summary>
        /// Может редактировать шаблоны
        /// </summary>
        public bool CanEditTemplates => PermissionValue == ReadWritePermissionValue.ReadWrite;
    }
}
