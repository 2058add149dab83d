/*
 * Reads and edits Pilot task objects through IAsconApiFacade and turns them into TaskInfo models
 * for the rest of the program. Searches build a "task_simple" query and pass it to GetTasks, which
 * fetches the found objects in chunks and maps each one through MapAsync. MapAsync pulls people,
 * plan and work ids, state, effort and, for full mapping, attachments from the object's
 * attributes, unless a MapValues instance already supplies a value. Edits follow one order:
 * subscribe to the object, check it with CheckTaskObject, skip if nothing changes, open a builder
 * with EditObject, set values, then Apply. State changes go through SetStateAsync, which checks
 * the requested move against the role-based transition scheme built in the constructor.
 */
using Ascon.Pilot.SDK;
using Elvedex.Common;

using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Async;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices;

using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using IDataObject = Ascon.Pilot.SDK.IDataObject;
using TaskState = Elvedex.SYRELIN.PilotIce.Services.AsconApi.TaskState;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    /// <summary>
    /// Implements ITaskService on top of the Pilot API facade. Several interface members throw
    /// NotSupportedException.
    /// </summary>
    public class TaskService : ITaskService
    {
        /// <summary>
        /// Facade for every Pilot call made here: search, object subscription, editing, states and
        /// people.
        /// </summary>
        private readonly IAsconApiFacade _asconApi;
        /// <summary>
        /// Resource cache passed to MapAsync and used to resolve org-unit holders into resource
        /// ids.
        /// </summary>
        private readonly IResourceCacheProvider _resourceCacheProvider;
        /// <summary>
        /// Allowed state moves, each tied to the roles that may make it. Lookups rely on
        /// StateTransitionKey equality, which ignores role order and accepts a subset of roles.
        /// </summary>
        private readonly HashSet<StateTransitionKey> _stateTransitionScheme;

        /// <summary>
        /// Lazily filled list of people, built by GetPersons. GetTasks sets it back to null so that
        /// each search reloads it.
        /// </summary>
        private List<IPerson> _persons;

        /// <summary>
        /// Equals int.MaxValue, so MaxResults in practice does not cap the number of tasks a search
        /// returns.
        /// </summary>
        private int _taskQueryMaxCount = 2147483647;

        /// <summary>
        /// Builds the transition scheme once per instance. Each key turns its TaskState values into
        /// state Guids through the facade, so the facade must be able to resolve every state listed
        /// here.
        /// </summary>
        public TaskService(IAsconApiFacade asconApi, IResourceCacheProvider resourceCacheProvider)
        {
            _asconApi = asconApi;
            _resourceCacheProvider = resourceCacheProvider;

            // Role names passed to CanTransitState and compared with the role string that callers
            // give to the state-change methods.
            const string initiator = "&initiator";
            const string executor = "&responsible";

            // Executor moves a task forward from Assigned to InProgress and then to OnValidation.
            // Initiator accepts it (Completed), sends it back (Assigned) or reassigns a revoked
            // task. Either role may revoke a task that is still open.
            _stateTransitionScheme = new HashSet<StateTransitionKey>
                {
                    new StateTransitionKey(asconApi, TaskState.Assigned, TaskState.InProgress, new[] {executor}),
                    new StateTransitionKey(asconApi, TaskState.InProgress, TaskState.OnValidation, new[] {executor}),
                    new StateTransitionKey(asconApi, TaskState.OnValidation, TaskState.Completed, new[] {initiator}),
                    new StateTransitionKey(asconApi, TaskState.OnValidation, TaskState.Assigned, new[] {initiator}),
                    new StateTransitionKey(asconApi, TaskState.Revoked, TaskState.Assigned, new[] {initiator}),

                    new StateTransitionKey(asconApi, TaskState.Assigned, TaskState.Revoked, new[] { executor, initiator }),
                    new StateTransitionKey(asconApi, TaskState.InProgress, TaskState.Revoked, new[] { executor, initiator }),
                    new StateTransitionKey(asconApi, TaskState.OnValidation, TaskState.Revoked, new[] { executor, initiator }),
                };
        }

        /// <summary>
        /// Builds a search term that matches tasks in Assigned, InProgress, OnValidation or
        /// Completed. Revoked tasks are left out, so every search that uses this term skips them.
        /// </summary>
        private ISearchTerm GetActualTaskStates()
        {
            return AttributeFields
                .State("state")
                .BeAnyOf(
                    _asconApi.GetState(TaskState.Assigned),
                    _asconApi.GetState(TaskState.InProgress),
                    _asconApi.GetState(TaskState.OnValidation),
                    _asconApi.GetState(TaskState.Completed));
        }

        /// <summary>
        /// Finds tasks in current states where the current user holds the initiator or executor org
        /// unit. Any of the person's positions counts, because both terms receive all of the
        /// positions.
        /// </summary>
        public async Task<List<TaskInfo>> GetAllTasksForCurrentUserAsync()
        {
            var searchService = _asconApi.GetSearchService();
            var organizationUnit = _asconApi.GetCurrentPerson();

            // MustAnyOf joins the two org-unit terms with OR, while Must requires one of the
            // states as well.
            var taskQueryBuilder = searchService
                .GetQueryBuilder(_asconApi, "task_simple")
                .MaxResults(_taskQueryMaxCount)
                .Must(GetActualTaskStates())
                .MustAnyOf(
                    AttributeFields.OrgUnit("initiator").BeAnyOf(organizationUnit.Positions.Select(x => x.Position).ToArray()),
                    AttributeFields.OrgUnit("executor").BeAnyOf(organizationUnit.Positions.Select(x => x.Position).ToArray()));

            var result = await GetTasks(searchService, taskQueryBuilder);

            return result;
        }

        public Task<List<TaskInfo>> GetUnreadTasksForCurrentUserAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads one task with full mapping, attachments included. Returns null if the object
        /// cannot be subscribed or if an InvalidCastException is thrown during mapping. The
        /// exception is logged to file first.
        /// </summary>
        public async Task<TaskInfo> GetTaskInfoAsync(Id taskId)
        {
            try
            {
                // Subscribing waits for the object to be loaded from Pilot. A null result means
                // the task was not found.
                var dataObject = await _asconApi.SubscribeObjectAsync(taskId.Value);

                if (dataObject == null)
                {
                    return null;
                }

                var task = await MapAsync(_asconApi, _resourceCacheProvider, dataObject, isFullMapping: true);

                return task.Value;
            }
            catch (InvalidCastException ex)
            {
                FileLogger.Log("Ошибка при считывании задания " + taskId + "\n" + ex.Message, "");
                return null;
            }
        }


        /// <summary>
        /// Maps many tasks by id into a dictionary keyed by object id. Ids are fetched 50 at a
        /// time. A chunk that returns no objects is skipped, so missing tasks are simply absent
        /// from the result.
        /// </summary>
        public async Task<Dictionary<Id, TaskInfo>> GetTasksInfoAsync(List<Id> taskIds, bool loadFullTaskInfo = true)
        {
            try
            {
                var tasksList = new List<KeyValuePair<Id, TaskInfo>>();

                // For example, 120 ids become chunks of 50, 50 and 20, so the API is asked for at
                // most 50 objects per call.
                var taskIdsChunks = taskIds.ChunkBy(50);

                foreach (var taskIdsChunk in taskIdsChunks)
                {
                    var dataObject = await _asconApi.SubscribeObjectsAsync(taskIdsChunk.Select(x => x.Value).ToArray());

                    if (dataObject == null || !dataObject.Any())
                    {
                        continue;
                    }

                    // loadFullTaskInfo decides whether MapAsync also loads attachments. Mapping a
                    // chunk is handed to AsyncHelper.WhenAll with an argument of 10.
                    tasksList.AddRange(await AsyncHelper.WhenAll(dataObject.Select(taskObj => MapAsync(_asconApi, _resourceCacheProvider, taskObj, isFullMapping: loadFullTaskInfo)), 10));
                }
                // ToDictionary throws ArgumentException when the same id appears twice. Only
                // InvalidCastException is caught below, so that error reaches the caller.
                return tasksList.ToDictionary(p => p.Key, p => p.Value);
            }
            catch (InvalidCastException ex)
            {
                FileLogger.Log("Ошибка при считывании заданий " + taskIds + "\n" + ex.Message, "");
                return null;
            }
        }

        /// <summary>
        /// Creates a task assigned to one person and returns its TaskInfo, or null after the error
        /// has been reported through ErrorHandler. Only a resource with the Resource role can
        /// receive a task; any other role raises ApplicationException, which is caught and handled
        /// below.
        /// </summary>
        public async Task<TaskInfo> GiveTaskAsync(string name, string description, ResourceId resourceId, DateTime endTime, List<Id> documentsIds, double plannedEffort, TaskReportType reportType, string planId, Guid workId, Id? projectId = null)
        {
            try
            {
                if (resourceId.Role != ResourceRole.Resource)
                {
                    throw new ApplicationException(Ru.SYRELIN.Localization.Properties.Resources.ErrorGiveTaskNotUser);
                }

                // A null or empty description is replaced with a single space before the task is
                // created.
                description = !string.IsNullOrEmpty(description) ? description : " ";

                var person = _asconApi.GetPerson(resourceId.Value);
                // A null documentsIds list becomes an empty attachment array.
                var attachmentIds = (documentsIds?.Select(documentId => documentId.Value) ?? new Guid[0]).ToArray();
                var objectBuilder = _asconApi.CreateTask(name, description, person, endTime, attachmentIds);

                // Custom attributes read back by MapAsync and by the plan searches. The report
                // type is stored as its int value and workId as its Guid string.
                objectBuilder.SetAttribute("IsAttached", "attached");
                objectBuilder.SetAttribute("PlannedEffort", plannedEffort);
                objectBuilder.SetAttribute("ReportType", (int)reportType);
                objectBuilder.SetAttribute("PlanId", planId);
                objectBuilder.SetAttribute("WorkId", workId.ToString());

                objectBuilder.SetState(_asconApi.GetState(TaskState.Assigned));

                // Apply commits the builder. The TaskInfo below is built from the builder's
                // DataObject.
                _asconApi.Apply();

                // These values are passed to MapAsync so that the initiator, executor, effort,
                // percent and attachments come from known inputs instead of the new object's
                // attributes. The initiator is the current user. PlanId and WorkId are not set
                // here, so MapAsync reads them from the attributes set above.
                var mapValues = new MapValues
                {
                    Initiator = GetResourceByPerson(_asconApi.GetCurrentPerson()),
                    Executor = GetResourceByPerson(person),
                    PlannedEffort = plannedEffort,
                    RealEffort = 0,
                    Percent = 0,
                    IsAttached = true,
                    AttachedDocumentIds = attachmentIds,
                    AuditorIds = new List<ResourceId>()
                };

                var task = await MapAsync(_asconApi, _resourceCacheProvider, objectBuilder.DataObject, mapValues);

                return task.Value;
            }
            catch (ApplicationException ex)
            {
                ErrorHandler.HandleError(ex);
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(Ru.SYRELIN.Localization.Properties.Resources.ErrorGiveTask, e);
            }

            return null;
        }

        /// <summary>
        /// Moves the task to Assigned. BackTaskToCompletionAsync targets the same state. Every
        /// state method returns true even when SetStateAsync refuses or skips the change.
        /// </summary>
        public async Task<bool> StartTaskAsync(Id taskId, string role)
        {
            await SetStateAsync(taskId, TaskState.Assigned, role);
            return true;
        }

        public async Task<bool> StopTaskAsync(Id taskId, string role)
        {
            await SetStateAsync(taskId, TaskState.Revoked, role);
            return true;
        }

        public async Task<bool> TakeTaskToExecuteAsync(Id taskId, string role)
        {
            await SetStateAsync(taskId, TaskState.InProgress, role);
            return true;
        }

        public async Task<bool> ConfirmFinishedTaskStateAsync(Id taskId, string role)
        {
            await SetStateAsync(taskId, TaskState.Completed, role);
            return true;
        }

        public async Task<bool> BackTaskToCompletionAsync(Id taskId, string role)
        {
            await SetStateAsync(taskId, TaskState.Assigned, role);
            return true;
        }

        public async Task<bool> FinishTaskAsync(Id taskId, string role)
        {
            await SetStateAsync(taskId, TaskState.OnValidation, role);
            return true;
        }

        public Task<bool> HandTaskAsync(Id taskId, string role)
        {
            throw new NotSupportedException();
        }

        public Task MarkTaskAsReadAsync(Id taskId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Renames a task. Nothing is written when the task is missing or its title already equals
        /// name.
        /// </summary>
        public async Task SetTaskNameAsync(Id taskId, string name)
        {
            var originalTask = await _asconApi.SubscribeObjectAsync(taskId.Value);
            if (originalTask == null)
            {
                return;
            }

            var task = await _asconApi.CheckTaskObject(originalTask);
            if (task.GetAttribute<string>("title") == name)
            {
                return;
            }

            var builder = _asconApi.EditObject(task);
            builder.SetAttribute("title", name);

            _asconApi.Apply();
        }

        /// <summary>
        /// Same pattern as SetTaskNameAsync, for the "description" attribute.
        /// </summary>
        public async Task SetTaskDescriptionAsync(Id taskId, string description)
        {
            var originalTask = await _asconApi.SubscribeObjectAsync(taskId.Value);
            if (originalTask == null)
            {
                return;
            }

            var task = await _asconApi.CheckTaskObject(originalTask);
            if (task.GetAttribute<string>("description") == description)
            {
                return;
            }

            var builder = _asconApi.EditObject(task);
            builder.SetAttribute("description", description);

            _asconApi.Apply();
        }

        /// <summary>
        /// Reassigns a task to a person's main position. A non-Resource role throws
        /// ApplicationException to the caller. A missing task or person returns without changes.
        /// </summary>
        public async Task SetTaskExecutorAsync(Id taskId, Resource resource)
        {
            if (resource.ResourceRole != ResourceRole.Resource)
            {
                throw new ApplicationException(Ru.SYRELIN.Localization.Properties.Resources.ErrorGiveTaskNotUser);
            }

            var originalTask = await _asconApi.SubscribeObjectAsync(taskId.Value);
            if (originalTask == null)
            {
                return;
            }

            var task = await _asconApi.CheckTaskObject(originalTask);
            var person = _asconApi.GetPerson(resource.ResourceId.Value);
            if (person == null)
            {
                return;
            }

            // Only the first executor org unit is compared. If it already equals the person's main
            // position, no edit is made.
            if (task?.GetAttribute<int[]>("executor")?.FirstOrDefault() == person.MainPosition.Position)
            {
                return;
            }

            var builder = _asconApi.EditObject(task);
            builder.SetExecutor(person.MainPosition.Position);

            _asconApi.Apply();
        }

        public async Task SetTaskEndTimeAsync(Id taskId, DateTime endTime)
        {
            var originalTask = await _asconApi.SubscribeObjectAsync(taskId.Value);
            if (originalTask == null)
            {
                return;
            }

            var task = await _asconApi.CheckTaskObject(originalTask);
            // The deadline is stored in UTC, so it is compared in local time, like endTime. Only the
            // calendar dates are compared, so a change of time on the same day is not saved.
            var originalTime = task.GetAttribute<DateTime>("deadlineDate").ToLocalTime();
            if (originalTime.Date == endTime.Date)
            {
                return;
            }

            var builder = _asconApi.EditObject(task);
            builder.SetDeadline(endTime, isRelative: false);

            _asconApi.Apply();
        }

        /// <summary>
        /// Detaches every task found for the plan rather than deleting it: PlanId is reset to the
        /// serialized Id.Empty and the state is set to Revoked directly, without the transition
        /// scheme check. Guid.Parse throws FormatException if planId is not a Guid. Each task is
        /// applied on its own.
        /// </summary>
        public async Task DeletePlanTasksAsync(string planId)
        {
            // GetAllTasksForPlan only finds tasks in current states, so tasks already revoked are
            // not touched again.
            var tasks = await GetAllTasksForPlan(new Id(Guid.Parse(planId)));

            foreach (var task in tasks)
            {
                var originalTask = await _asconApi.SubscribeObjectAsync(task.Id.Value);
                var t = await _asconApi.CheckTaskObject(originalTask);
                var builder = _asconApi.EditObject(t);

                builder.SetAttribute("PlanId", Id.Empty.Serialize());
                builder.SetState(_asconApi.GetState(TaskState.Revoked));

                _asconApi.Apply();
            }
        }
        public Task DeleteTaskAsync(Guid workId, Id taskId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens the task object in Pilot through NavigateObject. A missing task is skipped.
        /// </summary>
        public async Task NavigateTaskAsync(Id taskId, TaskStatus state)
        {
            var originalTask = await _asconApi.SubscribeObjectAsync(taskId.Value);
            if (originalTask == null)
            {
                return;
            }
            var task = await _asconApi.CheckTaskObject(originalTask);
            _asconApi.NavigateObject(task.Id);
        }

        /// <summary>
        /// Maps one task object into a key and TaskInfo pair. The key comes from the incoming
        /// obj.Id, while TaskInfo.Id comes from the object returned by CheckTaskObject. Every field
        /// that MapValues can supply is taken from values first and read from attributes only when
        /// values is null or the field is null.
        /// </summary>
        private async Task<KeyValuePair<Id, TaskInfo>> MapAsync(
            IAsconApiFacade asconApi,
            IResourceCacheProvider resourceCacheProvider,
            IDataObject obj,
            MapValues values = null,
            bool isFullMapping = true)
        {
            try
            {
                var taskObject = await asconApi.CheckTaskObject(obj);
                var id = taskObject.Id;
                var attributes = taskObject.Attributes;


                // A bool despite its name. It is true when the "IsAttached" attribute holds any
                // non-blank text, such as the "attached" value written by GiveTaskAsync.
                var isAttachedStr = GetMapValue(values,
                                                task => task.IsAttached,
                                                () => !string.IsNullOrWhiteSpace(attributes.GetAttribute<string>("IsAttached")));
                
                // получаем инициатора
                var iniciator = GetMapValue<Resource>(values,
                                                      task => task.Initiator,
                                                      () => GetResourceByPerson(GetPersonByOrgUnit(
                                                          asconApi,
                                                          (attributes.GetAttribute<int[]>("initiator")?.FirstOrDefault()) ?? attributes.GetAttribute<int>("initiator"))));

                // Initiator and executor are stored either as an int array of org units or as a
                // single int. The first array element is used when the array exists. If that org
                // unit is not a position, GetPersonByOrgUnit returns null and so does the
                // resource.
                var executor = GetMapValue<Resource>(values,
                                                     task => task.Executor,
                                                     () => GetResourceByPerson(GetPersonByOrgUnit(
                                                         asconApi,
                                                         (attributes.GetAttribute<int[]>("executor")?.FirstOrDefault()) ?? attributes.GetAttribute<int>("executor"))));

                var planId = GetMapValue(values,
                                         task => task.PlanId,
                                         () => attributes.GetAttribute<string>("PlanId"));

                var workId = GetMapValue(values,
                                         task => task.WorkId,
                                         () => attributes.GetAttribute<string>("WorkId"));

                // AuditorIds is read from the "auditors" attribute only, and stays null when that
                // attribute is missing. Deadline and assignment dates are copied as stored.
                var taskInfo = new TaskInfo
                {
                    Id = new Id(id),
                    Iniciator = iniciator,
                    IniciatorFullName = iniciator?.Name,
                    Resource = executor,
                    AuditorIds = attributes.GetAttribute<int[]>("auditors")?.Select(i => new ResourceId(i, ResourceRole.Resource)).ToList(),
                    ExecutorFullName = executor?.Name,
                    SendTime = taskObject.GetAttribute<DateTime>("dateOfAssignment"),
                    CriticalTime = taskObject.GetAttribute<DateTime>("deadlineDate"),
                    Text = taskObject.GetAttribute<string>("description"),
                    Subject = taskObject.GetAttribute<string>("title"),
                    IsAttachedTask = isAttachedStr,
                    AttachedDocuments = new List<AttachedDocument>()
                };

                // PlanId and WorkId are set only when their attribute text parses as a Guid;
                // otherwise those properties keep their defaults.
                if (Guid.TryParse(planId, out var g))
                {
                    taskInfo.PlanId = new Id(g);
                }
                if (Guid.TryParse(workId, out var r))
                {
                    taskInfo.WorkId = r;
                }

                MapStatusAndTime(asconApi, taskObject, taskInfo);

                MapJournal(taskObject, taskInfo, values);

                // Partial mapping, used by GetTasks and optionally by GetTasksInfoAsync, stops
                // here and leaves AttachedDocuments as the empty list.
                if (!isFullMapping)
                {
                    return new KeyValuePair<Id, TaskInfo>(new Id(obj.Id), taskInfo);
                }

                await MapAttachmentsAsync(asconApi, taskObject, taskInfo, values);
                return new KeyValuePair<Id, TaskInfo>(new Id(obj.Id), taskInfo);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the person holding the given org unit, or null when the unit is not a position,
        /// such as a department.
        /// </summary>
        private static IPerson GetPersonByOrgUnit(IAsconApiFacade ascon, int id)
        {
            var organizationUnit = ascon.GetOrganisationUnit(id);
            if (!organizationUnit.IsPosition)
            {
                return null;
            }
            return ascon.GetPerson(organizationUnit.Person());
        }

        public async Task<bool> SentChatMessage(TaskInfo task, string message)
        {
            return await Task.Run(() => true);
        }

        public CheckNotificationsResult CheckChangedNotifications()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finds current-state tasks for one plan by matching the "PlanId" string attribute to the
        /// Guid text. For Id.Empty it cannot search on the attribute, so it loads every
        /// current-state task and keeps those whose mapped PlanId equals Id.Empty.
        /// </summary>
        public async Task<List<TaskInfo>> GetAllTasksForPlan(Id plaId)
        {
            var searchService = _asconApi.GetSearchService();

            var taskQueryBuilder = searchService
                .GetQueryBuilder(_asconApi, "task_simple")
                .MaxResults(_taskQueryMaxCount)
                .Must(GetActualTaskStates());

            if (plaId == Id.Empty)
            {
                return (await GetTasks(searchService, taskQueryBuilder)).Where(x => x.PlanId == Id.Empty).ToList();
            }
            taskQueryBuilder
                .Must(AttributeFields.String("PlanId").Be(plaId.Value.ToString()));

            var result = await GetTasks(searchService, taskQueryBuilder);

            return result;
        }

        /// <summary>
        /// Finds tasks assigned within the last 93 days of local time. When actualOnly is true, it
        /// also drops revoked tasks by requiring the current states.
        /// </summary>
        public async Task<List<TaskInfo>> GetAllTasks(bool actualOnly)
        {
            var searchService = _asconApi.GetSearchService();

            var taskQueryBuilder = searchService
                .GetQueryBuilder(_asconApi, "task_simple")
                .MaxResults(_taskQueryMaxCount)
                .Must(AttributeFields.DateTime("dateOfAssignment").BeInRange(DateTime.Now.Subtract(TimeSpan.FromDays(93)), DateTime.Now));

            if (actualOnly)
                taskQueryBuilder.Must(GetActualTaskStates());

            return await GetTasks(searchService, taskQueryBuilder);
        }

        /// <summary>
        /// Runs the query and maps every hit with partial mapping, so attachments are not loaded.
        /// Returns an empty list when nothing is found.
        /// </summary>
        private async Task<List<TaskInfo>> GetTasks(ISearchService searchService, IQueryBuilder taskQueryBuilder)
        {
            ISearchResult taskGuids = await _asconApi.SubscribeSearchResultAsync(searchService.Search(taskQueryBuilder));

            if (taskGuids == null || taskGuids.Total == 0)
            {
                return new List<TaskInfo>();
            }

            // Clears the people cache so that GetPersons reloads it on its next use after this
            // search.
            _persons = null;

            // Results are fetched 15 ids per call. For example, 40 hits become chunks of 15, 15
            // and 10.
            var guidChunks = taskGuids.Result.ChunkBy(15);
            var taskList = new List<KeyValuePair<Id, TaskInfo>>();

            foreach (var guidChunk in guidChunks)
            {
                var dataObjects = await _asconApi.SubscribeObjectsAsync(guidChunk);

                if (dataObjects == null || !dataObjects.Any())
                {
                    continue;
                }

                taskList.AddRange(await AsyncHelper.WhenAll(
                    dataObjects.Select(taskObject => MapAsync(_asconApi, _resourceCacheProvider, taskObject, isFullMapping: false)), 10));
            }

            return taskList.Select(p => p.Value).ToList();
        }

        /// <summary>
        /// Loads the task's attached documents into taskInfo. When values is given, its
        /// AttachedDocumentIds is the source, and null means no attachments. When values is null,
        /// the ids come from the object's attachments.
        /// </summary>
        private static async Task MapAttachmentsAsync(IAsconApiFacade asconApi, IDataObject taskObj, TaskInfo taskInfo, MapValues values)
        {
            if (values != null && values.AttachedDocumentIds == null) //нет вложений
            {
                return;
            }

            var docIds = GetMapValue(values,
                                     task => task.AttachedDocumentIds.ToList(),
                                     () => taskObj.GetAllAttachments().ToList());
            if (docIds.Count == 0)
            {
                return;
            }

            taskInfo.AttachedDocuments = new List<AttachedDocument>();
            // Documents are fetched 50 at a time. Each one is turned into an AttachedDocument by
            // AttachDocumentService.Create inside Task.Run.
            var chunks = docIds.ChunkBy(50);

            foreach (var chunk in chunks)
            {
                var attachedObjects = await asconApi.SubscribeObjectsAsync(chunk);
                taskInfo.AttachedDocuments.AddRange(await AsyncHelper.WhenAll(attachedObjects.Select(o => Task.Run(() => AttachDocumentService.Create(o))), 10));
            }
        }

        /// <summary>
        /// Translates the Pilot state Guid into TaskStatus and PlanningTaskStatus and sets the
        /// dates that apply to that state. A state not listed in the switch keeps the defaults
        /// DontHand and None, with no start or end time.
        /// </summary>
        private static void MapStatusAndTime(IAsconApiFacade asconApi, IDataObject task, TaskInfo taskInfo)
        {
            taskInfo.State = TaskStatus.DontHand;
            taskInfo.PlanningStatus = Data.Models.Task.PlanningTaskStatus.None;

            var status = asconApi.GetState(task.GetAttribute<Guid>("state"));

            switch (status)
            {
                // None is treated like Assigned, so a task with no known state shows as handed
                // out.
                case TaskState.None:
                case TaskState.Assigned:
                    taskInfo.State = TaskStatus.Hand;
                    taskInfo.PlanningStatus = Data.Models.Task.PlanningTaskStatus.Given;
                    break;
                case TaskState.InProgress:
                    taskInfo.StartTime = task.GetAttribute<DateTime>("dateOfAssignment");
                    taskInfo.State = TaskStatus.Start;
                    taskInfo.PlanningStatus = Data.Models.Task.PlanningTaskStatus.Start;
                    break;
                case TaskState.OnValidation:
                    taskInfo.StartTime = task.GetAttribute<DateTime>("dateOfAssignment");
                    taskInfo.EndTime = task.GetAttribute<DateTime>("dateOfCompletion");
                    taskInfo.State = TaskStatus.Ready;
                    taskInfo.PlanningStatus = Data.Models.Task.PlanningTaskStatus.Ready;
                    break;
                case TaskState.Completed:
                    taskInfo.StartTime = task.GetAttribute<DateTime>("dateOfAssignment");
                    taskInfo.EndTime = task.GetAttribute<DateTime>("dateOfCompletion");
                    taskInfo.State = TaskStatus.Finish;
                    taskInfo.PlanningStatus = Data.Models.Task.PlanningTaskStatus.Finish;
                    break;
                case TaskState.Revoked:
                    taskInfo.StartTime = task.GetAttribute<DateTime>("dateOfAssignment");
                    taskInfo.State = TaskStatus.Break;
                    taskInfo.PlanningStatus = Data.Models.Task.PlanningTaskStatus.Break;
                    break;
            }
        }

        /// <summary>
        /// Copies effort figures from values or from attributes. RealEffort is in hours; for
        /// example, 1.5 becomes an ActualDuration of 1 hour 30 minutes. A missing attribute is read
        /// as a double through GetAttribute.
        /// </summary>
        private static void MapJournal(IDataObject taskObj, TaskInfo taskInfo, MapValues values)
        {
            var attributes = taskObj.Attributes;

            var realEffortHours = GetMapValue(values,
                                              task => task.RealEffort,
                                              () => attributes.GetAttribute<double>("RealEffort"));

            taskInfo.ActualDuration = TimeSpan.FromHours(realEffortHours);
            taskInfo.PlannedEffortHoursFromJournal = GetMapValue(values,
                                                                 task => task.PlannedEffort,
                                                                 () => attributes.GetAttribute<double>("PlannedEffort"));
            taskInfo.ComplitePercent = GetMapValue(values,
                                                   task => task.Percent,
                                                   () => attributes.GetAttribute<double>("Percent"));
        }

        /// <summary>
        /// Values known by the caller that override attribute reads in MapAsync. A null field means
        /// "read from the object". The one exception is AttachedDocumentIds, where null means no
        /// attachments.
        /// </summary>
        public class MapValues
        {
            public Resource Initiator;
            public Resource Executor;
            public List<ResourceId> AuditorIds;
            public double? PlannedEffort;
            public double? RealEffort;
            public double? Percent;
            public bool? IsAttached;
            public IEnumerable<Guid> AttachedDocumentIds;
            public string PlanId;
            public string WorkId;
        }

        /// <summary>
        /// Finds the cached PilotResource for a person. An inactive resource is replaced by its
        /// active vice resource when there is one. Returns null for a null person or for a resource
        /// that is not a PilotResource.
        /// </summary>
        private static Resource GetResourceByPerson(IPerson person)
        {
            Resource resourceById = person != null
                ? ResourceCache.GetResourceById(new ResourceId(person.Id, ResourceRole.Resource))
                : null;

            if (resourceById == null || !(resourceById is PilotResource pilotResource))
            {
                return null;
            }

            if (!pilotResource.IsInactive)
            {
                return pilotResource;
            }
            
            return pilotResource.GetActiveViceResource() ?? pilotResource;
        }

        /// <summary>
        /// Resolves org-unit positions to resource ids. Deleted and non-position units are skipped.
        /// For each remaining position, the first cached person holding it is looked up in the
        /// resource cache, and units with no holder or no cached resource add nothing.
        /// </summary>
        private List<ResourceId> GetResourcesByOrganisationUnit(IEnumerable<IOrganisationUnit> organisationUnits, IResourceCacheProvider resourceCacheProvider)
        {
            var result = new List<ResourceId>();

            if (organisationUnits == null)
            {
                return result;
            }

            foreach (var organisationUnit in organisationUnits)
            {
                if (organisationUnit.IsDeleted || !organisationUnit.IsPosition)
                {
                    continue;
                }

                var person = GetPersons().FirstOrDefault(candidate => candidate.Positions.Any(position => position.Position == organisationUnit.Id))?.Id;
                if (person != null)
                {
                    var user = resourceCacheProvider.GetResourceById(new ResourceId(person.Value, ResourceRole.Resource));
                    if (user != null)
                    {
                        result.Add(user.ResourceId);
                    }
                }

            }

            return result;
        }

        // Получить всех пользователей подразделения.
        private static List<ResourceId> GetResourcesByDepartment(Resource departmentResource)
        {
            var result = new List<ResourceId>();
            if (departmentResource == null || !departmentResource.HasChild)
            {
                return result;
            }

            // A group adds its members through recursion and then adds itself, so nested groups
            // appear in the result along with their members.
            foreach (var resource in departmentResource.Resources)
            {
                if (resource.IsGroup)
                {
                    result.AddRange(GetResourcesByDepartment(resource));
                }

                result.Add(resource.ResourceId);
            }

            return result;
        }

        /// <summary>
        /// Reference-type variant. A non-null value from values wins, and otherwise the attribute
        /// reader is called. The reader is never called when values supplies a value.
        /// </summary>
        private static TValue GetMapValue<TValue>(MapValues values, Func<MapValues,TValue> getValue, Func<TValue> getObjectValue)
            where TValue : class
        {
            if (values == null)
            {
                return getObjectValue();
            }

            var value = getValue(values);
            return value ?? getObjectValue();
        }

        /// <summary>
        /// Value-type variant for nullable fields such as PlannedEffort. For example,
        /// values.Percent = 0 returns 0 without reading "Percent", while null falls back to the
        /// attribute.
        /// </summary>
        private static TValue GetMapValue<TValue>(MapValues values, Func<MapValues, TValue?> getValue, Func<TValue> getObjectValue)
            where TValue : struct
        {
            if (values == null)
            {
                return getObjectValue();
            }

            var value = getValue(values);
            return value.HasValue ? value.Value : getObjectValue();
        }

        /// <summary>
        /// Moves a task to the requested state if the role allows it. A missing task, a refused
        /// move or a task already in that state leads to no edit.
        /// </summary>
        private async Task SetStateAsync(Id taskId, TaskState state, string role)
        {
            var guidState = _asconApi.GetState(state);

            var originalTask = await _asconApi.SubscribeObjectAsync(taskId.Value);
            if (originalTask == null)
            {
                return;
            }
            var task = await _asconApi.CheckTaskObject(originalTask);
            
            // The key carries the single caller role. Thanks to the subset rule in Equals,
            // "&initiator" matches the scheme's revoke entries, which list both roles.
            var transition = new StateTransitionKey(_asconApi, task.GetState(), guidState, new[] { role });
            // The scheme is checked only when From differs from To and CanTransitState allows the
            // move for the role. If CanTransitState reports no move, this block is skipped and the
            // state is still written below.
            if (transition.HasTransitions() && !_stateTransitionScheme.Contains(transition))
            {
                ShowRefusedTransition(transition);

                // A refused move resets the target to the current state, so the equality check
                // below returns without editing.
                guidState = task.GetState();
            }

            if (task.GetState() == guidState)
            {
                return;
            }

            var builder = _asconApi.EditObject(task);
            builder.SetState(guidState);

            _asconApi.Apply();
        }

        /// <summary>
        /// Tells the user that the workflow scheme refuses the move. Kept apart, and not inlined, so
        /// that the message box's types are loaded only when it is shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowRefusedTransition(StateTransitionKey transition)
        {
            MessageBox.Show(
                $"Невозможно задание в {transition.ToMessage}, которое было {transition.FromMessage}.",
                Ru.SYRELIN.Localization.Properties.Resources.Error,
                MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Builds the people list once and wraps each IPerson in PilotPerson. The list is reused
        /// until GetTasks clears it.
        /// </summary>
        private List<IPerson> GetPersons()
        {
            return _persons ?? (_persons = _asconApi.GetPersons().Select<IPerson, IPerson>(p => new PilotPerson(p)).ToList());
        }

        /// <summary>
        /// Key for a state move between two state Guids plus the roles allowed to make it. It also
        /// keeps the readable state names used in the refusal message.
        /// </summary>
        public class StateTransitionKey : IEquatable<StateTransitionKey>
        {
            private readonly string[] _roles;
            private readonly IAsconApiFacade _asconApi;

            public StateTransitionKey(IAsconApiFacade asconApi, TaskState from, TaskState to, IEnumerable<string> roles)
                : this(asconApi, asconApi.GetState(from), asconApi.GetState(to), roles)
            {
            }

            public StateTransitionKey(IAsconApiFacade asconApi, Guid from, Guid to, IEnumerable<string> roles)
            {
                _asconApi = asconApi;
                From = from;
                To = to;
                _roles = roles.ToArray();

                // Both names are resolved once here from the facade's TaskState for each Guid.
                FromMessage = _asconApi.GetState(@from).ToString();
                ToMessage = _asconApi.GetState(to).ToString();
            }

            public Guid From { get; }
            public Guid To { get; }
            public string ToMessage { get; }
            public string FromMessage { get; }

            /// <summary>
            /// False when the move changes nothing or when the facade allows it for none of the
            /// roles.
            /// </summary>
            public bool HasTransitions() => From != To && _roles.Any(r => _asconApi.CanTransitState(From, To, r));

            public bool Equals(StateTransitionKey other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // Roles match when either list contains all of the other's roles. For example,
                // {"&responsible"} equals {"&responsible", "&initiator"}.
                return
                    From.Equals(other.From) &&
                    To.Equals(other.To) &&
                    (_roles.All(r => other._roles.Contains(r)) || other._roles.All(r => _roles.Contains(r)));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // An exact type match is required, so an instance of a derived type never equals a
                // StateTransitionKey.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((StateTransitionKey) obj);
            }

            /// <summary>
            /// Only From and To are hashed, because Equals lets different role lists be equal and
            /// their hashes must still agree.
            /// </summary>
            public override int GetHashCode()
            {
                return (From.GetHashCode()*397) ^ To.GetHashCode();
            }
        }
    }
}
