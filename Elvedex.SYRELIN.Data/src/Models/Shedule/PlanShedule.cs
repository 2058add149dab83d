/*
 * Computes a plan's working time for any date by layering overrides. The plan's own exception
 * schedule is checked first, then the company-wide one, then either the default plan's working
 * days or this plan's own. The lazily created Schedule wraps CalculateWorkingTime, so effort
 * queries made through it follow the same chain. The class also carries per-resource schedules
 * looked up by ResourceId, and supplies deep cloning plus value equality over its settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Settings;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    public class PlanShedule : ISchedule, ICloneable
    {
        #region Constructors

        public PlanShedule()
        {
            ResourceShedules = new List<ResourcePlanShedule>();
            WorkingDays = new List<WorkingDay>();
        }
        #endregion

        #region Properties

        [XmlArray("WorkingDaysForSave")]
        public List<WorkingDay> WorkingDays { get; set; }
        public List<ResourcePlanShedule> ResourceShedules { get; set; }
        public bool UseResourcesPool { get; set; }

        public bool IsDefaultShedule
        {
            get { return _isDefaultShedule; }
            set { _isDefaultShedule = value; }
        }

        /// <summary>
        /// Created once on first access and then reused; the delegate reads the plan's properties
        /// only when it is invoked.
        /// </summary>
        public WorkTimeSchedule Schedule
        {
            get
            {
                return _workTimeSchedule ??
                       (_workTimeSchedule = new WorkTimeSchedule("Plan", date => CalculateWorkingTime(date)));
            }
        }

        public ExceptionSchedule ExceptionSchedule { get; set; }

        #endregion

        #region Fields

        WorkTimeSchedule _workTimeSchedule;
        private bool _isDefaultShedule = true;
        private readonly Dictionary<DateTime, TimePeriodCollection> _datesTimes = new Dictionary<DateTime, TimePeriodCollection>();
        private readonly object _datesTimesLocker = new object();

        #endregion

        #region Public methods

        public TimePeriod CalculateWorkingTime(DateTime date)
        {
            //RU: суммируем рабочие дни
            return CalcWorkingTimeInternal(date);
        }

        /// <summary>
        /// Order matters: a plan exception hides a company exception for the same day, and either
        /// one hides the weekly pattern. When IsDefaultShedule is true, the plan's own WorkingDays
        /// are ignored entirely in favour of GlobalSettings.DefaultPlanShedule.
        /// </summary>
        private TimePeriod CalcWorkingTimeInternal(DateTime date)
        {
            TimePeriod exceptionPeriods;
            if (ExceptionScheduleExtensions.HasExceptionEx(this.ExceptionSchedule, date, out exceptionPeriods))
            {
                return exceptionPeriods;
            }

            if (GlobalSettings.CompanyExceptionSchedule.HasExceptionEx(date, out exceptionPeriods))
            {
                return exceptionPeriods;
            }

            if (IsDefaultShedule)
            {
                return TimePeriodExtension.CreateAdjustedTimePeriods(GlobalSettings.DefaultPlanShedule.WorkingDays, date);
            }

            return TimePeriodExtension.CreateAdjustedTimePeriods(WorkingDays, date);
        }

        public object Clone()
        {
            // WorkingDays, ResourceShedules and ExceptionSchedule are copied element by element; a
            // null list or schedule stays null in the clone.
            var clone = new PlanShedule
            {
                UseResourcesPool = UseResourcesPool,
                IsDefaultShedule = IsDefaultShedule,
                WorkingDays = WorkingDays.CloneSequence(),
                ExceptionSchedule = ExceptionSchedule != null ? ExceptionSchedule.GetCopy() : null,
                ResourceShedules = ResourceShedules.CloneSequence()
            };

            return clone;


        }

        public ResourcePlanShedule GetResoursePlanSchedule(Resource resource)
        {
            // A null resource yields null rather than an exception.
            if (resource != null)
            {
                return GetResoursePlanSchedule(resource.ResourceId);
            }

            return null;
        }

        public ResourcePlanShedule GetResoursePlanSchedule(ResourceId resourceId)
        {
            ResourcePlanShedule result = null;
            if (ResourceShedules != null)
            {
                // Returns the first schedule whose ResourceId equals the argument, or null when
                // none does or when the list is null.
                result = ResourceShedules.FirstOrDefault(rs => rs.ResourceId.Equals(resourceId));
            }
            return result;
        }

        public void InitCacheDates()
        {
            //
            // RU: костыль который забивает кеш диапазона в +- 3 года
            //
            Schedule.GetEffort(DateTime.Today.Subtract(TimeSpan.FromDays(365*3)), DateTime.Today.Add(TimeSpan.FromDays(365*3)), null);
        }

        public override bool Equals(object obj)
        {
            var another = obj as PlanShedule;
            if (another == null) return false;

            if (ReferenceEquals(this, another)) return true;
            if (IsDefaultShedule != another.IsDefaultShedule) return false;

            // Static object.Equals handles a null ExceptionSchedule on either side before
            // delegating to ExceptionSchedule.Equals.
            if (!Equals(ExceptionSchedule, another.ExceptionSchedule)) return false;

            if (!ResourceShedules.SequenceEqual(another.ResourceShedules)) return false;
            if (!WorkingDays.SequenceEqual(another.WorkingDays)) return false;
            if (UseResourcesPool != another.UseResourcesPool) return false;


            return true;
        }

        public override int GetHashCode()
        {
            var exceptionScheduleHashCode = ExceptionSchedule != null ? ExceptionSchedule.GetHashCode() : 0;
            var resourceScheduleHashCode = ResourceShedules != null ? ResourceShedules.Aggregate(1, (hash, resourceShedule) => hash ^ resourceShedule.GetHashCode()) : 0;
            var workingDaysHashCode = WorkingDays.Aggregate(1, (hash, workingDay) => hash ^ workingDay.GetHashCode());

            // UseResourcesPool is compared in Equals but left out of the hash; objects that
            // compare equal still hash the same.
            return IsDefaultShedule.GetHashCode() ^
                   exceptionScheduleHashCode ^
                   resourceScheduleHashCode ^
                   workingDaysHashCode;
        }
        #endregion

    }
}
