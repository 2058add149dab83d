/*
 * Binary permission value: denied as 0 or granted as 1.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    public enum AccessDenyPermissionValue
    {
        [Description("NoAccess")]
        Deny = 0,
        [Description("Access")]
        Access = 1
    }
}
