/*
 * Base for dashboard panels that keeps the chosen period type and the bounds of that period, and
 * notifies about changes to both. SetTimePeriod stores the type first, then dispatches to one
 * virtual setter per type. Each setter assigns TimePeriod from the matching SyrelinTimePeriod
 * factory, and heirs override a setter to supply their own bounds. Consumers read TimePeriod and
 * TimePeriodType after calling it.
 */
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// Панель рабочего стола: хранит выбранный тип периода и границы текущего периода этого типа.
    /// Наследники могут задать свои границы для каждого типа периода.
    /// </summary>
    public abstract class DashBoardItem : BaseViewModel
    {
        /// <summary>
        /// Starts as the none period, so TimePeriod is not null before the first SetTimePeriod
        /// call; TimePeriodType has no initializer and starts at its enum default.
        /// </summary>
        private SyrelinTimePeriod _timePeriod = SyrelinTimePeriod.GetNoneTimePeriod();

        /// <summary>
        /// Тип выбранного периода
        /// </summary>
        public TimePeriodType TimePeriodType { get; private set; }

        /// <summary>
        /// Границы выбранного периода
        /// </summary>
        public SyrelinTimePeriod TimePeriod
        {
            get { return _timePeriod; }
            protected set
            {
                _timePeriod = value;
                OnPropertyChanged(nameof(TimePeriod));
            }
        }

        /// <summary>
        /// Задаёт тип периода и пересчитывает его границы
        /// </summary>
        public void SetTimePeriod(TimePeriodType timePeriodType)
        {
            // The type is stored before the setter runs, so an overriding setter can already read
            // TimePeriodType; the type's notification is raised only after TimePeriod's.
            TimePeriodType = timePeriodType;
            switch (timePeriodType)
            {
                case TimePeriodType.Week:
                    SetWeekTimePeriod();
                    break;
                case TimePeriodType.Month:
                    SetMonthTimePeriod();
                    break;
                case TimePeriodType.Quarter:
                    SetQuarterTimePeriod();
                    break;
                case TimePeriodType.Year:
                    SetYearTimePeriod();
                    break;
                // Any other value, None included, falls back to the none period.
                default:
                    SetNoneTimePeriod();
                    break;
            }
            OnPropertyChanged(nameof(TimePeriodType));
        }

        #region Текущие рамки периода

        protected virtual void SetNoneTimePeriod()
        {
            TimePeriod = SyrelinTimePeriod.GetNoneTimePeriod();
        }

        protected virtual void SetWeekTimePeriod()
        {
            TimePeriod = SyrelinTimePeriod.GetWeekTimePeriod();
        }

        protected virtual void SetMonthTimePeriod()
        {
            TimePeriod = SyrelinTimePeriod.GetMonthTimePeriod();
        }

        protected virtual void SetQuarterTimePeriod()
        {
            TimePeriod = SyrelinTimePeriod.GetQuarterTimePeriod();
        }

        protected virtual void SetYearTimePeriod()
        {
            TimePeriod = SyrelinTimePeriod.GetYearTimePeriod();
        }

        #endregion
    }
}
