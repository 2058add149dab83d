using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Сервис для открытия диалоговых окон
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Открывает диалог выбора проекта.
        /// </summary>
        /// <param name="selectedId">Идентификатор выделенного элемента.</param>
        /// <returns>Выбранный пользователем объект.</returns>
        ITreeItem OpenProjectDialog(Id? selectedId);

        /// <summary>
        /// Открывает диалог выбора задачи.
        /// </summary>
        /// <param name="resource">Ресурс.</param>
        /// <returns>Выбранная пользователем задача.</returns>
        Task<TaskInfo> OpenTaskDialogAsync(Resource resource);
    }
}
