/*
 * Keeps per-plan view settings keyed by SaveId: the wrapper turns a sequence of records into a
 * dictionary, hands out records by key and gives them back as a list. Records carry the chosen
 * baseline, Gantt scales, work filters and ticked resource and initiator filters.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Data.Properties
{
    public class PlanSpecificSettings
    {
        private readonly Dictionary<string, PlanSpecificSettingsRecord> _recordsDictionary;

        internal PlanSpecificSettings(IEnumerable<PlanSpecificSettingsRecord> records)
        {
            // ToDictionary throws if two records share a SaveId or one has a null SaveId, so the
            // input must hold unique keys.
            _recordsDictionary = records.ToDictionary(record => record.SaveId);
        }

        public PlanSpecificSettingsRecord this[string saveId]
        {
            get
            {
                PlanSpecificSettingsRecord record;
                // A missing key never yields null: a record with default Gantt scales from the two
                // settings classes is created and stored, so it is included in later ToList calls.
                if (_recordsDictionary.TryGetValue(saveId, out record))
                {
                    return record;
                }

                record = new PlanSpecificSettingsRecord
                {
                    SaveId = saveId,
                    GanttChartScale = PlanSettings.Default.GanttChartScaleDefault,
                    PlanGanttChartScale = PlanListSettings.Default.GanttChartScaleDefault
                };
                _recordsDictionary[saveId] = record;
                return record;
            }
        }

        internal List<PlanSpecificSettingsRecord> ToList()
        {
            // Each call gives a new list, but the records in it are the same objects the indexer
            // hands out.
            return _recordsDictionary.Values.ToList();
        }
    }

    /// <summary>
    /// Запись настроек, определённых для плана
    /// </summary>
    [System.Serializable]
    public class PlanSpecificSettingsRecord
    {
        /// <summary>
        /// Lists start empty and SaveId starts as an empty string, so a new record has no null
        /// collections.
        /// </summary>
        internal PlanSpecificSettingsRecord()
        {
            SaveId = string.Empty;
            ResourceFilterRecords = new List<ResourceFilterRecord>();
            InitiatorFilterRecords = new List<ResourceFilterRecord>();
        }

        public string SaveId { get; set; }

        public System.Guid SelectedBasePlanId { get; set; }

        public double GanttChartScale { get; set; }

        public byte PlanGanttChartScale { get; set; }

        public string WorkFilterType { get; set; }

        public string WorkNameFilter { get; set; }

        public List<ResourceFilterRecord> ResourceFilterRecords { get; set; }

        public List<ResourceFilterRecord> InitiatorFilterRecords { get; set; }
    }

    /// <summary>
    /// Запись, связывающая сохранённые данные о ресурсе-фильтре из списка ресурсов и его состояние состояние галочки
    /// </summary>
    [System.Serializable]
    public class ResourceFilterRecord
    {
        /// <summary>
        ///     Id ресурса, к которому относится галочка
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        ///     Состояние данной галочки
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
