using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Data.Extensions;
using Elvedex.SYRELIN.Data.Settings;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    public class ResourceShedule : ISchedule, ICloneable
    {
        public Guid Id { get; set; }
        [XmlIgnore]
        public ResourceId ResourceId
        {
            get;
            set; 
        }
        [XmlElement("ResourceId")]
        public string ResourceIdString
        {
            get { return ResourceId.Serialize(); }
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                ResourceId = Data.Models.ResourceId.Deserialize(value);
            }
        }
        public string Name { get; set; }

        public List<WorkingDay> WorkTime
        {
            get { return _workTime; }
            set { _workTime = value; }
        }
        /// <summary>
        /// Throws if WorkTime is null. True when at least one weekday has positive hours.
        /// </summary>
        public bool IsWorkTimeValid { get { return WorkTime.Any(wd => wd.WorkTime > 0); } }
        public bool IsBaseCalendar {get;set;}

        public ChiefSettings ChiefSettings { get; set; }
        /// <summary>
        /// Действительная ставка
        /// </summary>
        public double WageRate { get; set; }
        /// <summary>
        /// Если значение == false - то ресурс использует календарь из пула
        /// </summary>
        public bool IsIndividualCalendar { get; set; }
        public bool InPool {
            get { return _inPool; }
            set { _inPool = value; }
        }

        public ExceptionSchedule ParentExceptionSchedule { get; set; }
        public List<TemporaryPeriod> TemporaryWorkTime
        {
            get { return _temporaryWorkTime; }
            set { _temporaryWorkTime = value; }
        }


        [XmlIgnore]
        public WorkTimeSchedule Schedule{
            get
            {
                return _schedule ??
                       (_schedule = new WorkTimeSchedule("Resource", date => CalculateWorkingTime(date)));
            }
        }

        public ExceptionSchedule ExceptionSchedule { get; set; }

        public void ClearCache()
        {
            // The lock is taken on the dictionary itself, the same object CalculateWorkingTime
            // locks, so clearing and lookups do not interleave.
            lock (_dateHoursDictionary)
            {
                _dateHoursDictionary?.Clear();
            }
        }

        /// <summary>
        /// Results are cached per exact DateTime key, time of day included, so the same day asked
        /// at two different times is computed and stored twice. The cache is never invalidated
        /// automatically: after WorkTime or any exception schedule changes, ClearCache must be
        /// called or stale values are returned.
        /// </summary>
        public TimePeriod CalculateWorkingTime(DateTime date)
        {
            //RU: возможно эта конструкция приводила к некорректной работе кода, в ситуации 
            //    когда в дне ресурса врменное изменение в начале дня. в этом случае в словарь
            //    выгружзался объект с тем же хеш кодом как у объекта который должен был 
            //    находиться в инетервале указанном в DateTime.

            TimePeriod existingItem, newItem;
            lock (_dateHoursDictionary)
            {
                if (!_dateHoursDictionary.TryGetValue(date, out existingItem))
                {
                    _dateHoursDictionary[date] = newItem=CalcWorkingTimeInternal(date);
                }
                else
                {
                    newItem = existingItem;
                }
            }
            return newItem;
        }

        /// <summary>
        /// Precedence for a day: the resource's own exceptions, then the parent calendar's
        /// exceptions, then the company exceptions, then the weekly WorkTime. The first match wins,
        /// even one with zero hours.
        /// </summary>
        private TimePeriod CalcWorkingTimeInternal(DateTime date)
        {
            TimePeriod periods;

            //RU: исключения ресурсу
            
            if (HasException(date, out periods)) {
                return periods;

            }

            //RU: исключения календаря родителя
            if (ParentHasException(date, out periods))
            {
                return periods;
            }

            //RU: исключения календарю организации
            if (GlobalSettings.CompanyExceptionSchedule.HasException(date, out periods))
            {
                return periods;
            }

            //RU: суммируем рабочие дни
            periods = TimePeriodExtension.CreateAdjustedTimePeriods(WorkTime, date);
            
            return periods;
        }

        /// <summary>
        ///     Подсчитывает количество рабочих часов в сутках (с учетом исключений)
        /// </summary>
        /// <param name="date">Интересующая дата</param>
        /// <param name="periodCollection">В эту коллекцию будут помещены все рабочие отрезки схемы</param>
        /// <returns>TRUE - в этот день с учетом исключений у костанта есть рабочее время</returns>
        public bool HasException(DateTime date, out TimePeriod periodCollection)
        {
            return ExceptionScheduleExtensions.HasExceptionEx(this.ExceptionSchedule, date, out periodCollection);
        }

        public bool ParentHasException(DateTime date, out TimePeriod periodCollection)
        {
            return ExceptionScheduleExtensions.HasExceptionEx(this.ParentExceptionSchedule, date, out periodCollection);
        }

        [NotNull]
        public static ResourceShedule GetDefault()
        {
            var shedule = new ResourceShedule();
            shedule.InitWorkTime();
            return shedule;
        }

        /// <summary>
        /// Replaces WorkTime only when it is null or empty. An existing list is kept even if every
        /// day has zero hours.
        /// </summary>
        public void InitWorkTime()
        {
            if (WorkTime == null || WorkTime.Count == 0)
            {
                WorkTime = WorkingDay.CreateDefaultWorkingWeek();
            }
        }

        public object Clone()
        {
            return DataCloner.GetDeepCopy(this);
        }

        private List<WorkingDay> _workTime = new List<WorkingDay>();
        private List<TemporaryPeriod> _temporaryWorkTime = new List<TemporaryPeriod>();
        private readonly Dictionary<DateTime, TimePeriod> _dateHoursDictionary = new Dictionary<DateTime, TimePeriod>();

        private WorkTimeSchedule _schedule;

        private bool _inPool = true;
    }
}
