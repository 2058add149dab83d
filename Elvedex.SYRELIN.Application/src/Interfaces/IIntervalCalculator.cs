using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Предоставляет функции для расчета по промежутку времени.
    /// </summary>
    public interface IIntervalCalculator
    {
        /// <summary>
        /// Проверяет, попадает ли объект в интервал времени.
        /// </summary>
        /// <param name="dataHolder">Расчитываемый объект.</param>
        /// <param name="period">Интервал.</param>
        /// <returns><see langword="true" />, объект попал в интервал; в противном случае <see langword="false" />.</returns>
        bool IsInTimeInterval(IDataHolder dataHolder, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, попадает ли объект в интервал времени.
        /// </summary>
        /// <param name="dataHolder">Расчитываемый объект.</param>
        /// <param name="period">Интервал.</param>
        /// <returns><see langword="true" />, объект попал в интервал; в противном случае <see langword="false" />.</returns>
        bool IsInTimeInterval(IBaseDataHolder dataHolder, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, попадает ли время в интервал.
        /// </summary>
        /// <param name="sourceDate">Расчитываемый объект.</param>
        /// <param name="period">Интервал.</param>
        /// <returns><see langword="true" />, время попало в интервал; в противном случае <see langword="false" />.</returns>
        bool IsInTimeInterval(System.DateTime sourceDate, SyrelinTimePeriod period);
    }
}
