using Elvedex.SYRELIN.Data.Models.Permissions;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
    /// <summary>
    /// Интерфейс-маркер.
    /// </summary>
    public interface IPermissionViewModel
    {
        /// <summary>
        /// Тип права к объекту.
        /// </summary>
        PermissionType PermissionType { get; }
    }
}
