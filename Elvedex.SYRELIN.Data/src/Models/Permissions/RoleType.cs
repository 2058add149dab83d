/*
 * Role kinds Regular, Default and Admin, numbered 0 to 2 by declaration order.
 */
namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    public enum RoleType
    {
        Regular,
        Default,
        Admin
    }
}
