using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    //Должно быть 3 варианта на запрет/разрешение чтения/запрет разрешение чтения и записи
    public enum ReadWritePermissionValue
    {
        /// <summary>
        /// Deny is 0, so an unset value means no access. Values increase with the rights granted.
        /// </summary>
        [Description("NoAccess")]
        Deny = 0,
        [Description("Read")]
        Read = 1,
        [Description("ReadWrite")]
        ReadWrite = 2
    }
}
