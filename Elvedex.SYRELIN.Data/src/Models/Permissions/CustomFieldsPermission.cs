using Elvedex.SYRELIN.Data.Models.Permissions;


namespace Elvedex.SYRELIN.Data.Models.Permissions
{
	/// <summary>
	/// Разрешение на работу с пользовательскими полями
	/// </summary>
	public class CustomFieldsPermission : ReadWritePermission
	{
		/// <summary>
		/// The parameterless constructor defaults to Deny.
		/// </summary>
		public CustomFieldsPermission() : this(ReadWritePermissionValue.Deny)
		{
		}

		public CustomFieldsPermission(ReadWritePermissionValue permissionValue)
			: base(PermissionType.CustomFields, permissionValue)
		{
		}

		/// <summary>
		/// Both flags are constant false and ignore PermissionValue, so
		/// SetCustomFieldPermissionForImport always clears custom fields.
		/// </summary>
		public bool CanReadCustomFields => false;

		/// <summary>
		/// Может редактировать пользовательские поля
		/// </summary>
		public bool CanEditCustomFields => false;
	}
}
