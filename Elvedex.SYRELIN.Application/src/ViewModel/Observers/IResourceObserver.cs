using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.Observers
{
    /// <summary>
    /// Оповоещатель ресурса
    /// </summary>
    internal interface IResourceObserver
    {
        /// <summary>
        /// Оповещать
        /// </summary>
        /// <param name="w">Задача</param>
        /// <param name="added">Признак включения/исключения из календаря ресурсов</param>
        /// <param name="i">ИД ресурса</param>
        /// <param name="use">Использование ресурса в задаче</param>
        void Observe(WorkViewModel w, bool added, ResourceId i, decimal use);
    }
}
