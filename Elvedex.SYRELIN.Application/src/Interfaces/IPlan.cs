using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// План.
    /// </summary>
    public interface IPlan : IShortPlan, IBaseDataHolder
    {
        /// <summary>
        /// Задачи.
        /// </summary>
        ObservableCollection<WorkViewModel> TaskItems { get; }

        /// <summary>
        /// Получить задачи.
        /// </summary>
        /// <returns>Задачи.</returns>
        Task<ObservableCollection<WorkViewModel>> GetTaskItemsAsync();
    }
}
