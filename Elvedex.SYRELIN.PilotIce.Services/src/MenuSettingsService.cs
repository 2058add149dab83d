/*
 * Supplies the fixed icon names for the navigation menu entries, each as a dark grey normal icon
 * and a blue checked icon. The resources and tasks entries have no icons; reading their names
 * throws NotSupportedException.
 */
using System;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.PilotIce.Services
{
	public class MenuSettingsService : IMenuSettingsService
	{
		#region Implementation of IMenuSettingsService

		public string DashBoardIconName => "Dashboard_darkgrey";

		public string DashBoardCheckedIconName => "Dashboard_blue";

		public string PlanListIconName => "Plans_darkgrey";

		public string PlanListCheckedIconName => "Plans_blue";

		public string NavigationTemplatesIconName => "Template_darkgrey";

		public string NavigationTemplatesCheckedIconName => "Template_blue";

		public string NavigationArchiveIconName => "Archive_darkgrey";

		public string NavigationArchiveCheckedIconName => "Archive_blue";

		public string RecycleBinIconName => "TrashCan_darkgrey";

		public string RecycleBinCheckedIconName => "TrashCan_blue";

		/// <summary>
		/// These four getters throw on every read, so menu code must not ask for the resources or
		/// tasks icons.
		/// </summary>
		public string ResourcesIconName => throw new NotSupportedException();

		public string ResourcesCheckedIconName => throw new NotSupportedException();

		public string TasksIconName => throw new NotSupportedException();

		public string TasksCheckedIconName => throw new NotSupportedException();


		public string EffortAccauntingModuleIconName => "WAM_darkgrey";

		public string EffortAccauntingModuleCheckedIconName => "WAM_blue";

		public string ResourcesRolesIconName => "ResourcesRoles_darkgrey";

		public string ResourcesRolesCheckedIconName => "ResourcesRoles_blue";


	
		public string PermissionsRolesIconName => "PermissionsRoles_darkgrey";

		public string PermissionsRolesCheckedIconName => "PermissionsRoles_blue";
		#endregion
	}
}
