/*
 * Wraps a ReadWritePermission model for binding: the permission type is read from the model, and
 * setting a different value replaces the model with one built by PermissionUtils.CreatePermission.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models.Permissions;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
	public class ReadWritePermissionViewModel : BaseViewModel, IPermissionViewModel
	{
		static ReadWritePermissionViewModel()
		{
			// Computed once for the type and shared by every instance as the list of choices for
			// PermissionValue.
			AvailableValues = PermissionUtils.GetAvailableReadWriteValues();
		}

		public ReadWritePermissionViewModel(ReadWritePermission model)
		{
			Model = model;
		}

		static public IEnumerable<ReadWritePermissionValue> AvailableValues { get; }

		public PermissionType PermissionType => Model.PermissionType;

		public ReadWritePermission Model { get; private set; }

		public ReadWritePermissionValue PermissionValue
		{
			get => Model.PermissionValue;
			set
			{
				if (PermissionValue == value)
					return;
				Model = PermissionUtils.CreatePermission(PermissionType, value);
				OnPropertyChanged(nameof(PermissionValue));
			}
		}
	}
}
