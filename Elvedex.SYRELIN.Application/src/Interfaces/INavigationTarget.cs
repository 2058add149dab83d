using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Объект - цель навигации
    /// </summary>
    public interface INavigationTarget
    {
        /// <summary>
        /// Действие, выполняемое при навигации к странице
        /// </summary>
        Task OnNavigatedAsync();
    }
}
