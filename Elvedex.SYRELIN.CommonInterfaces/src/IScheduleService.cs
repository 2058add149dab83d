using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Reads and saves work schedules for all resources as one list.
    /// </summary>
    public interface IScheduleService
    {
        /// <summary>
        /// Получить графики работы ресурсов
        /// </summary>
        Task<List<ResourceShedule>> GetResourceWorkSchedulesAsync();

        /// <summary>
        /// Сохранить графики работы ресурсов
        /// </summary>
        /// <param name="schedules">графики работы</param>
        Task SaveResourceWorkSchedulesAsync(List<ResourceShedule> schedules);
    }
}
