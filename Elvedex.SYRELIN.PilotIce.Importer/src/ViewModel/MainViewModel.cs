/*
 * Imports an XML export container into Pilot: resource calendars, the work dictionary, and plans
 * from the actual, finished, archived, removed and template sets. DoImportAsync first checks that
 * the export's data-version is accepted by the migration matching the database version. It then
 * loads the conversion report into the IdMapper tables and creates empty plan objects in each
 * folder, recording each plan's NewId. It reads the container a second time and writes plan
 * properties onto the objects. Plan creation must come before the property pass, because
 * InnerUpdatePlans subscribes to each plan by NewId; both passes work in chunks of 20 with one
 * Apply per chunk.
 */
using Ascon.Pilot.SDK;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Common.PluginMigrator;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using CommonServiceLocator;
using Ru.SYRELIN.Localization.Properties;
using Models = Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.PilotIce.Importer.ViewModel
{
    /// <summary>
    /// Основная ViewModel
    /// </summary>
    public class MainViewModel
    {
        private readonly IAsconApiFacade _asconApi;
        private readonly IPlanService _planService;
        private readonly IScheduleService _scheduleService;
        private readonly IWorkDictionaryService _workDictionaryService;
        private readonly IPluginDataVersionService _dataVersionService;
        private readonly MigrationService _migrationService;
        /// <summary>
        /// Folder Guids indexed by the integer value of PlanServiceFolder in
        /// InnerCreatePlanObjects.
        /// </summary>
        private readonly Guid[] _folderIds;

        /// <summary>
        /// Sections of the conversion report; the value 0 is not a member and means no section
        /// header has been seen yet.
        /// </summary>
        private enum ReportSection
        {
            Departments = 1,
            People = 2,
            Objects = 3,
            Tasks = 4
        }

        #region -- Public Properties --

        /// <summary>
        /// Имя xml-файла с экспортом
        /// </summary>
        public string ExportContainerFileName { get; set; }

        /// <summary>
        /// Имя txt-файла с отчетом о конвертации
        /// </summary>
        public string ConvertReportFileName { get; set; }

        #endregion

        #region ====Constructor====

        /// <summary>
        /// Инициализация
        /// </summary>
        public MainViewModel()
        {
            // All services come from the ServiceLocator, so they must be registered before this
            // view model is constructed.
            _planService = ServiceLocator.Current.GetInstance<IPlanService>();
            _scheduleService = ServiceLocator.Current.GetInstance<IScheduleService>();
            _workDictionaryService = ServiceLocator.Current.GetInstance<IWorkDictionaryService>();
            _dataVersionService = ServiceLocator.Current.GetInstance<IPluginDataVersionService>();
            // Migrations are looked up in the PilotMigrator assembly under the given namespace.
            _migrationService = new MigrationService(typeof(PilotMigrator).Assembly, "Elvedex.SYRELIN.PilotIce.Migrations");
            _folderIds = PilotIceServiceInitializer.GetPlanFolderGuids();
            _asconApi = ServiceLocator.Current.GetInstance<IAsconApiFacade>();
        }
        #endregion

        #region -- Public Methods --

        /// <summary>
        /// Requires ExportContainerFileName and ConvertReportFileName to be set; progress goes from
        /// 0 to 90 through reportInfo, and progressReporter is not used here.
        /// </summary>
        public async Task DoImportAsync(IProgressReporter progressReporter, IReportInfo reportInfo)
        {
            var xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(ExportContainerFileName);
            // The root element must carry a data-version attribute, or this line throws.
            string exportDataVersionString = xmlDocument.DocumentElement.Attributes["data-version"].Value;

            long databaseDataVersion = await _dataVersionService.GetDataVersionAsync();

            // Takes the migration whose Version equals the database version and asks it whether
            // the export version string is compatible; on refusal the user is told and nothing is
            // written.
            if (!_migrationService.GetDataMigrations(databaseDataVersion, true)
                .SingleOrDefault(x => x.Version == databaseDataVersion)
                .IsLoodsmanCompatible(exportDataVersionString))
            {
                MessageBox.Show(String.Format(Resources.ExportDataVersionError, exportDataVersionString, databaseDataVersion), Resources.Error, MessageBoxButton.OK);

                return;
            }

            // The IdMapper tables are filled from the report before the container is deserialized.
            PrepareIdMapper();
            var exportContainer = GetContainer(ExportContainerFileName);

            reportInfo.ReportProgress(0, Resources.ImportingCalendars);
            FileLogger.Log("Создание объектов: календари - начало", "Importer");
            // Existing schedules are read, the exported ones appended and the whole list saved;
            // nothing here removes duplicates, so a repeated import adds the calendars again.
            var schedules = await _scheduleService.GetResourceWorkSchedulesAsync();
            schedules.AddRange(exportContainer.Calendars);
            await _scheduleService.SaveResourceWorkSchedulesAsync(schedules);
            // The resource cache is refreshed after the save, before any plan is created.
            await ResourceCache.RefreshResourcesAsync();
            FileLogger.Log("Создание объектов: календари - завершение", "Importer");

            reportInfo.ReportProgress(5, Resources.ImportingWorkDictionary);
            FileLogger.Log("Создание объектов: справочник работ - начало", "Importer");
            // Same read-append-save pattern as the calendars, so exported entries are added to the
            // current dictionary.
            var list = await _workDictionaryService.GetWorkDictionaryAsync();
            list.AddRange(exportContainer.WorkDictionary);
            await _workDictionaryService.SaveWorkDictionaryAsync(list);
            FileLogger.Log("Создание объектов: справочник работ - завершение", "Importer");
            reportInfo.ReportProgress(10, "Создание объектов: актуальные планы");
            FileLogger.Log("Создание объектов: актуальные планы - начало", "Importer");
            // Creation pass: only empty objects are made here, and each SerializablePlan gets the
            // new object's id in NewId.
            await CreatePlanObjects(exportContainer.ActualPlans, PlanServiceFolder.Actual);
            FileLogger.Log("Создание объектов: актуальные планы - завершение", "Importer");
            reportInfo.ReportProgress(24, "Создание объектов: завершенные планы");
            FileLogger.Log("Создание объектов: завершенные планы - начало", "Importer");
            await CreatePlanObjects(exportContainer.FinishedPlans, PlanServiceFolder.Finished);
            FileLogger.Log("Создание объектов: завершенные планы - завершение", "Importer");
            reportInfo.ReportProgress(28, "Создание объектов: архивные планы");
            FileLogger.Log("Создание объектов: архивные планы - начало", "Importer");
            await CreatePlanObjects(exportContainer.ArchivedPlans, PlanServiceFolder.Archived);
            FileLogger.Log("Создание объектов: архивные планы - завершение", "Importer");
            reportInfo.ReportProgress(32, "Создание объектов: удаленные планы");
            FileLogger.Log("Создание объектов: удаленные планы - начало", "Importer");
            await CreatePlanObjects(exportContainer.RemovedPlans, PlanServiceFolder.Deleted);
            FileLogger.Log("Создание объектов: удаленные планы - завершение", "Importer");
            reportInfo.ReportProgress(36, "Создание объектов: шаблоны");
            FileLogger.Log("Создание объектов: шаблоны - начало", "Importer");
            await CreatePlanObjects(exportContainer.Templates, PlanServiceFolder.Templates);
            FileLogger.Log("Создание объектов: шаблоны - завершение", "Importer");
            reportInfo.ReportProgress(42, "Инициализация связей");
            FileLogger.Log("Инициализация связей - начало", "Importer");
            // The file is deserialized again; the property pass below works on this second copy,
            // not on the instances whose NewId was set during creation.
            exportContainer = GetContainer(ExportContainerFileName);
            FileLogger.Log("Инициализация связей - завершение", "Importer");
            reportInfo.ReportProgress(54, "Сохранение свойств: актуальные планы");
            FileLogger.Log("Сохранение свойств: актуальные планы - начало", "Importer");
            // Property pass, one call per set, in the same order as the creation pass.
            await HandleSerializedAsync(exportContainer.ActualPlans);
            FileLogger.Log("Сохранение свойств: актуальные планы - завершение", "Importer");
            reportInfo.ReportProgress(68, "Сохранение свойств: завершенные планы");
            FileLogger.Log("Сохранение свойств: завершенные планы - начало", "Importer");
            await HandleSerializedAsync(exportContainer.FinishedPlans);
            FileLogger.Log("Сохранение свойств: завершенные планы - завершение", "Importer");
            reportInfo.ReportProgress(72, "Сохранение свойств: архивные планы");
            FileLogger.Log("Сохранение свойств: архивные планы - начало", "Importer");
            await HandleSerializedAsync(exportContainer.ArchivedPlans);
            FileLogger.Log("Сохранение свойств: архивные планы - завершение", "Importer");
            reportInfo.ReportProgress(76, "Сохранение свойств: удаленные планы");
            FileLogger.Log("Сохранение свойств: удаленные планы - начало", "Importer");
            await HandleSerializedAsync(exportContainer.RemovedPlans);
            FileLogger.Log("Сохранение свойств: удаленные планы - завершение", "Importer");
            reportInfo.ReportProgress(80, "Сохранение свойств: шаблоны");
            FileLogger.Log("Сохранение свойств: шаблоны - начало", "Importer");
            await HandleSerializedAsync(exportContainer.Templates);
            FileLogger.Log("Сохранение свойств: шаблоны - завершение", "Importer");

            FileLogger.Log("Сброс версии базы - начало", "Importer");
            // After all plans are written, the data version stored in the database is set to 0.
            await _dataVersionService.SetDataVersionAsync(0);
            FileLogger.Log("Сброс версии базы - завершение", "Importer");
            reportInfo.ReportProgress(90, string.Empty);

        }

        /// <summary> Создание мапперов Id </summary>
        private void PrepareIdMapper()
        {
            // Zero-based index of the current line, used only in the error log.
            var counter = 0;
            string line;

            var file = File.OpenText(ConvertReportFileName);
            ReportSection section = 0;

            // Each line is parsed as data first and checked for a section header afterwards, so a
            // header line is never parsed under its own section.
            while ((line = file.ReadLine()) != null)
            {
                // Lines before the first header are skipped; a header met inside a section is
                // parsed under the previous section, and the failure is logged.
                if (section != 0)
                {
                    try
                    {
                        // Non-greedy match of bracketed values; the first two are the old and new
                        // id, e.g. "[12] ... [345]" gives oldId "12" and newId "345".
                        var matches = Regex.Matches(line, @"\[.*?\]");

                        string oldId = matches[0].Value.Trim('[', ']');
                        string newId = matches[1].Value.Trim('[', ']');

                        switch (section)
                        {
                            case ReportSection.Departments:
                                // Department keys are the old id offset by 1000000, so old id 12
                                // maps under key "1000012" to a serialized department ResourceId
                                // built from the new number.
                                IdMapper.ResourceIds[(1000000 + Int32.Parse(oldId)).ToString()] = new ResourceId(Int32.Parse(newId), ResourceRole.Department).Serialize();
                                break;
                            case ReportSection.People:

                                // People keep their old id as the key, mapped to a serialized
                                // resource-role ResourceId.
                                IdMapper.ResourceIds[oldId] = new ResourceId(Int32.Parse(newId), ResourceRole.Resource).Serialize();
                                break;
                            case ReportSection.Objects:
                                // Object ids are stored as Id values, while task ids below are
                                // stored serialized.
                                IdMapper.ObjectIds[oldId] = new Models.Id(Guid.Parse(newId));
                                break;
                            case ReportSection.Tasks:
                                IdMapper.PilotTaskIds[oldId] = new Models.Id(Guid.Parse(newId)).Serialize();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure on a data line (fewer than two bracketed values, a
                        // non-numeric resource id, a malformed Guid) is logged with its index and
                        // text, and reading goes on.
                        FileLogger.Log(String.Format("Ошибка при парсинге отчета о конвертации в строке {0}:{1}\n{2}", counter, line, ex));
                    }
                }

                // Runs for every line, so any line containing one of these words switches the
                // section; the words are tested in this order and the first match wins.
                if (line.Contains("Departments"))
                    section = ReportSection.Departments;
                else if (line.Contains("People"))
                    section = ReportSection.People;
                else if (line.Contains("Objects"))
                    section = ReportSection.Objects;
                else if (line.Contains("Tasks"))
                    section = ReportSection.Tasks;

                counter++;
            }
        }

        /// <summary>
        /// Чтение данных из файла
        /// </summary>
        /// <param name="filename">Абсолютный путь к файлу</param>
        /// <returns>Десериализованный объект</returns>
        private ExportContainer GetContainer(string filename)
        {
            // The file must exist; FileMode.Open throws otherwise, and the stream is closed once
            // deserialization ends.
            var xs = new XmlSerializer(typeof(ExportContainer));

            using (var reader = new FileStream(filename, FileMode.Open))
            {
                var container = (ExportContainer) xs.Deserialize(reader);
                return container;
            }
        }

        /// <summary>
        /// For each plan, copies PlanInfo from the wrapper onto its Plan and rebuilds each task's
        /// Resources string, then writes the whole list through UpdatePlans.
        /// </summary>
        private async Task HandleSerializedAsync(List<SerializablePlan> serializedList)
        {
            var plans = new Plan[serializedList.Count];

            for (var i = 0; i < serializedList.Count; i++)
            {
                plans[i] = serializedList[i].Plan;
                plans[i].PlanInfo = serializedList[i].PlanInfo;

                foreach (var task in plans[i].TaskItems)
                {
                    // The Resources string is parsed into usage entries and rebuilt as a
                    // comma-separated list, one GetAssigmentsString result per entry.
                    var resources = task.Resources.ResourcesUsageList();
                    var newStr = string.Join(", ", resources.Select(x => x.Key.GetAssigmentsString(x.Value)));
                    task.Resources = newStr;
                }
            }
            await UpdatePlans(serializedList);
        }

        /// <summary>
        /// Создание объектов планов в Pilot
        /// </summary>
        private async Task CreatePlanObjects(IEnumerable<SerializablePlan> plans, PlanServiceFolder folder)
        {
            // Materializes the input once, so it is not enumerated again by the Select and the
            // loop below.
            var serializablePlans = plans as SerializablePlan[] ?? plans.ToArray();

            // Only the integer ids are sent; the returned map pairs each old id with the new
            // object's id.
            var planIds = await CreatePlanObjects(serializablePlans.Select(p => p.Id), folder);
            // A plan whose id is missing from the map keeps its NewId unchanged; plans sharing an
            // id all get the same NewId.
            foreach (var plan in serializablePlans.Where(plan => planIds.ContainsKey(plan.Id)))
            {
                plan.NewId = planIds[plan.Id];
            }
        }

        /// <summary>
        /// Создает объекты планов в Pilot.
        ///  Возвращает Id этих объектов в порядке соотетствующем переданным Id, тоесть 2-м в результирующем объекте будет соотвествующие 2-м в parameter.planIds. 
        /// </summary>
        /// <returns>Словарь содержащий новый Id объекта на месте старого</returns>
        private async Task<Dictionary<int, Models.Id>> CreatePlanObjects(IEnumerable<int> planIds, PlanServiceFolder folder)
        {
            var result = new Dictionary<int, Models.Id>();

            // Ids are sent in chunks of 20, e.g. 45 ids become chunks of 20, 20 and 5, each
            // committed by its own Apply.
            var chunks = ChunkBy(planIds, 20);
            foreach (var chunk in chunks)
            {
                foreach (var keyValuePair in await InnerCreatePlanObjects(chunk, folder))
                {
                    // Results are merged by old id, so for a repeated id only the last created
                    // object's id is kept, although an object was created for each occurrence.
                    result[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Создает объекты планов в Пайлоте.
        ///  Возвращает Id этих объектов в порядке соотетствующем переданным Id, тоесть 2-м в результирующем объекте будет соотвествующие 2-м в parameter.planIds. 
        /// </summary>
        private async Task<Dictionary<int, Models.Id>> InnerCreatePlanObjects(IEnumerable<int> planIds, PlanServiceFolder folder)
        {
            var result = new Dictionary<int, Models.Id>();
            // ChunkBy returns a single empty chunk for an empty input, so this check keeps an
            // empty set from subscribing to the folder or calling Apply.
            if (planIds == null || !planIds.Any())
            {
                return result;
            }

            // The folder enum value is used directly as the array index.
            Guid folderId = _folderIds[(int)folder];
            Ascon.Pilot.SDK.IDataObject container = await _asconApi.SubscribeObjectAsync(folderId);

            foreach (int plan in planIds)
            {
                // A new SYRELIN_Plan object is built under the folder, and its Id is read from the
                // builder before Apply.
                IObjectBuilder newObject = _asconApi.CreateObject(container, _asconApi.GetType("SYRELIN_Plan"));
                result[plan] = new Models.Id(newObject.DataObject.Id);
            }

            // One Apply commits every object built in this chunk.
            _asconApi.Apply();

            return result;
        }

        /// <summary>
        /// Запись/обновление свойств планов в Pilot
        /// </summary>
        public async Task UpdatePlans(IEnumerable<SerializablePlan> plans)
        {
            // Same chunking as creation: 20 plans per Apply.
            var chunks = ChunkBy(plans, 20);
            foreach (var chunk in chunks)
            {
                await InnerUpdatePlans(chunk);
            }
        }

        private async Task InnerUpdatePlans(IEnumerable<SerializablePlan> plans)
        {
            if (plans == null || !plans.Any())
            {
                return;
            }

            foreach (var plan in plans)
            {
                // NewId must have been set by the creation pass; its Value is read without a
                // check.
                Ascon.Pilot.SDK.IDataObject planObject = await _asconApi.SubscribeObjectAsync(plan.NewId.Value);
                IObjectBuilder builder = _asconApi.EditObject(planObject);

                // Nullable ids are written as null when absent, and the enum State is stored as
                // its integer value.
                builder.SetAttribute("Name", plan.Plan.ProjectName);
                builder.SetAttribute("InitiatorId", plan.Plan.AutorId.Serialize());
                builder.SetAttribute("ResponsibleId", plan.Plan.ResponsibleId?.Serialize());
                builder.SetAttribute("BaseStartTime", plan.Plan.BaseStartTime);
                builder.SetAttribute("BaseEndTime", plan.Plan.BaseEndTime);
                builder.SetAttribute("ProjectId", plan.Plan.ProjectId?.Serialize());
                builder.SetAttribute("PlannedCost", plan.Plan.PlannedCost);
                builder.SetAttribute("State", (int)plan.Plan.State);
                builder.SetAttribute("IsApproved", plan.Plan.IsApproved);
                builder.SetAttribute("IsDeleted", plan.Plan.IsDeleted);
                builder.SetAttribute("TasksDuration", plan.Plan.TasksDurationDays);
                builder.SetAttribute("TasksStartTime", plan.Plan.TasksStartTime);
                builder.SetAttribute("TasksEndTime", plan.Plan.TasksEndTime);
                builder.SetAttribute("BaseEffort", plan.Plan.BaseEffort);
                builder.SetAttribute("Priority", plan.Plan.Priority);
                // The whole Plan is also stored as XML text in the Xml attribute.
                builder.SetAttribute("Xml", Serialize(plan.Plan));
                // Uses local time at the moment of writing, not a value from the export.
                builder.SetAttribute("LastModifiedDate", DateTime.Now);
            }

            // Commits all edits made to the plans of this chunk.
            _asconApi.Apply();
        }

        private string Serialize<TModel>(TModel model)
        {
            // The serializer is built for the static type TModel, so the XML reflects that type.
            var xmlSerializer = new XmlSerializer(typeof(TModel));
            var sb = new StringBuilder();
            // XmlWriter over a StringBuilder writes the XML into memory, and its declaration
            // reports UTF-16.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                xmlSerializer.Serialize(writer, model);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Разделение коллекции на заданные порции (чанки)
        /// </summary>
        /// <param name="source">Исходная коллекция</param>
        /// <param name="chunkSize">Размер одного чанка</param>
        /// <returns>Коллекция чанков</returns>
        private static List<List<T>> ChunkBy<T>(IEnumerable<T> source, uint chunkSize)
        {
            // A null source gives null, not an empty list.
            if (source == null) return null;

            // With chunkSize 0, or with no more items than chunkSize, everything goes into one
            // chunk, and an empty source gives one empty chunk.
            if (chunkSize == 0 || source.Count() <= chunkSize)
            {
                return new List<List<T>> { source.ToList() };
            }

            // Each item's position divided by chunkSize is its group key: with size 20, positions
            // 0-19 form chunk 0 and 20-39 form chunk 1, keeping the source order.
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
        #endregion
    }
}
