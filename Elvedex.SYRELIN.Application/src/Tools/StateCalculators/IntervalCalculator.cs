using System;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Tools.StateCalculators
{
    /// <summary>
    /// Проверки попадания объектов в интервал времени. Сравниваются даты без времени, обе границы
    /// периода включаются; объект попадает в период, если его интервал пересекается с периодом.
    /// </summary>
    public class IntervalCalculator : IIntervalCalculator
    {
        private static readonly IntervalCalculator _instanse = new IntervalCalculator();

        private IntervalCalculator()
        {
        }

        public static IntervalCalculator Instanse => _instanse;

        public bool IsInTimeInterval(IDataHolder dataHolder, SyrelinTimePeriod period)
        {
            return dataHolder.StartTime.Date <= period.EndDate.Date &&
                   dataHolder.EndTime.Date >= period.BeginDate.Date;
        }

        /// <summary>
        /// An object without a base start or base end is in no interval.
        /// </summary>
        public bool IsInTimeInterval(IBaseDataHolder dataHolder, SyrelinTimePeriod period)
        {
            if (dataHolder.BaseStartTime == null || dataHolder.BaseEndTime == null)
            {
                return false;
            }

            return dataHolder.BaseStartTime.Value.Date <= period.EndDate.Date &&
                   dataHolder.BaseEndTime.Value.Date >= period.BeginDate.Date;
        }

        public bool IsInTimeInterval(DateTime sourceDate, SyrelinTimePeriod period)
        {
            return sourceDate.Date >= period.BeginDate.Date && sourceDate.Date <= period.EndDate.Date;
        }

        /// <summary>
        /// Like IsInTimeInterval, but the period's begin bound is not included: an object that ends
        /// exactly at the start of the period (e.g. at midnight of its first day) is outside it.
        /// </summary>
        public bool IsInTimeIntervalWithoutBounds(IDataHolder dataHolder, SyrelinTimePeriod period)
        {
            return dataHolder.StartTime.Date <= period.EndDate.Date &&
                   dataHolder.EndTime > period.BeginDate;
        }
    }
}
