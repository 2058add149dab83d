/*
 * Work dictionary permission with a Read/Write value that defaults to Deny.
 * CanReadWorkDictionaryTasks is true for any value other than Deny and CanEditWorkDictionaryTasks
 * only for ReadWrite, so ReadWrite grants both.
 */
namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    /// <summary>
    /// Разрешение на работу со справочником работ
    /// </summary>
    public class WorkDictionaryPermission : ReadWritePermission
    {
        public WorkDictionaryPermission() : this(ReadWritePermissionValue.Deny)
        {
        }

        public WorkDictionaryPermission(ReadWritePermissionValue permissionValue) : base(
            PermissionType.WorkDictionary, permissionValue)
        {
        }

        public bool CanReadWorkDictionaryTasks => (PermissionValue != ReadWritePermissionValue.Deny);

        /// <summary>
        /// Может редактировать справочник работ
        /// </summary>
        public bool CanEditWorkDictionaryTasks => PermissionValue == ReadWritePermissionValue.ReadWrite;
    }
}
