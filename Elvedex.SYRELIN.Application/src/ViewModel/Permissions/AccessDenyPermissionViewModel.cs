/*
 * Wraps an AccessDenyPermission for binding. PermissionType is read from the wrapped model, and
 * setting PermissionValue swaps in a new permission built by PermissionUtils instead of changing
 * the old model, then raises a change notification.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models.Permissions;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
    public class AccessDenyPermissionViewModel : BaseViewModel, IPermissionViewModel
    {
        /// <summary>
        /// Runs once per type, so every instance shares one list of selectable values.
        /// </summary>
        static AccessDenyPermissionViewModel()
        {
            AvailableValues = PermissionUtils.GetAvailableAccessDenyValues();
        }
        
        public AccessDenyPermissionViewModel(AccessDenyPermission model)
        {
            Model = model;
        }
        
        public AccessDenyPermission Model { get; private set; }
        
        public static IEnumerable<AccessDenyPermissionValue> AvailableValues { get; }

        public PermissionType PermissionType
        {
            get { return Model.PermissionType; }
        }
        
        public AccessDenyPermissionValue PermissionValue
        {
            get
            {
                return Model.PermissionValue;
            }
            set
            {
                // Assigning the current value builds no new model and raises no notification.
                if (PermissionValue == value)
                {
                    return;
                }
                Model = PermissionUtils.CreatePermission(PermissionType, value);
                OnPropertyChanged(nameof(PermissionValue));
            }
        }
    }
}
