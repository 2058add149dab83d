namespace Elvedex.SYRELIN.Application.ViewModel.UserRights
{
    /// <summary>
    /// Объект, управляемый доступом.
    /// </summary>
    public interface IAccessControlled
    {
        /// <summary>
        /// Можно модифицировать.
        /// </summary>
        bool CanBeModified { get; }
    }
}
