/*
 * Writes and queries event log records, which are stored as child objects of one container whose
 * id comes from GlobalObjectsProc. LogEvent subscribes the container and creates a
 * SYRELIN_Event_Log_Record child. It then hands the builder to SaveRecord, which fills the
 * attributes and applies it. The public getters fix the event type and call one of two search
 * overloads: one filters by a CreationDate range, the other by a substring of the serialized
 * event. Both pass the matching object ids to a third overload, which loads the objects in batches
 * and turns each into an EventLogRecord.
 */
using Ascon.Pilot.SDK;

using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Log;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;
using Elvedex.SYRELIN.Common.Async;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.PilotIce.Services
{
	public class EventLogService : StoreBase, IEventLogService
	{
		private readonly IResourceCacheProvider _resourceCacheProvider;
		private readonly Guid _eventLogContainerId;
		/// <summary>
		/// Every search passes this as MaxResults. Nothing here changes it, so queries return all
		/// matches.
		/// </summary>
		private int _objectQueryMaxCount = int.MaxValue;

		public EventLogService(IAsconApiFacade asconApi,
			IResourceCacheProvider resourceCacheProvider,
			GlobalObjectsProc globalObjectsProc)
			: base(asconApi)
		{
			_resourceCacheProvider = resourceCacheProvider;
			_eventLogContainerId = globalObjectsProc.EventLogContainerId;
		}

		public async Task LogEvent(IEventType eventType)
		{
			var eventLogContainer = await AsconApi.SubscribeObjectAsync(_eventLogContainerId);
			var recordBuilder = AsconApi.CreateObject(eventLogContainer, AsconApi.GetType("SYRELIN_Event_Log_Record"));
			SaveRecord(recordBuilder, eventType);
		}

		public async Task<List<EventLogRecord>> GetPlanStateEvents(DateTime from, DateTime to)
		{
			var eventType = (int)EventType.PlanState;
			return await GetEventRecords(eventType, from, to);
		}

		public async Task<List<EventLogRecord>> GetPlanStateEvents(Id planId)
		{
			var eventType = (int)EventType.PlanState;
			// The plan id is matched as text inside the SerializedEvent attribute, so any record
			// of this type whose serialized event contains this string is returned.
			var specificEventDataJson = $"{planId.Value}";
			return await GetEventRecords(eventType, specificEventDataJson);
		}

		public async Task<List<EventLogRecord>> GetActivityAssignmentEvents(DateTime from, DateTime to)
		{
			var eventType = (int)EventType.ActivityAssignment;
			return await GetEventRecords(eventType, from, to);
		}

		public async Task<List<EventLogRecord>> GetActivityAssignmentEvents(Guid activityId)
		{
			var eventType = (int)EventType.ActivityAssignment;
			var specificEventDataJson = $"{activityId}";
			return await GetEventRecords(eventType, specificEventDataJson);
		}

		public async Task<List<EventLogRecord>> GetResourceStateEvents(DateTime from, DateTime to)
		{
			var eventType = (int)EventType.ResourceState;
			return await GetEventRecords(eventType, from, to);
		}

		private async Task<List<EventLogRecord>> GetEventRecords(int eventType, DateTime from, DateTime to)
		{
			var search = AsconApi.GetSearchService();
			var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Event_Log_Record");


            // All three conditions must hold: the record is a direct child of the log container,
            // it has the requested integer event type, and its CreationDate lies between from and
            // to.
            query.MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_eventLogContainerId))
                .Must(AttributeFields.Integer("EventType").Be(eventType))
                .Must(AttributeFields.DateTime("CreationDate").BeInRange(from, to));

			var result = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

			return await GetEventRecords(result.Result);
		}

		private async Task<List<EventLogRecord>> GetEventRecords(int eventType, string jsonPart)
		{
			var search = AsconApi.GetSearchService();
			var query = search.GetQueryBuilder(AsconApi, "SYRELIN_Event_Log_Record");


            // Same as the date search except the last condition: the SerializedEvent text must
            // contain jsonPart.
            query.MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.Be(_eventLogContainerId))
                .Must(AttributeFields.Integer("EventType").Be(eventType))
                .Must(AttributeFields.String("SerializedEvent").ContainsAll(jsonPart));

			var result = await AsconApi.SubscribeSearchResultAsync(search.Search(query));

			return await GetEventRecords(result.Result);
		}

		private async Task<List<EventLogRecord>> GetEventRecords(IEnumerable<Guid> guids)
		{
			// An array is reused as is, so the sequence is enumerated only once.
			var idsArr = guids as Guid[] ?? guids.ToArray();
			if (!idsArr.Any())
			{
				return new List<EventLogRecord>();
			}

			// Ids are subscribed in groups of 50, one group at a time. For example, 120 ids give
			// groups of 50, 50 and 20.
			var idArrays = idsArr.ChunkBy(50);
			var recordList = new List<EventLogRecord>();

			foreach (var part in idArrays)
			{
				var recordObjects = await AsconApi.SubscribeObjectsAsync(part);
				// Each object of a group is converted on a thread-pool task, and the group's
				// records are appended before the next group is subscribed.
				recordList.AddRange(await AsyncHelper.WhenAll(recordObjects.Select(obj => Task.Run(() => GetRecord(obj))), 10));
			}

			return recordList;
		}

		private void SaveRecord(IObjectBuilder builder, IEventType eventType)
		{
			// The author is the current user from the resource cache. CreationDate is the local
			// time at writing, which is the value the date range search compares against.
			builder.SetAttribute("ResourceId", _resourceCacheProvider.CurrentUserId.Serialize());
			builder.SetAttribute("CreationDate", DateTime.Now);
			builder.SetAttribute("EventType", (int)eventType.EventType);
			builder.SetAttribute("SerializedEvent", eventType?.Serialize());

			AsconApi.Apply(builder);
		}

		private static EventLogRecord GetRecord(IDataObject recordObject)
		{
			// A null object becomes a null entry in the result list instead of raising an
			// exception.
			if (recordObject == null)
			{
				return null;
			}

			var record = new EventLogRecord { Id = new Id(recordObject.Id) };
			var attributes = recordObject.Attributes;
			record.CreationDate = attributes.GetAttribute<DateTime>("CreationDate");
			record.ResourceId = ResourceId.Deserialize(attributes.GetAttribute<string>("ResourceId"));

			// The event type is written as int but read back as long. It is cast to EventType and
			// passed with the raw SerializedEvent text to SetEvent.
			var eventType = attributes.GetAttribute<long>("EventType");
			record.SetEvent(attributes.GetAttribute<string>("SerializedEvent"), (EventType)eventType);

			return record;
		}
	}
}
