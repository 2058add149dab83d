/*
 * Keeps project plans as objects in Pilot, reached through IAsconApiFacade. Each plan is a
 * "SYRELIN_Plan" object in one of five folders. The folder follows the plan state, the full plan
 * is an XML file named "XmlFile", and the fields used for lists and search are object attributes.
 * Reads subscribe to objects in chunks of 50, deserialize the XML and rebuild a PlanInfo from the
 * attributes. Writes collect changes in object builders, commit them with AsconApi.Apply, and log
 * each state change through IEventLogService. Transaction arguments are accepted but not used, and
 * the synchronous interface members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Ascon.Pilot.SDK;
using Elvedex.Common;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Log;
using Elvedex.SYRELIN.Data.Models.Log.EventTypes;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Async;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.CommonServices.Services.PlanServices;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    /// <summary>
    /// Реализация работы с Планами для клиента PilotIce
    /// </summary>
    public class PlanService : BasePlanService, IPlanService
    {
        private readonly ICustomFieldsService _customFieldsService;
        private readonly IEventLogService _eventLogService;
        private readonly ITaskRecordService _taskRecordService;

        /// <summary>
        /// Indexed by casting PlanServiceFolder to int, so the order of the ids in the constructor
        /// must match that enum's numeric values. For example,
        /// _folderIds[(int)PlanServiceFolder.Deleted] is fop.DeletedId only while Deleted equals 2.
        /// </summary>
        private readonly Guid[] _folderIds;

        /// <summary>
        /// API Pilot
        /// </summary>
        private IAsconApiFacade AsconApi { get; }

        /// <summary>
        /// Passed as MaxResults in GetPlanByProjectIdAsync, and this class never lowers it.
        /// </summary>
        private int _objectQueryMaxCount = int.MaxValue;

        /// <summary>
        /// Конструктор сервилса работы с Планами
        /// </summary>
        /// <param name="taskService">Сервис работы с Задачами</param>
        /// <param name="resourceCacheProvider">Провайдер кеша ресурсов</param>
        /// <param name="asconApi">Сервис работы с Pilot</param>
        public PlanService(ITaskService taskService, IResourceCacheProvider resourceCacheProvider,
            IAsconApiFacade asconApi, ICustomFieldsService customFieldsService,
            IEventLogService eventLogService, FolderObjectsProc fop, ITaskRecordService taskRecordService)
            : base(resourceCacheProvider, taskService)
        {
            AsconApi = asconApi;
            _customFieldsService = customFieldsService;
            _eventLogService = eventLogService;
            _taskRecordService = taskRecordService;

            // Five folder ids fixed at construction. Every folder lookup and the project search in
            // GetPlanByProjectIdAsync use this array.
            _folderIds = new[]
            {
                fop.ActualId, fop.ArchivedId, fop.DeletedId, fop.FinishedId, fop.TemplatesId
            };
        }

        /// <summary>
        /// Создает объекты работы с базой для новых планов
        /// </summary>
        /// <param name="plans"></param>
        /// <param name="folder"></param>
        public async Task CreatePlansAsync(Plan[] plans, PlanServiceFolder folder)
        {
            // A PlanServiceFolder value outside 0..4 throws IndexOutOfRangeException here, before
            // anything is subscribed or created.
            Guid folderId = _folderIds[(int)folder];
            // The folder object is loaded first because it is the parent passed to CreateObject
            // for every new plan.
            IDataObject folderObj = await AsconApi.SubscribeObjectAsync(folderId);

            bool requireSave = false;
            foreach (Plan plan in plans)
            {
                // Each plan is prepared before its attributes and XML are read from it.
                Helper.PreparePlanForSave(plan);
                IObjectBuilder builder = AsconApi.CreateObject(folderObj, AsconApi.GetType("SYRELIN_Plan"));

                // The plan takes the id of its new Pilot object. Later calls such as
                // UpdatePlanStateAsync and SavePlanAsync find the object with new
                // Guid(plan.SaveId).
                plan.SaveId = builder.DataObject.Id.ToString();
                var modifier = new AttributeModifier(builder.DataObject);
                modifier.Modify(PlanAttributeType.Name, plan.ProjectName);
                modifier.Modify(PlanAttributeType.IniciatorId, plan.AutorId.Serialize());
                modifier.Modify(PlanAttributeType.ResponsibleId, plan.ResponsibleId.Serialize());
                modifier.Modify(PlanAttributeType.BaseStartTime, plan.BaseStartTime);
                modifier.Modify(PlanAttributeType.BaseEndTime, plan.BaseEndTime);
                modifier.Modify(PlanAttributeType.ProjectId, plan.ProjectId.SerializeOpt());
                modifier.Modify(PlanAttributeType.PlannedCost, plan.PlannedCost);
                modifier.Modify(PlanAttributeType.PlanState, plan.State);
                modifier.Modify(PlanAttributeType.IsApproved, plan.IsApproved);

                /* ее необходимо сохранять в последнюю очередь */
                builder.UpdateFile("XmlFile", Serialize(plan));

                // Attribute changes go into the builder only after the XML file has been attached.
                modifier.Apply(builder);
                requireSave = true;
            }

            // Apply runs once for the whole batch. With an empty array the folder is still
            // subscribed, but nothing is committed.
            if (requireSave)
            {
                AsconApi.Apply();
            }
        }

        /// <summary>
        /// Обновляет текущее состояние плана
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="transaction">Базовый контекст</param>
        public Task UpdatePlanStateAsync(Plan plan, Transaction transaction)
        {
            // The transaction is ignored, and the call runs the non-transactional overload.
            return UpdatePlanStateAsync(plan);
        }

        /// <summary>
        /// Обновляет текущее состояние плана
        /// </summary>
        /// <param name="plan"></param>
        public async Task UpdatePlanStateAsync(Plan plan)
        {
            // SaveId must be a Guid string, otherwise the Guid constructor throws FormatException.
            Guid planId = new Guid(plan.SaveId);
            PlanServiceFolder folder = GetFolderByState(plan.State);
            Guid folderId = _folderIds[(int)folder];

            // The plan and its target folder are loaded in one subscription, so both are available
            // for the edit and the move below.
            IDataObject[] objects = await AsconApi.SubscribeObjectsAsync(new[] { planId, folderId });

            bool requireSave = false;

            IDataObject planObject = objects.SingleOrDefault(x => x.Id == planId);

            var modifier = new AttributeModifier(planObject);
            // The stored state is read before any change so the event log can report the old
            // value. The attribute is a long and is cast through int to PlanState.
            var initialState = (PlanState)(int)planObject.GetAttribute<long>("State");
            modifier.Modify(PlanAttributeType.PlanState, plan.State, false);
            // An edit is opened only when the modifier reports a real difference, so an unchanged
            // state writes nothing.
            if (modifier.HasChanges)
            {
                IObjectBuilder builder = AsconApi.EditObject(planObject);
                modifier.Apply(builder);
                requireSave = true;
            }

            // The folder follows the state. For example, a plan whose State becomes Finished while
            // it sits in the Actual folder is moved to the Finished folder.
            if (planObject.ParentId != folderId)
            {
                IDataObject newFolder = objects.SingleOrDefault(x => x.Id == folderId);
                if (AsconApi.MoveObject(planObject, newFolder))
                {
                    requireSave = true;
                }
            }

            // The attribute edit and the move are committed together by one Apply. The state
            // change is logged only when at least one of them happened.
            if (requireSave)
            {
                AsconApi.Apply();
                var eventType = new PlanStateEventType
                {
                    PlanId = planId,
                    InitialPlanState = PlanStateEventType.DetermPlanStateType(initialState),
                    NewPlanState = PlanStateEventType.DetermPlanStateType(plan.State)
                };
                await LogPlanStateChanging(eventType);
            }

        }

        /// <summary>
        /// All plan lifecycle events in this class go through this helper to the event log.
        /// </summary>
        private Task LogPlanStateChanging(IEventType logRecord)
        {
            return _eventLogService.LogEvent(logRecord);
        }

        /// <summary>
        /// Обновляет атрибут объекта плана
        /// </summary>
        /// <param name="transaction">Базовый контекст</param>
        /// <param name="plan"></param>
        /// <param name="attributeInfos">Список обновляемых атрибутов</param>
        public Task UpdatePlanAttributesAsync(Transaction transaction, Plan plan,
            params SyrelinPlanAttributeInfo[] attributeInfos)
        {
            // The transaction is ignored, and the call runs the non-transactional overload.
            return UpdatePlanAttributesAsync(plan, attributeInfos);
        }

        /// <summary>
        /// Обновляет атрибут объекта плана
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="attributeInfos">Список обновляемых атрибутов</param>
        public async Task UpdatePlanAttributesAsync(Plan plan, params SyrelinPlanAttributeInfo[] attributeInfos)
        {
            Helper.PreparePlanForSave(plan);

            Guid planId = new Guid(plan.SaveId);
            IDataObject planObject = await AsconApi.SubscribeObjectAsync(planId);

            var modifier = new AttributeModifier(planObject);
            // Each attribute info is applied in turn. If none differs from the stored values,
            // HasChanges stays false and the object is never opened for editing.
            foreach (SyrelinPlanAttributeInfo info in attributeInfos)
            {
                modifier.Modify(info.Type, info.Value, false);
            }

            if (modifier.HasChanges)
            {
                IObjectBuilder builder = AsconApi.EditObject(planObject);
                modifier.Apply(builder);
                // Only this builder is committed, through the Apply(builder) overload.
                AsconApi.Apply(builder);
            }
        }

        /// <summary>
        /// Получить все планы и проекты
        /// </summary>
        /// <returns></returns>
        public async Task<Plan[]> GetPlansAsync(PlanServiceFolder folder)
        {
            // Every child of the folder is treated as a plan and fully loaded, including the
            // post-load processing.
            Id[] ids = await GetPlanIds(folder);
            return await GetPlansDataAsync(ids);
        }

        /// <summary>
        /// Получить все планы и проекты
        /// </summary>
        /// <returns></returns>
        public async Task<List<PlanInfo>> GetPlansInfosAsync(PlanServiceFolder folder)
        {
            // Same folder listing as GetPlansAsync, but only attributes and raw XML are read. No
            // Plan objects are built.
            Id[] ids = await GetPlanIds(folder);
            return await GetPlanInfosAsync(ids);
        }

        private async Task<Id[]> GetPlanIds(PlanServiceFolder folder)
        {
            Guid folderId = _folderIds[(int)folder];
            FileLogger.Log("GetPlans; folder=" + folder, null);
            IDataObject folderObj = await AsconApi.SubscribeObjectAsync(folderId);
            FileLogger.Log("END GetPlans; folder=" + folder, null);

            // The ids come from the folder's child list, and no object type is checked here.
            var planIds = folderObj.Children.Select(x => new Id(x)).ToArray();
            return planIds;
        }

        public async Task<Plan[]> GetPlansDataAsync(Id[] ids, bool fullLoad = true)
        {
            FileLogger.Log("START GetPlansDataAsync; ids=" + string.Join(", ", ids), null);

            // Ids are fetched in groups of 50, one chunk after another. For example, 120 ids
            // become requests of 50, 50 and 20.
            List<List<Id>> idsGroups = ids.ChunkBy(50);

            var plans = new List<Plan>();

            foreach (List<Id> chunk in idsGroups)
            {
                IDataObject[] objs = await AsconApi.SubscribeObjectsAsync(chunk.Select(x => x.Value).ToList());

                // This line logs the full id list, not just the current chunk, once for every
                // chunk.
                FileLogger.Log("OnNext GetPlansDataAsync; ids=" + string.Join(", ", ids), null);

                // Null objects are dropped before parsing, so LoadPlansAsync only receives
                // subscribed objects.
                Plan[] deserializedPlans = await LoadPlansAsync(objs.Where(o => o != null).ToArray(), fullLoad);
                plans.AddRange(deserializedPlans);
            }

            FileLogger.Log("END GetPlansDataAsync; ids=" + string.Join(", ", ids), null);

            // Plans that LoadPlansAsync returned as null are removed from the result.
            return plans.Where(x => x != null).ToArray();
        }

        private async Task<List<PlanInfo>> GetPlanInfosAsync(Id[] ids)
        {
            var infos = new List<PlanInfo>();

            // Same chunking by 50 as GetPlansDataAsync, applied to raw Guids.
            List<List<Guid>> idsGroups = ids.Select(id => id.Value).ChunkBy(50);

            foreach (List<Guid> chunk in idsGroups)
            {
                IDataObject[] objs = await AsconApi.SubscribeObjectsAsync(chunk);

                List<PlanInfo> deserializedPlans = await
                    AsyncHelper.WhenAll(objs.Select(GetPlanInfoAsync), 10);
                infos.AddRange(deserializedPlans);
            }

            // Objects that GetPlanInfoAsync rejected (it returns null for them) are removed here.
            return infos.Where(x => x != null).ToList();
        }

        private async Task<PlanInfo> GetPlanInfoAsync(IDataObject planObject)
        {
            // An object without a parent is skipped and returns null, and GetPlanInfosAsync then
            // drops it.
            if (planObject.ParentId == Guid.Empty)
            {
                return null;
            }

            IDictionary<string, object> attributes = planObject.Attributes;

            // Reading the attributes and the XML file runs on the thread pool. The PlanInfo always
            // grants system read-write access, and IsDeleted is true only when the parent is the
            // Deleted folder.
            return await Task.Run(() => new PlanInfo
            {
                HasSystemReadWriteAccess = true,
                Id = planObject.Id.ToString(),
                Name = attributes.GetAttribute<string>("Name"),
                BaseStartTime = attributes.GetAttribute<DateTime?>("BaseStartTime"),
                BaseEndTime = attributes.GetAttribute<DateTime?>("BaseEndTime"),
                IniciatorId = ResourceId.Deserialize(attributes.GetAttribute<string>("InitiatorId")),
                ResponsibleId =
                    ResourceIdEx.DeserializeOpt(
                        attributes.GetAttribute<string>("ResponsibleId")),
                State = (PlanState)(int)attributes.GetAttribute<long>("State"),
                IsApproved = attributes.GetAttribute<long>("IsApproved").ToBoolean(),
                IsDictionaryAdding = attributes.GetAttribute<long>("IsDictionaryAdding").ToBoolean(),
                PlannedCost = attributes.GetAttribute<double>("PlannedCost"),
                ProjectId = IdExtensions.DeserializeOpt(attributes.GetAttribute<string>("ProjectId")),
                TasksDuration = attributes.GetAttribute<double>("TasksDuration"),
                TasksStartTime = attributes.GetAttribute<DateTime?>("TasksStartTime"),
                TasksEndTime = attributes.GetAttribute<DateTime?>("TasksEndTime"),
                BaseEffort = attributes.GetAttribute<double>("BaseEffort"),
                Priority = attributes.GetAttribute<long>("Priority").ToInt(),
                Data = LoadPlanXml(planObject),
                IsDeleted = planObject.ParentId == _folderIds[(int)PlanServiceFolder.Deleted]
            });
        }

        /// <summary>
        /// A null plan, which LoadPlan returns for a null object, is ignored. Otherwise the author
        /// name is filled from the resource cache when the author exists, and then the base-class
        /// rights, task processing and task-info loading run in that order.
        /// </summary>
        public async Task ProcessAfrerLoadingPlanAsync(Plan plan, bool loadFullTaskInfo = true)
        {
            if (plan == null)
            {
                return;
            }

            var autor = ResourceCache.GetResourceById(plan.AutorId);
            if (autor != null)
            {
                plan.Autor = autor.Name;
            }

            InitUserRights(plan);

            ProcessPlanTasksAfterLoading(plan);

            await FullLoadFromTaskInfoAsync(plan, loadFullTaskInfo);
        }

        /// <summary>
        /// Сохранения объекта Плана
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="transaction">Базовый контекст</param>
        /// <returns></returns>
        public async Task<bool> SavePlanAsync(Plan plan, Transaction transaction)
        {
            // The server copy is compared with the current plan serialized by DataSerializer. An
            // identical string returns false, and nothing is written.
            Helper.PreparePlanForSave(plan);

            Guid planId = new Guid(plan.SaveId);
            IDataObject planObject = await AsconApi.SubscribeObjectAsync(planId);

            string versionOnServer = LoadPlanXml(planObject);
            string versionToSave = DataSerializer.SerealizeData(plan);
            if (versionOnServer == versionToSave)
            {
                FileLogger.Log("Версия плана на сервера совпадает с текущей. Останавливаем сохранение.", plan.ProjectName);
                return false;
            }

            // The base-class merge combines the server and local XML. The file is rewritten only
            // if the merged result differs from the server copy, yet the method returns true in
            // both cases.
            string mergedXml = MergePlanChanges(plan, versionOnServer, versionToSave);
            if (mergedXml != versionOnServer)
            {
                IObjectBuilder builder = AsconApi.EditObject(planObject);
                builder.UpdateFile("XmlFile", mergedXml);
                AsconApi.Apply(builder);
            }
            return true;
        }

        /// <summary>
        /// Создает объект Плана
        /// </summary>
        /// <param name="plan"></param>
        public async Task CreatePlanAsync(Plan plan)
        {
            // The target folder comes from the state. A state that GetFolderByState does not
            // recognise throws ArgumentException before any object is created.
            PlanServiceFolder folder = GetFolderByState(plan.State);
            await CreatePlansAsync(new[] { plan }, folder);
        }

        /// <summary>
        /// Переносит план в папку удаленных
        /// </summary>
        /// <param name="plan"></param>
        public async Task MovePlanToDeletedAsync(Plan plan)
        {
            // The plan and the Deleted folder are subscribed together. If either is missing, the
            // method returns without moving or logging.
            Guid deletedId = _folderIds[(int)PlanServiceFolder.Deleted];
            var ids = new[] { new Guid(plan.SaveId), deletedId };
            IDataObject[] objs = await AsconApi.SubscribeObjectsAsync(ids);

            IDataObject planObject = objs.SingleOrDefault(x => x.Id == new Guid(plan.SaveId));
            IDataObject deletedFolder = objs.SingleOrDefault(x => x.Id == deletedId);
            if (planObject == null || deletedFolder == null)
            {
                return;
            }

            // Apply runs only when MoveObject reports a move. The removal event below is still
            // logged whenever both objects were found.
            if (AsconApi.MoveObject(planObject, deletedFolder))
            {
                AsconApi.Apply();
            }

            var eventType = new PlanStateEventType
            {
                PlanId = planObject.Id,
                InitialPlanState = PlanStateEventType.DetermPlanStateType(plan.State),
                NewPlanState = PlanStateType.IsRemoved
            };

            await LogPlanStateChanging(eventType);
        }

        /// <summary>
        /// Полное удаление проекта из базы
        /// </summary>
        /// <param name="plan"></param>
        /// <returns></returns>
        public async Task FullDeletePlanAsync(Plan plan)
        {
            // Removal runs in this order: custom field values, then journal links, then the plan's
            // tasks. Only after these does the Pilot object itself get deleted and committed.
            await _customFieldsService.DeleteCustomFieldsValues(plan.SaveId);

            var planId = new Guid(plan.SaveId);
            // нужно обновить журнал
            await ResetPlanTaskJournalRecordsAsync(new Id(planId));

            await _taskService.DeletePlanTasksAsync(plan.SaveId);

            IDataObject planObject = await AsconApi.SubscribeObjectAsync(planId);
            AsconApi.DeleteObject(planObject);
            AsconApi.Apply();

            // A full delete is logged as a move from the removed state to the disposed state,
            // whatever the plan's previous state was.
            var eventType = new PlanStateEventType
            {
                PlanId = planId,
                InitialPlanState = PlanStateType.IsRemoved,
                NewPlanState = PlanStateType.IsDisposed
            };

            await LogPlanStateChanging(eventType);
        }

        /// <summary>
        /// Each journal record of the plan has its PlanId cleared to Id.Empty and is saved one at a
        /// time, so the records outlive the deleted plan.
        /// </summary>
        private async Task ResetPlanTaskJournalRecordsAsync(Id planId)
        {
            List<TaskJournalRecord> records = await _taskRecordService.GetPlanJournalRecords(planId, false);
            foreach (TaskJournalRecord record in records)
            {
                record.PlanId = Id.Empty;
                await _taskRecordService.UpdateTaskJournalRecordAsync(record);
            }
        }

        /// <summary>
        /// Возвращает проект обратно из удаленных
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="transaction"></param>
        public async Task RestorePlanFromDeletedAsync(Plan plan, Transaction transaction)
        {
            var planId = new Guid(plan.SaveId);

            // The plan goes back to the folder that matches its current State. For example, a
            // Started plan returns to the Actual folder.
            PlanServiceFolder folder = GetFolderByState(plan.State);
            Guid folderId = _folderIds[(int)folder];

            var ids = new[] { planId, folderId };
            IDataObject[] objs = await AsconApi.SubscribeObjectsAsync(ids);

            IDataObject planObject = objs.SingleOrDefault(x => x.Id == planId);
            IDataObject targetFolder = objs.SingleOrDefault(x => x.Id == folderId);

            // Apply runs only when MoveObject reports a move. The restore event is logged either
            // way.
            if (AsconApi.MoveObject(planObject, targetFolder))
            {
                AsconApi.Apply();
            }

            var eventType = new PlanStateEventType
            {
                PlanId = planId,
                InitialPlanState = PlanStateType.IsRemoved,
                NewPlanState = PlanStateEventType.DetermPlanStateType(plan.State)
            };

            await LogPlanStateChanging(eventType);
        }

        /// <summary>
        /// A null PlanInfo gives null. If Data is blank, the XML is fetched from the server by the
        /// info's Id string, and a missing file also gives null.
        /// </summary>
        public async Task<Plan> InitPlanFromInfoAsync(PlanInfo planInfo)
        {
            if (planInfo == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(planInfo.Data))
            {
                planInfo.Data = await GetPlanXmlAsync(planInfo.Id);
            }

            if (planInfo.Data == null)
            {
                return null;
            }

            Plan plan = null;
            try
            {
                // Deserialization runs on the thread pool, and the info is attached to the
                // resulting plan.
                plan = await Task.Run(() => DataSerializer.DeserializeData<Plan>(planInfo.Data));
                plan.PlanInfo = planInfo;
            }
            catch (Exception e)
            {
                // Any deserialization failure is reported to ErrorHandler with a localized message
                // that includes the plan name, and the method then returns null.
                string msgBase = ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.DeserializePlanError,
                    Ru.SYRELIN.Localization.Properties.Resources.DeserializePlanErrorNetwork);
                string message = string.Format(msgBase, planInfo.Name);
                ErrorHandler.HandleError(message, e);
            }

            return plan;
        }

        public async Task<Plan> GetPlanAsync(string saveId)
        {
            // saveId must be a Guid string. The plan is loaded with full post-processing, because
            // LoadPlansAsync defaults fullLoad to true.
            var id = new Guid(saveId);
            IDataObject planObject = await AsconApi.SubscribeObjectAsync(id);
            if (planObject != null)
            {
                return (await LoadPlansAsync(new[] { planObject })).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Возвращает список имен всех активных проектов в БД
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<string>> GetAllActivePlanNamesAsync()
        {
            var res = Task.Run(() =>
            {
                return (IEnumerable<string>)null;
            });

            return res;
        }

        public async Task<Plan> GetPlanByProjectIdAsync(Guid projectId)
        {
            ISearchService service = AsconApi.GetSearchService();
            IQueryBuilder queryBuilder = service.GetObjectQueryBuilder();
            // The search covers objects under any of the five folders, Deleted and Templates
            // included, whose "ProjectId" string attribute equals the serialized project id.
            queryBuilder
                .MaxResults(_objectQueryMaxCount)
                .Must(ObjectFields.ParentId.BeAnyOf(_folderIds))
                .Must(AttributeFields.String("ProjectId").Be(new Id(projectId).Serialize()));
            ISearchResult searchResult = await AsconApi.SubscribeSearchResultAsync(service.Search(queryBuilder));
            if (searchResult.Total == 0)
            {
                return null;
            }

            // Only the first hit is loaded, and any further plans with the same ProjectId are
            // ignored. A Guid.Empty first result also gives null.
            Guid firstId = searchResult.Result.FirstOrDefault();
            if (firstId == Guid.Empty)
            {
                return null;
            }

            return await GetPlanAsync(firstId.ToString());
        }

        #region Методы, которые у сервера пока не реализованы

        public Plan InitPlanFromInfo(PlanInfo planInfo)
        {
            throw new NotImplementedException();
        }

        [Obsolete("Нужно использовать асинхронную версию")]
        public IEnumerable<PlanInfo> GetActualPlansInfos()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PlanInfo> GetFinishedPlansInfo()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PlanInfo> GetArchivedPlansInfo()
        {
            throw new NotImplementedException();
        }

        public void UpdatePlanState(Plan plan, Transaction transaction)
        {
            throw new NotImplementedException();
        }

        public void UpdatePlanState(Plan plan)
        {
            throw new NotImplementedException();
        }

        public bool SavePlan(Plan plan, Transaction transaction)
        {
            throw new NotImplementedException();
        }

        public void CreatePlan(Plan plan)
        {
            throw new NotImplementedException();
        }

        public void RestorePlanFromDeleted(Plan plan, Transaction transaction)
        {
            throw new NotImplementedException();
        }

        #endregion Методы, которые у сервера пока не реализованы

        #region Блокировки от удаления объектов

        /// <summary>
        /// Returns a new Transaction without contacting Pilot. The Transaction-taking methods of
        /// this class do not use it, and CheckPlanIn does nothing with it.
        /// </summary>
        public Transaction CheckPlanOut(Plan plan)
        {
            return new Transaction();
        }

        public void CheckPlanIn(Transaction transaction)
        {
        }

        #endregion Блокировки от удаления объектов

        /// <summary>
        /// Serializes with XmlSerializer into a string. Only CreatePlansAsync uses this, for the
        /// initial XmlFile, while SavePlanAsync builds its XML with DataSerializer.
        /// </summary>
        private string Serialize(Plan model)
        {
            var serializer = new XmlSerializer(typeof(Plan));
            var sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                serializer.Serialize(writer, model);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Maps a plan state to its storage folder. For example, Planned, Booked and Started all go
        /// to Actual. Any state not listed throws ArgumentException, and nothing maps to Deleted
        /// here.
        /// </summary>
        private PlanServiceFolder GetFolderByState(PlanState state)
        {
            switch (state)
            {
                case PlanState.Planned:
                case PlanState.Booked:
                case PlanState.Started:
                    return PlanServiceFolder.Actual;

                case PlanState.Archived:
                    return PlanServiceFolder.Archived;

                case PlanState.Finished:
                    return PlanServiceFolder.Finished;

                // Moving to the Deleted folder is done only by MovePlanToDeletedAsync.
                case PlanState.Template:
                    return PlanServiceFolder.Templates;

                default:
                    throw new ArgumentException("Неопознанное состояние плана.");
            }
        }

        /// <summary>
        /// Parses the XML file into a Plan and attaches a PlanInfo read from the same attributes as
        /// GetPlanInfoAsync. Unlike that method, it keeps the XML in Data and does not skip
        /// parentless objects.
        /// </summary>
        private Plan LoadPlan(IDataObject plansObj)
        {
            if (plansObj == null)
            {
                return null;
            }

            IDictionary<string, object> attributes = plansObj.Attributes;

            string xml = LoadPlanXml(plansObj);

            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                var serializer = new XmlSerializer(typeof(Plan));
                var deserializedObj = (Plan)serializer.Deserialize(reader);
                // Deleted status is derived only from the parent folder, not from anything stored
                // in the XML.
                deserializedObj.IsDeleted = plansObj.ParentId == _folderIds[(int)PlanServiceFolder.Deleted];

                var info = new PlanInfo
                {
                    Id = plansObj.Id.ToString(),
                    Data = xml,
                    HasSystemReadWriteAccess = true,
                    Name = attributes.GetAttribute<string>("Name"),
                    BaseStartTime = attributes.GetAttribute<DateTime?>("BaseStartTime"),
                    BaseEndTime = attributes.GetAttribute<DateTime?>("BaseEndTime"),
                    IniciatorId = ResourceId.Deserialize(attributes.GetAttribute<string>("InitiatorId")),
                    ResponsibleId = ResourceIdEx.DeserializeOpt(attributes.GetAttribute<string>("ResponsibleId")),
                    State = (PlanState)(int)attributes.GetAttribute<long>("State"),
                    IsApproved = attributes.GetAttribute<long>("IsApproved").ToBoolean(),
                    IsDictionaryAdding = attributes.GetAttribute<long>("IsDictionaryAdding").ToBoolean(),
                    PlannedCost = attributes.GetAttribute<double>("PlannedCost"),
                    ProjectId = IdExtensions.DeserializeOpt(attributes.GetAttribute<string>("ProjectId")),
                    TasksDuration = attributes.GetAttribute<double>("TasksDuration"),
                    TasksStartTime = attributes.GetAttribute<DateTime?>("TasksStartTime"),
                    TasksEndTime = attributes.GetAttribute<DateTime?>("TasksEndTime"),
                    BaseEffort = attributes.GetAttribute<double>("BaseEffort"),
                    Priority = attributes.GetAttribute<long>("Priority").ToInt(),
                    IsDeleted = deserializedObj.IsDeleted
                };

                deserializedObj.PlanInfo = info;
                return deserializedObj;
            }
        }

        private async Task<Plan[]> LoadPlansAsync(IDataObject[] objs, bool fullLoad = true)
        {
            // Each object is parsed in its own thread-pool task, and the tasks are awaited
            // together through AsyncHelper.WhenAll.
            List<Plan> plans = await
                AsyncHelper.WhenAll(
                    objs.Select(o => Task.Run(() => LoadPlan(o))),
                    10);

            // With fullLoad false, plans are returned as parsed, with no author, rights or task
            // processing.
            if (!fullLoad)
            {
                return plans.ToArray();
            }

            // Post-load processing runs one plan at a time, in the order of the loaded list, and
            // tolerates null entries.
            foreach (Plan plan in plans)
            {
                await ProcessAfrerLoadingPlanAsync(plan);
            }
            
            return plans.ToArray();
        }

        /// <summary>
        /// planId is the string form of a Guid, as stored in PlanInfo.Id, and Guid.Parse throws if
        /// it is not.
        /// </summary>
        private async Task<string> GetPlanXmlAsync(string planId)
        {
            IDataObject planObject = await AsconApi.SubscribeObjectAsync(Guid.Parse(planId));
            var xml = LoadPlanXml(planObject);
            return xml;
        }

        /// <summary>
        /// Reads the "XmlFile" attachment, the same name that CreatePlansAsync and SavePlanAsync
        /// write.
        /// </summary>
        private string LoadPlanXml(IDataObject planObject)
        {
            return planObject.GetFile(AsconApi, "XmlFile");
        }
    }
}
