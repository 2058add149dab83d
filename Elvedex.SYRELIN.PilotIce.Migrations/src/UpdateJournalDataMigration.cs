/*
 * Moves task journal entries out of each task's "Journal" XML attribute into separate journal
 * record objects. MigrateAsync stores the facade in a static field, and GetAllTasksAsync finds
 * every task whose Journal attribute matches "?*" and loads them in batches. ConvertJournals
 * deserializes each journal, creates one record object per entry through
 * CreateTaskJournalRecordAsync and SaveRecord, then clears the attribute. Tasks and records are
 * handled one at a time, each awaited before the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Migrations.Migrations
{
    public static class UpdateJournalDataMigration
    {
        /// <summary>
        /// No cap, so the search may return every matching task.
        /// </summary>
        private static int _taskQueryMaxCount = int.MaxValue;

        private static IAsconApiFacade _asconApi;

        public static async Task MigrateAsync(IAsconApiFacade asconApi)
        {
            _asconApi = asconApi;
            MigrationLogger.Default.Info("Start: Получение списка журналов с заданиями");
            var taskObjects = await GetAllTasksAsync();
            MigrationLogger.Default.Info("End: Получение списка журналов с заданиями");

            // GetAllTasksAsync returns null when the search found nothing, which ends the
            // migration here.
            if (taskObjects == null) return;

            await ConvertJournals(taskObjects);
        }

        private static async Task<List<ITaskObject>> GetAllTasksAsync()
        {
            var searchService = _asconApi.GetSearchService();
            var qb = searchService.GetTaskQueryBuilder();
            qb.MaxResults(_taskQueryMaxCount)
                .Must(AttributeFields.String("Journal").Be("?*"));
            MigrationLogger.Default.Info("Start: Запрос идентификаторов заданий");
            var searchResult = await _asconApi.SubscribeSearchResultAsync(searchService.Search(qb));
            // Returning here means the "End" log line is not written for an empty result.
            if (!searchResult.Result.Any()) return null;
            MigrationLogger.Default.Info($"End: Запрос идентификаторов заданий. Итого - {searchResult.Total}");

            // Splits the found ids into lists of up to 1000 by index / 1000; 2500 ids give lists
            // of 1000, 1000 and 500, each loaded by its own call.
            var guidLists = searchResult.Result
                .Select((x, i) =>
                    new
                    {
                        Index = i,
                        Value = x
                    })
                .GroupBy(x => x.Index / 1000)
                .Select(x => x.Select(v => v.Value).ToList()).ToList();

            var taskObjects = new List<ITaskObject>();
            foreach (var list in guidLists)
            {
                // Null or empty batch results are skipped, so the returned list can be shorter
                // than the search total.
                var result = await _asconApi.SubscribeTasksAsync(list, true);
                if (result != null && result.Any())
                {
                    taskObjects.AddRange(result);
                }
            }
            return taskObjects;
        }

        private static async Task ConvertJournals(List<ITaskObject> taskObjects)
        {
            MigrationLogger.Default.Info("Start: Конвертирование журналов");
            foreach (var taskObject in taskObjects)
            {
                MigrationLogger.Default.Info($"Start: Конвертирование журнала {taskObject.DisplayTitle}");
                var journalAttribute = taskObject.GetAttribute<string>("Journal");

                if (!string.IsNullOrWhiteSpace(journalAttribute))
                {
                    // Deserialize returns null for text that does not match the TaskJournal root
                    // or fails to parse, and such tasks are skipped without touching the
                    // attribute.
                    var journal = Deserialize<TaskJournal>(journalAttribute);
                    if (journal == null) continue;
                    if (journal.TaskJournalRecords.Any())
                    {
                        await SaveJournalRecords(journal.TaskJournalRecords, _asconApi, taskObject);
                    }

                    // The Journal attribute is cleared when the journal has positive effort
                    // hours or when its records were created, so a rerun does not create them again.
                    if (journal.TaskRealEffortHours > 0 || journal.TaskJournalRecords.Any())
                    {
                        // The task is subscribed again before editing; if it is not found, the
                        // attribute keeps its value. EditTask is followed by TaskApply to commit
                        // the change.
                        var taskForEdit = await _asconApi.SubscribeTaskAsync(taskObject.Id, false);
                        if (taskForEdit == null) continue;
                        _asconApi.EditTask(taskForEdit).SetAttribute("Journal", string.Empty);
                        _asconApi.TaskApply();
                        MigrationLogger.Default.Info($"End: Конвертирование журнала {taskObject.DisplayTitle}. Всего записей {journal.TaskJournalRecords.Count}");
                    }
                }
            }
            MigrationLogger.Default.Info("End: Конвертирование журналов");
        }

        private static async Task SaveJournalRecords(List<TaskJournalRecord> records, IAsconApiFacade asconApi, ITaskObject taskObject)
        {

            var planId = taskObject.GetAttribute<string>("PlanId");
            foreach (var record in records)
            {
                // Each record is tied to its task; PlanId is replaced only when the task has a
                // non-blank PlanId attribute, otherwise the deserialized value stays.
                record.TaskId = new Id(taskObject.Id);
                if (!string.IsNullOrWhiteSpace(planId))
                {
                    record.PlanId = Id.Deserialize(planId);
                }
                await CreateTaskJournalRecordAsync(record, asconApi);
            }
        }

        /// <summary>
        /// Создает запись журнала задания
        /// </summary>
        public static async Task<Id> CreateTaskJournalRecordAsync(TaskJournalRecord record, IAsconApiFacade asconApi)
        {
            // Records are created under the container whose id is read from
            // PilotIceServiceInitializer.GlobalObjectsProc, with type "SYRELIN_Journal_Record".
            var containerObjects = await asconApi
                .SubscribeObjectAsync(PilotIceServiceInitializer.GlobalObjectsProc.JournalRecordContainerId, false);
            var recordBuilder = asconApi.CreateObject(containerObjects, asconApi.GetType("SYRELIN_Journal_Record"));
            // The id comes from the builder's new data object, so it is set on the record before
            // SaveRecord writes and applies it.
            record.Id = new Id(recordBuilder.DataObject.Id);
            SaveRecord(recordBuilder, record, asconApi);
            return record.Id;
        }

        /// <summary>
        /// Десериализация
        /// </summary>
        private static TModel Deserialize<TModel>(string xml)
        {
            // For a class such as TaskJournal, default is null, which is what ConvertJournals
            // checks for.
            if (string.IsNullOrEmpty(xml)) return default(TModel);

            var serializer = new XmlSerializer(typeof(TModel));

            using (var xmlReader = XmlReader.Create(new StringReader(xml)))
            {
                try
                {
                    // CanDeserialize checks that the reader is at a root element this serializer
                    // expects; otherwise the text is logged and default returned. Only
                    // InvalidOperationException and XmlException are caught; other exceptions
                    // reach the caller.
                    if (serializer.CanDeserialize(xmlReader))
                    {
                        return (TModel)serializer.Deserialize(xmlReader);
                    }
                    FileLogger.Log(
                        $"Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n{xml}");
                    return default(TModel);
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException)
                {
                    FileLogger.Log(
                        $"Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n{xml}");
                    return default(TModel);
                }
            }
        }

        /// <summary>
        /// Сохранение объекта записи
        /// </summary>
        private static void SaveRecord(IObjectBuilder recordBuilder, TaskJournalRecord record, IAsconApiFacade asconApi)
        {
            // Every attribute is set on the builder first and committed by one Apply; TaskId and
            // PlanId are stored in their string form.
            recordBuilder.SetAttribute("RecordDate", record.RecordDate);
            recordBuilder.SetAttribute("AddingDate", record.AddingDate);
            recordBuilder.SetAttribute("RealEffortHours", record.RealEffortHours);
            recordBuilder.SetAttribute("ComplitePercent", record.ComplitePercent);
            recordBuilder.SetAttribute("Description", record.Description);
            recordBuilder.SetAttribute("RecordCreatorId", record.RecordCreatorIdString);
            recordBuilder.SetAttribute("TaskId", record.TaskId.ToString());
            recordBuilder.SetAttribute("PlanId", record.PlanId.ToString());

            asconApi.Apply(recordBuilder);
        }
    }
}
