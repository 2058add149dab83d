using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Интерфейс представляет сервис - способный отменять активности.
    /// </summary>
    public interface IHaveCancellableActivities
    {
        /// <summary>
        /// Отмена активностей перед переходом.
        /// </summary>
        Task CancelActivitiesAsync();
    }
}
