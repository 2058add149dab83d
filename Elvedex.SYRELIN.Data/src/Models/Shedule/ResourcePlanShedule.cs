/*
 * Describes how one resource works inside a plan, in one of two modes: its own weekly WorkingDays
 * with exceptions, or a percentage of another schedule's daily hours.
 * CalculateWorkingTimeByOutherSchedule picks the path by Mode and delegates to
 * CalculateWorkingTime in Working mode. ResourceIdString exposes the ResourceId for XML
 * serialization. Clone, Equals and GetHashCode give the value semantics that PlanShedule relies on
 * when it copies or compares its list of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    public class ResourcePlanShedule : ISchedule, ICloneable
    {
        #region Constructors

        public ResourcePlanShedule() { }

        /// <summary>
        ///     Расчет рабочего времени для плана по WorkingDay
        /// </summary>
        /// <param name="workingDays"></param>
        public ResourcePlanShedule(List<WorkingDay> workingDays)
            : this()
        {
            // Rejects null so the instance always starts with a WorkingDays list; the list is kept
            // by reference, not copied.
            if (workingDays == null) throw new ArgumentNullException("workingDays");

            WorkingDays = workingDays;
        }
        #endregion

        [XmlIgnore]
        public ResourceId ResourceId { get; set; }

        [XmlElement("ResourceId")]
        public string ResourceIdString
        {
            get { return ResourceId.Serialize(); }
            set
            {
                // Empty or null text from XML resets ResourceId to its default instead of
                // attempting deserialization.
                if (string.IsNullOrEmpty(value))
                {
                    ResourceId = default(ResourceId);
                    return;
                }
                ResourceId = Data.Models.ResourceId.Deserialize(value);
            }
        }

        public SheduleMode Mode { get; set; }

        public double WageRate { get; set; }

        public double LoadPercent { get; set; }

        /// <summary>
        ///     Если значение == false - то ресурс использует календарь организации
        /// </summary>
        public bool IsCustomSchedule { get; set; }

        public bool IsCustomWageRate { get; set; }

        public List<WorkingDay> WorkingDays { get; set; }

        public WorkTimeSchedule Schedule
        {
            get
            {
                // A new WorkTimeSchedule is built on every access, so nothing it holds is shared
                // between calls.
                return new WorkTimeSchedule("ResourcePlan", date => CalculateWorkingTime(date));
            }
        }

        public ExceptionSchedule ExceptionSchedule { get; set; }

        /// <summary>
        /// Only this schedule's own exceptions override the weekly pattern; unlike PlanShedule, no
        /// company-wide exception schedule is consulted here.
        /// </summary>
        public TimePeriod CalculateWorkingTime(DateTime date)
        {

            TimePeriod exceptionPeriods;
            if (ExceptionScheduleExtensions.HasExceptionEx(this.ExceptionSchedule, date, out exceptionPeriods))
            {
                return exceptionPeriods;
            }

            //RU: суммируем рабочие дни
            exceptionPeriods = TimePeriodExtension.CreateAdjustedTimePeriods(WorkingDays, date);
            return exceptionPeriods;
        }

        public TimePeriod CalculateWorkingTimeByOutherSchedule(DateTime date, ISchedule outherSchedule)
        {
            switch (Mode)
            {
                case SheduleMode.Working:
                    return CalculateWorkingTime(date);
                case SheduleMode.LoadPercent:
                    // LoadPercent mode needs a reference schedule to scale, so a null one is
                    // rejected rather than treated as zero hours.
                    if (outherSchedule == null) throw new ArgumentNullException("outherSchedule", "outherSchedule can't be null, if Mode == SheduleMode.LoadPercent!");

                    // Worked example: if the other schedule gives an 8-hour day and LoadPercent is
                    // 50, workingHours is 8 * 0.5 = 4, and those 4 hours are laid out on date. A
                    // LoadPercent above 100 yields more hours than the reference day.
                    var fullWorkingPeriods = outherSchedule.CalculateWorkingTime(date);

                    //RU: Фигачим график так, чтобы рабочее время дня равнялось продолжительности фулл дня * (процент загрузки/100)
                    var workingHours = fullWorkingPeriods.Duration.TotalHours * (LoadPercent / 100.0);

                    //RU: суммируем рабочие дни
                    return TimePeriodExtension.CreateAdjustedTimePeriods(date, workingHours);
                default:
                    // Any Mode other than the two handled values ends here with an exception.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object Clone()
        {
            // ResourceId is assigned directly, while WorkingDays and ExceptionSchedule are copied
            // item by item below; a null source leaves the clone's property null.
            var clone = new ResourcePlanShedule
            {
                ResourceId = ResourceId,
                Mode = Mode,
                LoadPercent = LoadPercent,
                WageRate = WageRate,
                IsCustomSchedule = IsCustomSchedule,
                IsCustomWageRate = IsCustomWageRate
            };

            if (WorkingDays != null)
            {
                clone.WorkingDays = new List<WorkingDay>();
                foreach (var temporaryPeriod in WorkingDays)
                {
                    clone.WorkingDays.Add((WorkingDay) temporaryPeriod.Clone());
                }
            }

            if (ExceptionSchedule != null)
            {
                clone.ExceptionSchedule = ExceptionSchedule.GetCopy();
            }

            return clone;
        }

        public ResourcePlanShedule GetCopy()
        {
            return (ResourcePlanShedule) Clone();
        }

        public override bool Equals(object obj)
        {
            var another = obj as ResourcePlanShedule;
            if (another == null) return false;

            if (ReferenceEquals(this, another)) return true;

            // obj has already been checked to be a ResourcePlanShedule, so the cast selects the
            // protected overload below.
            return Equals((ResourcePlanShedule) obj);
        }

        protected bool Equals(ResourcePlanShedule other)
        {
            // Only Mode, LoadPercent, ResourceId, WorkingDays and ExceptionSchedule take part;
            // WageRate and the two custom flags are ignored, and LoadPercent values within 1e-9 of
            // each other count as equal.
            if (Mode != other.Mode || Math.Abs(LoadPercent - other.LoadPercent) > 0.000000001) return false;
            if (!Equals(ResourceId, other.ResourceId)) return false;

            if (WorkingDays != null && other.WorkingDays != null)
            {
                if (!WorkingDays.SequenceEqual(other.WorkingDays)) return false;
            }
            else if (WorkingDays != null || other.WorkingDays != null)
            {
                return false;
            }

            if (!Equals(ExceptionSchedule, other.ExceptionSchedule)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Built from the same members that Equals compares, with WorkingDays and
            // ExceptionSchedule mixed in only when they are present.
            var hashCode = Mode.GetHashCode() ^
                           LoadPercent.GetHashCode() ^
                           ResourceId.GetHashCode();

            if (WorkingDays != null)
            {
                hashCode = hashCode ^ WorkingDays.Aggregate(1, (hash, workingDay) => hash ^ workingDay.GetHashCode());
            }

            if (ExceptionSchedule != null)
            {
                hashCode = hashCode ^ ExceptionSchedule.GetHashCode();
            }

            return hashCode;
        }
    }

    public static class ResourcePlanSheduleExtensions
    {
        public static List<ResourcePlanShedule> CloneSequence(this IEnumerable<ResourcePlanShedule> sourceSchedules)
        {
            // Null input gives null; otherwise each schedule is deep-copied through GetCopy into a
            // new list.
            if (sourceSchedules == null) return null;

            return sourceSchedules.Select(sourceSchedule => (sourceSchedule.GetCopy())).ToList();
        }
    }
}
