using System;
using System.ComponentModel;
using Elvedex.SYRELIN.Common.Extensions;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Отрезок времени
    /// </summary>
    public class SyrelinTimePeriod
    {
        public SyrelinTimePeriod(DateTime beginDate, DateTime endDate)
        {
            BeginDate = beginDate;
            EndDate = endDate;
        }

        public SyrelinTimePeriod(DateTime beginDate, DateTime endDate, TimePeriodType type)
        {
            BeginDate = beginDate;
            EndDate = endDate;
            PeriodType = type;
        }

        /// <summary>
        /// Builds the current period of the given type relative to today.
        /// </summary>
        public static SyrelinTimePeriod GetPeriodFromType(TimePeriodType period)
        {
            switch (period)
            {
                case TimePeriodType.None:
                    return GetNoneTimePeriod();
                case TimePeriodType.Week:
                    return GetWeekTimePeriod();
                case TimePeriodType.Month:
                    return GetMonthTimePeriod();
                case TimePeriodType.Quarter:
                    return GetQuarterTimePeriod();
                case TimePeriodType.Year:
                    return GetYearTimePeriod();
                default:
                    // Thrown for values outside the listed enum members.
                    throw new InvalidEnumArgumentException("wrong TimePeriod Type", (int) period,
                        typeof(TimePeriodType));
            }
        }

        /// <summary>
        /// Начальная дата периода
        /// </summary>
        public DateTime BeginDate { get; set; }
        /// <summary>
        /// Конечная дата периода
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Временной интервал (неделя, квартал и т.д.)
        /// </summary>
        public TimePeriodType PeriodType { get; set; }
        /// <summary>
        /// Количество дней во временном интервале
        /// </summary>
        public int DaysCount => (EndDate - BeginDate).Days;

        /// <summary>
        /// Временной интервал, в котором учитывается вся история
        /// </summary>
        /// <returns>Временной интервал с указанием всего времени</returns>
        public static SyrelinTimePeriod GetNoneTimePeriod()
        {
            // MinValue to MaxValue stands for the whole history.
            var beginDate = DateTime.MinValue;
            var endDate = DateTime.MaxValue;
            return new SyrelinTimePeriod(beginDate, endDate, TimePeriodType.None);
        }

        /// <summary>
        /// Метод, устанавливающий временной интервал - текущая неделя
        /// </summary>
        /// <returns>Временной интервал с указанием текущей недели</returns>
        public static SyrelinTimePeriod GetWeekTimePeriod()
        {
            // Both bounds are computed from today at midnight, so EndDate is the start of Sunday.
            var beginDate = DateTime.Today.GetMonday();
            var endDate = DateTime.Today.GetSunday();
            return new SyrelinTimePeriod(beginDate, endDate, TimePeriodType.Week);
        }

        /// <summary>
        /// Метод, устанавливающий временной интервал - текущий месяц
        /// </summary>
        /// <returns>Временной интервал с указанием текущего месяца</returns>
        public static SyrelinTimePeriod GetMonthTimePeriod()
        {
            var month = DateTime.Today.Month;
            var year = DateTime.Today.Year;
            var beginDate = new DateTime(year, month, 1);
            // Ends at midnight of the last day, e.g. February in a leap year ends on the 29th.
            var endDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            return new SyrelinTimePeriod(beginDate, endDate, TimePeriodType.Month);
        }

        /// <summary>
        /// Метод, устанавливающий временной интервал - текущий квартал
        /// </summary>
        /// <returns>Временной интервал с указанием текущего квартала</returns>
        public static SyrelinTimePeriod GetQuarterTimePeriod()
        {
            // Months 1-3 give quarter 1, 4-6 give 2; e.g. August gives quarter 3, starting on July
            // 1.
            var quarter = (DateTime.Today.Month - 1) / 3 + 1;
            var beginDate = new DateTime(DateTime.Today.Year, (quarter - 1) * 3 + 1, 1);
            // Last day of the quarter, e.g. July 1 plus three months minus one day is September
            // 30.
            var endDate = beginDate.AddMonths(3).AddDays(-1);
            return new SyrelinTimePeriod(beginDate, endDate, TimePeriodType.Quarter);
        }

        /// <summary>
        /// Метод, устанавливающий временной интервал - текущий год
        /// </summary>
        /// <returns>Временной интервал с указанием текущего года</returns>
        public static SyrelinTimePeriod GetYearTimePeriod()
        {
            return new SyrelinTimePeriod(DateTimeExtendion.GetCurrentYearStartDay(),
                DateTimeExtendion.GetCurrentYearEndDay(), TimePeriodType.Year);
        }

        public override string ToString()
        {
            return $"({BeginDate}, {EndDate})";
        }
    }
}
