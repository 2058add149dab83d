/*
 * Reads, creates, updates and deletes "SYRELIN_Journal_Record" objects stored under one container
 * object, and maps them to TaskJournalRecord values. Each query is built with the search service
 * and limited to that container; the ids it finds are loaded in chunks of 50 and converted by
 * GetRecord. Creation writes all attributes through an object builder. Update first reads the
 * stored object, then writes only the attributes that differ. Create and update do their building
 * and applying under a shared lock. The synchronous methods block on their async counterparts
 * through AsyncHelper.RunSync.
 */
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.Stores;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Ascon.Pilot.SDK;
using System.Collections;
using static Elvedex.SYRELIN.PilotIce.Services.AsconApi.AsconApiExtensions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Common.Async;
using static Elvedex.SYRELIN.PilotIce.Services.AsconApi.DataObjectExtensions;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class TaskRecordService : StoreBase, ITaskRecordService
    {
        /// <summary>
        /// Held by create and update while they build and apply changes, so that two such calls on
        /// this instance never interleave their edits.
        /// </summary>
        private readonly object _asconUpdateLocker = new object();
        /// <summary>
        /// Container id: every query requires ParentId to equal it, and new records are created
        /// under it.
        /// </summary>
        private readonly Guid _journalRecordContainer;
        /// <summary>
        /// Passed to MaxResults in every query; int.MaxValue puts no practical cap on the number of
        /// hits.
        /// </summary>
        private int _objectQueryMaxCount = int.MaxValue;

        /// <summary>
        /// The container id is read from globalObjectsProc once, here, and kept for the lifetime of
        /// the service.
        /// </summary>
        public TaskRecordService(IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc)
            : base(asconApi)
        {
            _journalRecordContainer = globalObjectsProc.JournalRecordContainerId;
        }

        /// <summary>
        /// Sets RecordCreatorId on every record in the container to the current user's serialized
        /// id, editing only the records that hold a different value. Progress is logged per chunk
        /// as a running count against the total; for example, 120 hits give chunks of 50, 50 and
        /// 20, logged as "50 from 120", "100 from 120" and "120 from 120".
        /// </summary>
        public async Task AssignRecordsToMe()
        {
            Common.Helpers.FileLogger.Log($"GetTaskJournalRecords - start", nameof(AssignRecordsToMe));

            var search = AsconApi.GetSearchService();
            var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Journal_Record")
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_journalRecordContainer));

            var searchResult = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

            if (searchResult.Total == 0)
            {
                // With no hits nothing is loaded or applied, and the end message is not logged.
                return;
            }

            int i = 0;
            // Serialized once and compared with the stored string exactly as it is; the date
            // search below instead matches this value wrapped in double quotes.
            var currentResourceString = ResourceCache.CurrentUserId.Serialize();

            var chunks = searchResult.Result.ChunkBy(50);
            foreach (var searchResultIds in chunks)
            {
                var objects = await AsconApi.SubscribeObjectsAsync(searchResultIds, false);
                foreach (var obj in objects)
                {
                    i++;

                    var creatorId = obj.GetAttribute<string>("RecordCreatorId");
                    if (creatorId != currentResourceString)
                    {
                        AsconApi.EditObject(obj).SetAttribute("RecordCreatorId", currentResourceString);
                    }
                }

                // Called once per chunk, after that chunk's edits, so changes go out in batches of
                // at most 50 objects.
                AsconApi.Apply(null);

                Common.Helpers.FileLogger.Log($"{i} from {searchResult.Total}",
                    nameof(AssignRecordsToMe));
            }

            Common.Helpers.FileLogger.Log($"GetTaskJournalRecords - end", nameof(AssignRecordsToMe));
        }

        /// <summary>
        /// Delegates to the Guid overload, which returns null when no object is obtained for the
        /// id, because GetRecord maps a null object to null.
        /// </summary>
        public async Task<TaskJournalRecord> GetTaskJournalRecordAsync(Id recordId)
        {
            return await GetTaskJournalRecordAsync(recordId.Value);
        }

        /// <summary>
        /// Matches records whose TaskId attribute equals taskId.ToString(), which is the same form
        /// SaveRecord writes.
        /// </summary>
        public async Task<List<TaskJournalRecord>> GetTaskJournalRecords(Id taskId)
        {
            var search = AsconApi.GetSearchService();
            var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Journal_Record")
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_journalRecordContainer))
                .Must(AttributeFields.String("TaskId").Be(taskId.ToString()));

            var searchResult = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

            return await GetTaskJournalRecords(searchResult);
        }

        /// <summary>
        /// Shared loader for every list query. An empty search yields a new empty list, never null.
        /// Otherwise ids are loaded 50 at a time, and each chunk's objects are converted on
        /// thread-pool tasks passed to AsyncHelper.WhenAll with 10 as its limit argument; the
        /// results are appended chunk after chunk.
        /// </summary>
        private async Task<List<TaskJournalRecord>> GetTaskJournalRecords(ISearchResult searchResult)
        {

            if (searchResult.Total == 0)
            {
                return new List<TaskJournalRecord>();
            }

            var chunks = searchResult.Result.ChunkBy(50);

            var result = new List<TaskJournalRecord>();
            foreach (var searchResultIds in chunks)
            {
                var objects = await AsconApi.SubscribeObjectsAsync(searchResultIds, false);
                result.AddRange(await AsyncHelper.WhenAll(objects.Select((obj) => Task.Run(() => GetRecord(obj))), 10));
            }

            return result;
        }

        private async Task<TaskJournalRecord> GetTaskJournalRecordAsync(Guid guid)
        {
            var recordObject = await AsconApi.SubscribeObjectAsync(guid, false);

            return GetRecord(recordObject);
        }
        
        /// <summary>
        /// When planOnly is true, an extra condition keeps only the records whose TaskId holds the
        /// string form of Id.Empty, meaning records attached to the plan but not to a task.
        /// </summary>
        public async Task<List<TaskJournalRecord>> GetPlanJournalRecords(Id planId, bool planOnly = false)
        {
            var search = AsconApi.GetSearchService();
            var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Journal_Record")
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_journalRecordContainer))
                .Must(AttributeFields.String("PlanId").Be(planId.ToString()));

            if (planOnly)
            {
                query.Must(AttributeFields.String("TaskId").Be(Id.Empty.ToString()));
            }

            var searchResult = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

            return await GetTaskJournalRecords(searchResult);
        }

        /// <summary>
        /// Same filter as GetPlanJournalRecords without planOnly, but it returns only the ids and
        /// loads no objects; DeleteTaskJournalRecordsAsync uses it.
        /// </summary>
        private async Task<List<Id>> GetPlanJournalRecordIds(Id planId)
        {
            var search = AsconApi.GetSearchService();
            var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Journal_Record")
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_journalRecordContainer))
                .Must(AttributeFields.String("PlanId").Be(planId.ToString()));

            var searchResult = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

            if (searchResult.Total == 0)
            {
                return new List<Id>();
            }

            return searchResult.Result.Select(x => new Id(x)).ToList();
        }

        /// <summary>
        /// Filters on RecordDate with BeInRange(fromDate, toDate), and optionally on the creator.
        /// </summary>
        public async Task<List<TaskJournalRecord>> GetJournalRecordsForDate(DateTime fromDate, DateTime toDate, IEnumerable<ResourceId> resourceIds)
        {
            var search = AsconApi.GetSearchService();
            var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Journal_Record")
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_journalRecordContainer))
                .Must(AttributeFields.DateTime("RecordDate").BeInRange(fromDate, toDate));

            // Materialized once, so the caller's sequence is enumerated a single time for both the
            // count and the conditions.
            var resourceIdsList = resourceIds.ToList();
            if (resourceIdsList.Count > 1)
            {
                // With several ids, MustAnyOf accepts a record matching any of them; one id uses a
                // plain Must; an empty list adds no creator condition, so all records in the date
                // range are returned. Each id is matched as its serialized form wrapped in double
                // quotes.
                query.MustAnyOf(resourceIdsList.Select(resourceId => AttributeFields.String("RecordCreatorId").Be("\"" + resourceId.Serialize() + "\"")).ToArray());
            }
            else if (resourceIdsList.Count == 1)
            {
                query.Must(AttributeFields.String("RecordCreatorId").Be("\"" + resourceIdsList.Single().Serialize() + "\""));
            }

            var searchResult = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

            return await GetTaskJournalRecords(searchResult);
        }
        
        /// <summary>
        /// Runs on the thread pool under the update lock. A fresh Guid becomes the object id and is
        /// also written into the caller's record.Id before saving, so the caller's object is
        /// changed as well. The id is returned.
        /// </summary>
        public Task<Id> CreateTaskJournalRecordAsync(TaskJournalRecord record)
        {
            return Task.Run(() =>
            {
                lock (_asconUpdateLocker)
                {
                    var recordId = Guid.NewGuid();
                    var recordObjectBuilder = AsconApi.CreateObject(recordId, _journalRecordContainer, AsconApi.GetType("SYRELIN_Journal_Record"));
                    record.Id = new Id(recordId);
                    SaveRecord(recordObjectBuilder, record);                    
                }
                return record.Id;
            });
            
        }

        /// <summary>
        /// Compares the caller's record with the stored copy and writes only the fields that
        /// differ, so record.Id must name an existing record.
        /// </summary>
        public async Task UpdateTaskJournalRecordAsync(TaskJournalRecord record)
        {
            IDataObject recordObject;
            lock (_asconUpdateLocker)
            {
            }
            // The object is fetched outside the lock because C# does not allow await inside a lock
            // block; comparing and saving then happen under the lock.
            recordObject = await AsconApi.SubscribeObjectAsync(record.Id.Value, false);
            lock (_asconUpdateLocker)
            {             
                var recordWithoutId = GetRecord(recordObject);

                SaveRecord(recordObject, recordWithoutId, record);                
            }                     
        }

        /// <summary>
        /// Does nothing when no object is returned for the id. After deleting and applying, an
        /// ApplicationException whose message equals the localized "object is busy by another user"
        /// text is swallowed, so a record locked by someone else stays in place without an error;
        /// any other ApplicationException is rethrown.
        /// </summary>
        public async Task DeleteTaskJournalRecordAsync(Id recordId)
        {
            var objectToDelete = await AsconApi.SubscribeObjectAsync(recordId.Value, false);
            if (objectToDelete != null)
            {
                try
                {
                    AsconApi.DeleteObject(objectToDelete);
                    AsconApi.Apply(null);
                }
                catch (ApplicationException ex)
                {
                    if (ex.Message != Ru.SYRELIN.Localization.Properties.Resources.ObjectIsBusyByAnotherUserMessage)
                        throw;
                }
            }
        }

        /// <summary>
        /// Deletes the plan's records one at a time, in search order; a busy record is skipped
        /// silently by DeleteTaskJournalRecordAsync and the loop continues.
        /// </summary>
        public async Task DeleteTaskJournalRecordsAsync(Id planId)
        {
            var records = await GetPlanJournalRecordIds(planId);
            foreach (var record in records)
            {
                await DeleteTaskJournalRecordAsync(record);
            }
        }

        /// <summary>
        /// Blocking wrappers: each waits on its async counterpart through AsyncHelper.RunSync and
        /// returns the same result.
        /// </summary>
        public TaskJournalRecord GetTaskJournalRecord(Id recordId)
        {
            return AsyncHelper.RunSync(() => GetTaskJournalRecordAsync(recordId));
        }

        public Id CreateTaskJournalRecord(TaskJournalRecord record)
        {
            return AsyncHelper.RunSync(() => CreateTaskJournalRecordAsync(record));
        }

        public void UpdateTaskJournalRecord(TaskJournalRecord record)
        {
            AsyncHelper.RunSync(UpdateTaskJournalRecordAsync, record);
        }

        public void DeleteTaskJournalRecord(Id recordId)
        {
            AsyncHelper.RunSync(DeleteTaskJournalRecordAsync, recordId);
        }

        public IEnumerable<TaskJournalRecord> GetAllRecordsForTask(Id taskId)
        {
            return AsyncHelper.RunSync(() => GetTaskJournalRecords(taskId));
        }

        /// <summary>
        /// Maps the eight stored attributes onto a new record. TaskId and PlanId are stored as
        /// strings written with ToString and parsed back here with Id.Deserialize, so the two forms
        /// must round-trip.
        /// </summary>
        private static TaskJournalRecord GetRecord(IDataObject recordObject)
        {
            if (recordObject == null)
            {
                return null;
            }

            var record = new TaskJournalRecord();
            var attributes = recordObject.Attributes;
            record.Id = new Id(recordObject.Id);
            record.RecordDate = attributes.GetAttribute<DateTime>("RecordDate");
            record.AddingDate = attributes.GetAttribute<DateTime>("AddingDate");
            record.RealEffortHours = attributes.GetAttribute<double>("RealEffortHours");
            record.ComplitePercent = attributes.GetAttribute<double>("ComplitePercent");
            record.Description = attributes.GetAttribute<string>("Description");
            // Kept as the raw stored string; the update comparison uses RecordCreatorId but writes
            // this string.
            record.RecordCreatorIdString = attributes.GetAttribute<string>("RecordCreatorId");
            record.TaskId = Id.Deserialize(attributes.GetAttribute<string>("TaskId"));
            record.PlanId = Id.Deserialize(attributes.GetAttribute<string>("PlanId"));

            return record;
        }

        /// <summary>
        /// Used on creation: all eight attributes are written whatever their values, then the
        /// builder is applied once.
        /// </summary>
        private void SaveRecord(IObjectBuilder recordBuilder, TaskJournalRecord record)
        {
            recordBuilder.SetAttribute("RecordDate", record.RecordDate);
            recordBuilder.SetAttribute("AddingDate", record.AddingDate);
            recordBuilder.SetAttribute("RealEffortHours", record.RealEffortHours);
            recordBuilder.SetAttribute("ComplitePercent", record.ComplitePercent);
            recordBuilder.SetAttribute("Description", record.Description);
            recordBuilder.SetAttribute("RecordCreatorId", record.RecordCreatorIdString);
            recordBuilder.SetAttribute("TaskId", record.TaskId.ToString());
            recordBuilder.SetAttribute("PlanId", record.PlanId.ToString());
            AsconApi.Apply(recordBuilder);
        }

        /// <summary>
        /// The builder is created at the first difference found and reused for every later one, so
        /// an unchanged record causes no edit and no Apply.
        /// </summary>
        private void SaveRecord(IDataObject recordObject, TaskJournalRecord serverRecord, TaskJournalRecord clientRecord)
        {
            IObjectBuilder objectBuilder = null;

            if (serverRecord.RecordDate != clientRecord.RecordDate)
            {
                objectBuilder = AsconApi.EditObject(recordObject);
                objectBuilder.SetAttribute("RecordDate", clientRecord.RecordDate);
            }

            if (serverRecord.AddingDate != clientRecord.AddingDate)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("AddingDate", clientRecord.AddingDate);
            }

            // Doubles are compared with a 0.001 tolerance: with a stored 2.0, a client value of
            // 2.0005 (difference 0.0005) is not written, while 2.002 is. Dates and strings are
            // compared exactly.
            if (Math.Abs(serverRecord.RealEffortHours - clientRecord.RealEffortHours) > 0.001)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("RealEffortHours", clientRecord.RealEffortHours);
            }

            if (Math.Abs(serverRecord.ComplitePercent - clientRecord.ComplitePercent) > 0.001)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("ComplitePercent", clientRecord.ComplitePercent);
            }


            if (serverRecord.Description != clientRecord.Description)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("Description", clientRecord.Description);
            }

            // The check uses RecordCreatorId, but the value written is RecordCreatorIdString.
            if (serverRecord.RecordCreatorId != clientRecord.RecordCreatorId)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("RecordCreatorId", clientRecord.RecordCreatorIdString);
            }

            if (serverRecord.TaskId != clientRecord.TaskId)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("TaskId", clientRecord.TaskId.ToString());
            }

            if (serverRecord.PlanId != clientRecord.PlanId)
            {
                if (objectBuilder == null)
                {
                    objectBuilder = AsconApi.EditObject(recordObject);
                }

                objectBuilder.SetAttribute("PlanId", clientRecord.PlanId.ToString());
            }

            // Applied once, and only when at least one attribute changed.
            if (objectBuilder != null)
            {
                AsconApi.Apply(objectBuilder);
            }
        }
    }
}
