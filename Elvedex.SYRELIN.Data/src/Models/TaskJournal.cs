/*
 * Keeps a task's journal records together with its planned effort, real effort and completion
 * percent, and derives the last two from the records according to TaskReportType. Setting either
 * effort, directly or through its hours property, runs UpdateComplitePercent, which calls
 * GetTaskComplitePercent when planned effort is not zero. GetTaskRealEffort assigns
 * TaskRealEffort, so each call to it also refreshes the percent. In PercentReport mode the percent
 * comes from the records and real effort may be derived from it. In RealHoursReport mode real
 * effort is summed from the records and the percent is derived from real effort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Data.Models
{
    public class TaskJournal : ICloneable, IEquatable<TaskJournal>
    {
        public TaskJournal()
        {
            TaskJournalRecords = new List<TaskJournalRecord>();
            RemovedTaskJournalRecords = new List<TaskJournalRecord>();
        }

        public Id TaskId { get; set; }

        public List<TaskJournalRecord> TaskJournalRecords { get; set; }

        public List<TaskJournalRecord> RemovedTaskJournalRecords { get; set; }

        /// <summary>
        /// Варианты отчетов по выполнению работ
        /// </summary>
        [XmlIgnore]
        public TaskReportType TaskReportType { get; set; }

        /// <summary>
        /// Backing field; the setter below recomputes the completion percent whenever planned
        /// effort changes.
        /// </summary>
        private TimeSpan _taskPlannedEffort;
        [XmlIgnore]
        public TimeSpan TaskPlannedEffort
        {
            get => _taskPlannedEffort;
            set
            {
                _taskPlannedEffort = value;
                UpdateComplitePercent();
            }
        }

        [XmlIgnore]
        public double TaskPlannedEffortHours
        {
            get => TaskPlannedEffort.TotalHours;
            // Writes through TaskPlannedEffort, so the percent is recomputed here too.
            set { TaskPlannedEffort = TimeSpan.FromHours(value); }
        }

        [XmlIgnore]
        public double TaskComplitePercent { get; set; }

        /// <summary>
        /// Unlike the other effort properties this one is not XmlIgnore'd, so real effort is
        /// persisted as hours. During deserialization planned effort is still zero, so its setter
        /// leaves TaskComplitePercent unchanged.
        /// </summary>
        public double TaskRealEffortHours
        {
            get => TaskRealEffort.TotalHours;
            set { TaskRealEffort = TimeSpan.FromHours(value); }
        }

        private TimeSpan _taskRealEffort;
        [XmlIgnore]
        public TimeSpan TaskRealEffort
        {
            get => _taskRealEffort;
            set
            {
                _taskRealEffort = value;
                UpdateComplitePercent();
            }
        }

        /// <summary>
        /// Read only by GetTaskRealEffort. In PercentReport mode, true derives real effort from
        /// planned effort and percent instead of summing record hours.
        /// </summary>
        public bool AutocalcRealEffortAndProgress { get; set; }

        /// <summary>
        /// Определяет, равны ли записи графика исполнения с <see langword="this"/> другого лога графика исполнения.
        /// </summary>
        /// <param name="other">Другой лог графика исполнения</param>
        /// <returns></returns>
        public bool Equals(TaskJournal other)
        {
            // Compares only the record lists, in order, using TaskJournalRecord.Equals; efforts,
            // percent and report type play no part.
            return other != null && TaskJournalRecords.SequenceEqual(other.TaskJournalRecords);
        }

        /// <summary>
        /// Создает новый ежедневный график исполнения, копируя значения полей текущего.
        /// </summary>
        public object Clone()
        {
            // The initializer runs the effort setters, which may recompute the percent over the
            // still empty record list. TaskComplitePercent is assigned last so the copied value
            // wins.
            var ret =
                new TaskJournal
                {
                    TaskPlannedEffort = TaskPlannedEffort,
                    TaskReportType = TaskReportType,
                    TaskRealEffort = TaskRealEffort,
                    TaskComplitePercent = TaskComplitePercent
                };

            // Each record is cloned with TaskJournalRecord.Clone, so the two journals do not share
            // record objects.
            ret.TaskJournalRecords.AddRange(TaskJournalRecords.Select(rec => rec.Clone() as TaskJournalRecord));
            return ret;
        }

        /// <summary>
        /// Метод получения фактических трудозатрат в зависимости от выбранного варианта отчетности по выполнению работ
        /// </summary>
        public TimeSpan GetTaskRealEffort()
        {

            // Assigning TaskRealEffort below also runs UpdateComplitePercent. Example,
            // PercentReport with autocalc: 40 planned hours at 25 percent gives 10 hours. Example,
            // RealHoursReport: records of 6 and 4 hours with 20 planned give 10 hours and, through
            // the setter, 50 percent.
            switch (TaskReportType)
            {
                case TaskReportType.PercentReport:
                    TaskRealEffort = AutocalcRealEffortAndProgress
                        ? TimeSpan.FromHours(
                            TaskPlannedEffortHours * TaskComplitePercent / 100)
                        : TimeSpan.FromHours(
                            TaskJournalRecords.Sum(r => r.RealEffortHours));
                    break;
                case TaskReportType.RealHoursReport:
                    TaskRealEffort =
                        TimeSpan.FromHours(
                            TaskJournalRecords.Sum(r => r.RealEffortHours));
                    break;
                default:
                    {
                        throw new ArgumentException($@"{Resources.ArgumentExceptionUnknownType} {TaskReportType}");
                    }
            }

            return TaskRealEffort;
        }

        /// <summary>
        /// Метод получения процента выполнения задачи в зависимости от выбранного варианта отчетности по выполнению работ
        /// </summary>
        public double GetTaskComplitePercent()
        {
            switch (TaskReportType)
            {
                case TaskReportType.PercentReport:
                    // Records at zero percent or below are ignored, so an entry that logs only
                    // hours does not pull progress down.
                    var positiveJournalRecords = TaskJournalRecords.Where(rec => rec.ComplitePercent > 0.0).ToArray();

                    TaskJournalRecord result = null;
                    if (positiveJournalRecords.Length > 0)
                    {
                        // Progress comes from the positive records with the latest date, not from
                        // the overall maximum. Example: (day 1, 70), (day 5, 30), (day 5, 60)
                        // gives latest day 5 and result 60, not 70.
                        var maxDate = positiveJournalRecords.Max(rec => rec.RecordDate);

                        var journalRecordViewModels =
                            positiveJournalRecords.Where(rec => rec.RecordDate == maxDate).ToArray();

                        if (journalRecordViewModels.Any())
                        {
                            // Takes the first positive record in list order whose percent matches,
                            // within 0.0001, the highest percent on the latest date. Only its
                            // percent is used, so which matching record is picked does not change
                            // the outcome.
                            result = positiveJournalRecords.FirstOrDefault(rec =>
                                Math.Abs(rec.ComplitePercent -
                                         journalRecordViewModels.Max(r => r.ComplitePercent)) < 0.0001);
                        }
                        else
                        {
                            result = positiveJournalRecords.FirstOrDefault(rec => rec.RecordDate == maxDate);
                        }
                    }
                    else
                    {
                        // With no positive records the progress is zero.
                        TaskComplitePercent = GetCorrectedPercent(0.0);
                        break;
                    }

                    if (result != null)
                    {
                        TaskComplitePercent = GetCorrectedPercent(result.ComplitePercent);
                    }
                    else
                    {
                        TaskComplitePercent = GetCorrectedPercent(0.0);
                    }
                    break;
                case TaskReportType.RealHoursReport:
                    // A planned effort of about zero yields 0 instead of dividing by it. Example:
                    // 30 real hours over 20 planned is 150, capped to 100.
                    TaskComplitePercent = Math.Abs(TaskPlannedEffortHours) < 0.0001
                        ? 0.0
                        : GetCorrectedPercent(TaskRealEffort.TotalHours / TaskPlannedEffortHours * 100);
                    break;
                default:
                    {
                        throw new ArgumentException($@"{Resources.ArgumentExceptionUnknownType} {TaskReportType}");
                    }
            }

            return TaskComplitePercent;
        }

        /// <summary>
        /// Метод, корректирующий значение прогресса
        /// </summary>
        public static double GetCorrectedPercent(double sourcePercent) => sourcePercent > 100 ? 100 : sourcePercent;

        private void UpdateComplitePercent()
        {
            // With planned effort near zero the percent is left as it was, so setters fired during
            // deserialization or before planning do not overwrite it. An unhandled TaskReportType
            // makes this throw from inside an effort setter.
            if (Math.Abs(TaskPlannedEffortHours) > 0.001)
            {
                GetTaskComplitePercent();
            }
        }
    }
}
