/*
 * Lets a caller hand a Gantt WorkTimeSchedule to an implementing object.
 */
using MelleRa.GanttControls.HierarchicalModel;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Only a setter is declared; no way to read the schedule back.
    /// </summary>
    public interface IGanttScheduleSetter
    {
        /// <summary>
        /// Установить расписание
        /// </summary>
        /// <param name="schedule">Расписание</param>
        void SetGanttSchedule(WorkTimeSchedule schedule);
    }
}
