using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Предоставляет функции для проверки состояния плана.
    /// </summary>
    public interface IPlanStateCalculator
    {
        /// <summary>
        /// Проверяет, план запланирован.
        /// </summary>
        /// <param name="plan">Расчитываемый план.</param>
        /// <returns><see langword="true" />, план запланирован; в противном случае <see langword="false" />.</returns>
        bool IsPlannedPlan(IShortPlan plan);

        /// <summary>
        /// Проверяет, план просрочен на старте.
        /// </summary>
        /// <param name="plan">Расчитываемый план.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, план просрочен на старте; в противном случае <see langword="false" />.</returns>
        bool IsOutdatedBeginPlan(IShortPlan plan, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, план запущен.
        /// </summary>
        /// <param name="plan">Расчитываемый план.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, план запущен; в противном случае <see langword="false" />.</returns>
        bool IsStartedPlan(IShortPlan plan, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, план просрочен на финише.
        /// </summary>
        /// <param name="plan">Расчитываемый план.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, план просрочен на финише; в противном случае <see langword="false" />.</returns>
        bool IsOutdatedEndPlan(IPlan plan, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, план выполнен.
        /// </summary>
        /// <param name="plan">Расчитываемый план.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, план выполнен; в противном случае <see langword="false" />.</returns>
        bool IsCompletedPlan(IPlan plan, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, план закрыт.
        /// </summary>
        /// <param name="plan">Расчитываемый план.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, план закрыт; в противном случае <see langword="false" />.</returns>
        bool IsFinishedPlan(IShortPlan plan, SyrelinTimePeriod period);

        /// <summary>
        /// Получает текущее состояние(по фильтрам) выбранного плана.
        /// </summary>
        /// <param name="plan">Выбранный план.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns>Текущее состояние(по фильтрам) выбранного плана.</returns>
        FilteredPlanState GetFilteredPlanState(IPlan plan, SyrelinTimePeriod period);
    }
}
