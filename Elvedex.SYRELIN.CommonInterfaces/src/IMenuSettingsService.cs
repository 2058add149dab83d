/*
 * Supplies the icon names for the navigation menu. Each of the ten entries, from dashboard to
 * permission roles, has a plain name and a Checked name.
 */
namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Сервис, предоставляющий имена иконок меню
    /// </summary>
    public interface IMenuSettingsService
    {
        /// <summary>
        /// Pairs with DashBoardCheckedIconName. A new menu entry needs both properties, and every
        /// implementation must then supply both.
        /// </summary>
        string DashBoardIconName { get; }

        string DashBoardCheckedIconName { get; }

        string PlanListIconName { get; }

        string PlanListCheckedIconName { get; }

        string NavigationTemplatesIconName { get; }

        string NavigationTemplatesCheckedIconName { get; }

        string NavigationArchiveIconName { get; }

        string NavigationArchiveCheckedIconName { get; }

        string RecycleBinIconName { get; }

        string RecycleBinCheckedIconName { get; }

        string ResourcesIconName { get; }

        string ResourcesCheckedIconName { get; }

        string TasksIconName { get; }

        string TasksCheckedIconName { get; }

        string EffortAccauntingModuleIconName { get; }

        string EffortAccauntingModuleCheckedIconName { get; }

        string ResourcesRolesIconName { get; }

        string ResourcesRolesCheckedIconName { get; }

        string PermissionsRolesIconName { get; }

        string PermissionsRolesCheckedIconName { get; }
    }
}
