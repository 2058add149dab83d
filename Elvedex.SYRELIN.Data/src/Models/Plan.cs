using Newtonsoft.Json;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Data.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    [Serializable]
    [DebuggerDisplay("Name={ProjectName};TaskCount={TaskItems.Count};Rights={UserRights.Count}")]
    [XmlRoot("plan")]
    public class Plan : IDisposable
    {
        Elvedex.SYRELIN.Data.Models.Shedule.PlanShedule _calendar;
        string _isAutoCalculate;
        PlanInfo _planInfo;
        public Plan()
        {
            TaskItems = new ObservableCollection<Work>();
            UserRights = new List<UserRight>();
            Payments = new List<Payment>();
            AcceptanceCertificates = new List<AcceptanceCertificate>();
            BasePlans = new ObservableCollection<BasePlan>();
            // Set through the property so RemeberInitialValues runs. It must exist before
            // deserialization, because the serializer writes SaveId and IsDeleted into this
            // instance.
            PlanInfo = new PlanInfo();
            PlanCustomFields = new ObservableCollection<PlanCustomField>();
            PlanStages = new PlanStages();
            // These defaults stand when the XML has no trp or areap attribute.
            TaskReportType = TaskReportType.RealHoursReport;
            AutocalcRealEffortAndProgress = true;
        }

        /// <summary>
        /// Идентификатор плана работ для идентификации в БД.
        /// </summary>
        [XmlAttribute("saveid")]
        public string SaveId
        {
            get { return PlanInfo.Id; }
            set { PlanInfo.Id = value; }
        }


        [XmlIgnore]
        public PlanState State
        {
            get { return PlanInfo.State; }
            set { PlanInfo.State = value; }
        }

        [XmlIgnore]
        public PlanState PreviousState
        {
            get { return PlanInfo.PreviousState; }
            set { PlanInfo.PreviousState = value; }
        }

        /// <summary>
        /// PlanInfo is ignored by both serializers, so plan data reaches XML and JSON only through
        /// the delegating properties below. Those without JsonIgnore, such as State, appear in JSON
        /// even though XML skips them. The setter accepts null because release sets it to null, and
        /// after that every delegating property throws.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public PlanInfo PlanInfo
        {
            get { return _planInfo; }
            set
            {
                _planInfo = value;
                _planInfo?.RemeberInitialValues();
            }
        }

        /// <summary>
        /// Коллекция задач
        /// </summary>
        [XmlArray("items")]
        [XmlArrayItem("w")]
        public ObservableCollection<Work> TaskItems { get; set; }

        [XmlArray("customfields")]
        [XmlArrayItem("fieldname")]
        public ObservableCollection<PlanCustomField> PlanCustomFields { get; set; }

        /// <summary>
        /// Получает или задает плановые затраты по плану. 
        /// </summary>
        [XmlIgnore]
        public double PlannedCost
        {
            get { return PlanInfo.PlannedCost; }
            set { PlanInfo.PlannedCost = value; }
        }
        [XmlIgnore]
        public double PaidCost
        {
            // A null or empty payment list gives 0. Otherwise the amounts are summed each time the
            // property is read.
            get { return Payments == null || !Payments.Any() ? 0 : Payments.Sum(payment => payment.Amount); }
        }

        /// <summary>
        /// Базовые трудозатраты по плану
        /// </summary>
        [XmlIgnore]
        public double BaseEffort
        {
            get { return PlanInfo.BaseEffort; }
            set { PlanInfo.BaseEffort = value; }
        }

        /// <summary>
        /// Получает или задает приоритет проекта.
        /// </summary>
        [XmlIgnore]
        public int Priority
        {
            get { return PlanInfo.Priority; }
            set { PlanInfo.Priority = value; }
        }


        /// <summary>
        /// Проект которому этот план принадлежит
        /// </summary>
        [XmlIgnore]
        public string ProjectName
        {
            get { return PlanInfo.Name; }
            set { PlanInfo.Name = value; }
        }

        /// <summary>
        /// Тип периодического отчета по задачам.
        /// </summary>
        [XmlAttribute("trp")]
        public TaskReportType TaskReportType { get; set; }

        /// <summary>
        /// Автоматически рассчитывать затраченный и прогресс исходя из подзадач.
        /// </summary>
        [XmlAttribute("areap")]
        public bool AutocalcRealEffortAndProgress { get; set; }



        /// <summary>
        /// Базовая дата начала выполнения проекта
        /// </summary>
        [XmlIgnore]
        public DateTime? BaseStartTime
        {
            get { return PlanInfo.BaseStartTime; }
            set { PlanInfo.BaseStartTime = value; }
        }
        /// <summary>
        /// Базовая дата окончания выполнения проекта
        /// </summary>
        [XmlIgnore]
        public DateTime? BaseEndTime
        {
            get { return PlanInfo.BaseEndTime; }
            set { PlanInfo.BaseEndTime = value; }
        }

        /// <summary>
        /// Фактическая дата начала выполнения проекта
        /// </summary>
        [XmlIgnore]
        public DateTime? TasksStartTime
        {
            get { return PlanInfo.TasksStartTime; }
            set { PlanInfo.TasksStartTime = value; }
        }
        /// <summary>
        /// Фактическая дата окончания выполнения проекта
        /// </summary>
        [XmlIgnore]
        public DateTime? TasksEndTime
        {
            get { return PlanInfo.TasksEndTime; }
            set { PlanInfo.TasksEndTime = value; }
        }


        /// <summary>
        /// Фактическая длительность выполнения проекта
        /// </summary>
        [XmlIgnore]
        public double TasksDurationDays { get { return PlanInfo.TasksDuration; } set { PlanInfo.TasksDuration = value; } }




        /// <summary>
        /// Исполнитель создания плана
        /// </summary>
        [XmlIgnore]
        public string Autor { set; get; }

        /// <summary>
        /// Идентификатор инициатора создания плана
        /// </summary>
        [XmlIgnore]
        public ResourceId AutorId
        {
            get { return PlanInfo.IniciatorId; }
            set { PlanInfo.IniciatorId = value; }
        }

        /// <summary>
        /// Версия Syrelin под которой сохранялся план в последний раз.
        /// </summary>
        [XmlAttribute("sver")]
        public string SavedVersion { get; set; }




        [XmlIgnore]
        public ResourceId? ResponsibleId
        {
            get { return PlanInfo.ResponsibleId; }
            set { PlanInfo.ResponsibleId = value; }
        }

        /// <summary>
        /// Какова дата создания плана
        /// </summary>
        [XmlAttribute("cd")]
        public DateTime CreateDate { get; set; }


        [XmlIgnore]
        public Id? ProjectId
        {
            get { return PlanInfo.ProjectId; }
            set { PlanInfo.ProjectId = value; }
        }


        [XmlIgnore]
        public bool IsDisableAddTask
        {
            get { return PlanInfo.IsDictionaryAdding; }
            set { PlanInfo.IsDictionaryAdding = value; }
        }





        [XmlIgnore]
        public bool IsApproved
        {
            get { return PlanInfo.IsApproved; }
            set { PlanInfo.IsApproved = value; }
        }

        /// <summary>
        /// Unlike its PlanInfo-backed neighbours, this has no XmlIgnore, so it is written to XML
        /// and read back as an element.
        /// </summary>
        public bool IsDeleted
        {
            get { return PlanInfo.IsDeleted; }
            set { PlanInfo.IsDeleted = value; }
        }

        [XmlIgnore]
        public bool HasSystemReadWriteAccess
        {
            // This has only a getter, so XmlSerializer does not write it.
            get { return PlanInfo.HasSystemReadWriteAccess; }
        }

        /// <summary>
        /// Права доступа сотрудников к плану.
        /// </summary>
        [XmlArray("urps")]
        [XmlArrayItem("urp")]
        public List<UserRight> UserRights { get; set; }

        /// <summary>
        /// Платежи.
        /// </summary>
        [XmlArray("payments")]
        [XmlArrayItem("payment")]
        public List<Payment> Payments { get; set; }
        /// <summary>
        /// Акты приемки-сдачи.
        /// </summary>
        [XmlArray("acceptanceCertificates")]
        [XmlArrayItem("ac")]
        public List<AcceptanceCertificate> AcceptanceCertificates { get; set; }

        /// <summary>
        /// Сохраненные подварианты плана.
        /// </summary>
        [XmlArray("bps")]
        [XmlArrayItem("bp")]
        public ObservableCollection<BasePlan> BasePlans { get; set; }

        /// <summary>
        /// Календарь плана.
        /// </summary>
        [XmlElement("cal")]
        [JsonIgnore]
        public Elvedex.SYRELIN.Data.Models.Shedule.PlanShedule Calendar
        {
            get { return _calendar; }
            set
            {
                // Tasks get this calendar only when it is assigned. Tasks added afterwards need
                // another UpdateTasksCalendars call. Calendar is JsonIgnore, so loading from JSON
                // never runs this setter.
                _calendar = value;
                UpdateTasksCalendars();
            }
        }




        /// <summary>
        /// Автвычисление данных сводных задач
        /// </summary>
        [XmlIgnore]
        public bool IsAutoCalculateSummaryTask
        {
            get
            {
                // An absent or empty attribute means true. Reading it also stores "True", so the
                // attribute is written on the next save. Convert.ToBoolean accepts only "True" or
                // "False" in any case; any other text throws FormatException.
                if (!string.IsNullOrEmpty(IsAutoCalculateString))
                    return Convert.ToBoolean(IsAutoCalculateString);
                IsAutoCalculateString = Boolean.TrueString;
                return true;
            }
            set { IsAutoCalculateString = value.ToString(); }
        }

        [XmlAttribute("autocalculate")]
        public string IsAutoCalculateString { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public PlanStages PlanStages { get; set; }

        /// <summary>
        /// Xml-код плана в том виде, в котором он был получен
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string SourceXml
        {
            get { return PlanInfo.Data; }
            set { PlanInfo.Data = value; }
        }

        #region Реализация метода инициации /приёма незапланированного выполнения работ

        /// <summary>
        /// Получает или задает признак инициации незапланированных работ
        /// </summary>
        [XmlAttribute]
        public bool UnplannedWorkIsInitiated { get; set; }

        /// <summary>
        /// Получает или задает признак что незапланированные работы заводились
        /// </summary>
        [XmlAttribute]
        public bool UnplannedWorkWasInitiated { get; set; }

        #endregion



        /// <summary>
        /// Обновить календари заданий
        /// </summary>
        public void UpdateTasksCalendars()
        {
            foreach (Work work in TaskItems)
            {
                // A null plan calendar falls back to the global default, so every task always ends
                // up with a schedule. Each work must already have a non-null Calendare.
                work.Calendare.PlanShedule = _calendar ?? GlobalSettings.DefaultPlanShedule;
            }
        }

        /// <summary>
        /// Исправляет уровень вложениности задач, так чтобы наименьший уровель был равен 0.
        /// </summary>
        public void FixIndentLevel()
        {
            // An empty list has no minimum; Min would throw.
            if (TaskItems.Count == 0)
                return;
            int minIndentLevel = TaskItems.Min(work => work.IndentLevel);
            if (minIndentLevel == 0)
                return;
            // The lowest level is shifted to 0 and relative nesting is kept. For example, levels
            // 2,3,3,2 become 0,1,1,0, and a negative minimum raises them, so -1,0 become 0,1.
            foreach (Work work in TaskItems)
            {
                work.IndentLevel -= minIndentLevel;
            }
        }


        /// <summary>
        /// Освобождаем только неуправляемые выделенные ресурсы
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            // Each step checks for null, so a second call only clears caches and the already empty
            // task list again.
            if (PlanInfo != null)
            {
                // Data holds the whole source XML, so it is dropped before PlanInfo is detached.
                // After this, every PlanInfo-backed property throws until a new PlanInfo is
                // assigned.
                PlanInfo.Data = null;
                PlanInfo = null;
            }
            if (Calendar?.ResourceShedules != null)
            {
                foreach (ResourcePlanShedule resourceShedule in Calendar.ResourceShedules)
                {
                    resourceShedule.Schedule.ClearCache();
                }
            }
            Calendar?.Schedule?.ClearCache();
            TaskItems?.Clear();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose and the finalizer both lead here, but only Dispose releases; the finalizer
            // leaves managed objects that may still be shared untouched.
            if (disposing)
                ReleaseUnmanagedResources();
        }
        private void ResetRealData(Work work)
        {
            // Children are reset before their parent. Resetting gives the same values each time,
            // so a task reached through both TaskItems and a parent's ChildTasks is simply reset
            // twice.
            foreach (Work task in work.ChildTasks)
            {
                ResetRealData(task);
            }
            work.OuterTaskId = null;
            work.RealStartTime = null;
            work.RealEndTime = null;
            work.ComplitePercent = 0;
            work.RealCost = 0;
            work.RealEffort = null;
            work.RealManualCost = 0;
            work.TaskInfo = null;
        }

        /// <summary>
        /// Удаление информации о фактических данных работ плана
        /// </summary>
        public void ResetRealData()
        {
            // Baseline effort, baseline dates and saved base plans are cleared along with actual
            // data. Planned values and the plan-level task dates are left as they are.
            BaseEffort = 0;
            BaseStartTime = null;
            BaseEndTime = null;
            BasePlans.Clear();
            foreach (Work work in TaskItems)
            {
                ResetRealData(work);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is then skipped, so release does not run twice for a disposed plan.
            GC.SuppressFinalize(this);
        }

        ~Plan()
        {

            Dispose(false);

        }

    }
}
