/*
 * Wraps a plan with its custom field descriptions, custom field values, source database name and
 * version for XML serialization, and turns a deserialized copy back into a plan that fits the
 * current database. GetAdjustedForDataBasePlan is the entry point. It strips outer links and
 * attachments from tasks, then takes one of two paths. If the source database differs, it resets
 * authorship, rights, schedules and the project link to the current user; otherwise it rebinds
 * rights to resources that still exist. It then gives every task a single current-user right, sets
 * the state of plans without a saved version, aligns custom fields with the local ones, deploys
 * tasks and clears SaveId. The integer Id is stored in Plan.SaveId, and NewId maps it through the
 * shared IdMapper.ObjectIds dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.Data.Models
{
    public class SerializablePlan
    {
        /// <summary>
        /// Holds NewId for plans whose Id is zero or negative; the getter reads it only in that
        /// case.
        /// </summary>
        private Id _newId;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to rebuild the object before it fills in
        /// the properties from XML.
        /// </summary>
        public SerializablePlan()
        {
        }

        /// <summary>
        /// The lists are stored by reference, so later guid and value changes made by
        /// AdjustCustomFields affect the caller's lists.
        /// </summary>
        public SerializablePlan(Plan plan, List<PlanCustomField> customFieldDescriptions, List<BaseCustomField> customFields, string dataBaseName, string syrelinVersion)
        {
            Plan = plan;
            CustomFieldDescriptions = customFieldDescriptions;
            CustomFields = customFields;
            DataBaseName = dataBaseName;
            SyrelinVersion = syrelinVersion;
        }

        /// <summary>
        /// Parses Plan.SaveId as an integer and returns 0 when it is null or not numeric, so "42"
        /// gives 42 and "abc" gives 0. Setting it writes the decimal string back into SaveId.
        /// </summary>
        [XmlIgnore]
        public int Id
        {
            get
            {
                int res;
                return int.TryParse(Plan.SaveId, out res) ? res : 0;
            }
            set
            {
                Plan.SaveId = value.ToString();
            }
        }

        [XmlIgnore]
        public Id NewId
        {
            get
            {
                // A positive Id is looked up by its string form, so Id 42 uses key "42"; a missing
                // key returns Id.Empty, not _newId.
                if (Id > 0)
                {
                    Id newId;
                    return IdMapper.ObjectIds.TryGetValue(Id.ToString(), out newId) ? newId : Data.Models.Id.Empty;
                }
                else
                    return _newId;
            }
            set
            {
                // The field is written only for a non-positive Id, but the map entry is written in
                // every case, keyed by Id's string, so Id 0 writes key "0".
                if (Id <= 0)
                    _newId = value;

                if (IdMapper.ObjectIds.ContainsKey(Id.ToString()))
                    IdMapper.ObjectIds[Id.ToString()] = value;
                else
                {
                    IdMapper.ObjectIds.Add(Id.ToString(), value);
                }
            }
        }

        [XmlElement("plan")]
        public Plan Plan { get; set; }

        /// <summary>
        /// Passes straight through to Plan, so reading or writing it needs Plan to be set.
        /// </summary>
        public PlanInfo PlanInfo
        {
            get
            {
                return Plan.PlanInfo;
            }
            set
            {
                Plan.PlanInfo = value;
            }
        }

        /// <summary>
        /// Written as a CustomFieldDescriptions element with one CustomFieldDescription child per
        /// entry; AdjustCustomFields may rewrite the guids in it.
        /// </summary>
        [XmlArray("CustomFieldDescriptions")]
        [XmlArrayItem("CustomFieldDescription")]
        public List<PlanCustomField> CustomFieldDescriptions { get; set; }

        [XmlArray("CustomFields")]
        [XmlArrayItem("CustomField")]
        public List<BaseCustomField> CustomFields { get; set; }

        /// <summary>
        /// Compared with the target database name to choose between the reset path and the
        /// rebinding path.
        /// </summary>
        public string DataBaseName { get; set; }

        public string SyrelinVersion { get; set; }

        /// <summary>
        /// The order of steps matters. Task links are stripped in both cases, and
        /// RemoveTaskItemsRights runs after either branch, replacing any task rights set there.
        /// AdjustCustomFields expects CustomFieldDescriptions and CustomFields to be non-null.
        /// SaveId is cleared last, so on the returned plan Id reads 0.
        /// </summary>
        public Plan GetAdjustedForDataBasePlan(string dataBaseName, Resource currentUser, List<Resource> resources, List<PlanCustomField> customFieldDescriptions)
        {
            CommonAdjustTaskItems(currentUser);

            // The comparison is ordinal and case-sensitive; any difference sends the plan down the
            // reset path instead of matching against resources.
            if (dataBaseName != DataBaseName)
            {
                AdjustTaskItems(currentUser);
                AdjustUserRights(currentUser);
                AdjustAuthor(currentUser);

                ClearResourceSchedules();
                RemoveProject();
            }
            else
            {
                // Same database: rights and author are kept only where their resource is still in
                // the list, and are rebound to those Resource objects.
                UpdateAuthor(currentUser, resources);
                UpdatePlanUserRights(resources, currentUser);
                UpdateTasksUserRights(resources);
            }

            RemoveTaskItemsRights(currentUser);
            UpdatePlanForBySavedVersion();

            AdjustCustomFields(customFieldDescriptions);
            Helper.DeployPlansTasks(Plan);

            Plan.SaveId = null;

            return Plan;
        }

        private void RemoveTaskItemsRights(Resource currentUser)
        {
            foreach (var taskItem in Plan.TaskItems)
            {
                taskItem.UserRights.Clear();
                // Whichever branch ran, each task ends with exactly one right: the current user
                // with ReadWrite, Deny and ReadWrite levels.
                taskItem.UserRights.Add(new UserRight(currentUser, AccessLevel.ReadWrite, AccessLevel.Deny, AccessLevel.ReadWrite));
            }
        }

        private void UpdatePlanForBySavedVersion()
        {
            // Applies only to non-template plans with no saved version. A set BaseStartTime marks
            // the plan started with real-hours reports, and a missing responsible falls back to
            // the author.
            if (string.IsNullOrEmpty(Plan.SavedVersion) && Plan.State != PlanState.Template)
            {
                if (Plan.BaseStartTime != null)
                {
                    Plan.State = PlanState.Started;
                    Plan.TaskReportType = TaskReportType.RealHoursReport;
                }
                if (Plan.PlanInfo.ResponsibleIdString == null)
                {
                    Plan.ResponsibleId = Plan.AutorId;
                }
            }
        }

        private void UpdateTasksUserRights(List<Resource> resources)
        {
            foreach (var taskItem in Plan.TaskItems)
            {
                // Ids are collected first and removed after the loop, because removing from a List
                // during foreach throws InvalidOperationException.
                var removeList = new List<ResourceId>();
                foreach (var userRight in taskItem.UserRights)
                {
                    var resource = resources.FindResource(userRight.UserId);
                    if (resource != null)
                    {
                        userRight.User = resource;
                    }
                    else
                    {
                        removeList.Add(userRight.UserId);
                    }
                }

                foreach (var removeId in removeList)
                {
                    // First removes one matching right per listed id, so an id that appeared twice
                    // is listed twice and both entries go.
                    var removeItem = taskItem.UserRights.First(ur => ur.UserId == removeId);
                    taskItem.UserRights.Remove(removeItem);
                }
            }
        }

        private void UpdateAuthor(Resource currentUser, IEnumerable<Resource> resources)
        {
            // Authorship moves to the current user only when the stored author is not among the
            // resources; this also clears the responsible.
            if (resources.FindResource(Plan.AutorId) == null)
            {
                AdjustAuthor(currentUser);
            }
        }

        private void UpdatePlanUserRights(List<Resource> resources, Resource currentUser)
        {
            var removeList = new List<ResourceId>();
            foreach (var userRight in Plan.UserRights)
            {
                var resource = resources.FindResource(userRight.UserId);
                if (resource != null)
                {
                    userRight.User = resource;
                }
                else
                {
                    removeList.Add(userRight.UserId);
                }
            }

            foreach (var removeId in removeList)
            {
                var removeItem = Plan.UserRights.First(ur => ur.UserId == removeId);
                Plan.UserRights.Remove(removeItem);
            }

            // Appended after filtering in every case, so a current user who already held a right
            // keeps both entries.
            Plan.UserRights.Add(new UserRight(currentUser, AccessLevel.ReadWrite, AccessLevel.Deny, AccessLevel.ReadWrite));
        }

        private void ClearResourceSchedules()
        {
            if (Plan.Calendar != null)
            {
                Plan.Calendar.UseResourcesPool = false;
                // Schedules are cleared only when a calendar exists, and the null-conditional call
                // skips a null schedule list.
                Plan.Calendar.ResourceShedules?.Clear();
            }
        }

        /// <summary>
        /// Удалить проект
        /// </summary>
        private void RemoveProject()
        {
            Plan.ProjectId = null;
        }

        /// <summary>
        /// Удалить прочие записи полномочий и установить новые
        /// </summary>
        private void AdjustUserRights(Resource currentUser)
        {
            Plan.UserRights.Clear();
            Plan.UserRights.Add(new UserRight(currentUser, AccessLevel.ReadWrite, AccessLevel.Deny, AccessLevel.ReadWrite));
        }

        private void AdjustAuthor(Resource currentUser)
        {
            // Together with the author change, the responsible is cleared.
            Plan.AutorId = currentUser.ResourceId;
            Plan.ResponsibleId = null;
        }

        private void CommonAdjustTaskItems(Resource currentUser)
        {
            foreach (var task in Plan.TaskItems)
            {
                // Runs on both paths: every task loses its outer task links and its attached
                // documents.
                task.OuterTaskId = null;
                task.OuterTaskToPlanningId = null;
                task.AttachedDocuments = null;
            }
        }

        /// <summary>
        /// Удалить прочие записи полномочий и установить новые
        /// </summary>
        private void AdjustTaskItems(Resource currentUser)
        {
            foreach (var task in Plan.TaskItems)
            {
                // Resets resources, subplan link and all authorship fields, so tasks refer only to
                // the current user.
                task.Resources = string.Empty;
                task.Author = currentUser.Name;
                task.Iniciator = currentUser;
                task.AuthorId = currentUser.ResourceId;
                task.PlanAuthorId = currentUser.ResourceId;
                task.SubPlanId = string.Empty;
                task.UserRights.Clear();
                task.UserRights.Add(new UserRight(currentUser, AccessLevel.ReadWrite, AccessLevel.Deny, AccessLevel.ReadWrite));
            }
        }

        /// <summary>
        /// Подгоняет кастомные поля плана под данную базу данных
        /// </summary>
        /// <param name="planCustomFields">Кастомные поля объекта в текущей базе данных</param>
        private void AdjustCustomFields(List<PlanCustomField> planCustomFields)
        {
            foreach (var planCustomField in planCustomFields)
            {
                // Matching is by guid first, then by name. For example, take a local field
                // Priority with guid A and an imported description Priority with guid B. No guid
                // matches, the name match finds B, and since no local field uses B, the
                // description and its values are renamed to A.
                var fieldDescription = CustomFieldDescriptions.FirstOrDefault(x => x.GuidId == planCustomField.GuidId);

                if (fieldDescription == null)
                {
                    //если не найдено по GUID, то ищем по имени
                    fieldDescription = CustomFieldDescriptions.FirstOrDefault(x => x.Name == planCustomField.Name);
                    //если нет в текущей бд и GUID'ы не совпадают - присваиваем Guid в традиционном объекте
                    if (fieldDescription == null || planCustomFields.Any(x => x.GuidId == fieldDescription.GuidId))
                        continue;

                    //меняем локально GUID кастомных полей
                    foreach (var customField in CustomFields)
                    {
                        if (fieldDescription.GuidId == customField.GuidId)
                        {
                            customField.GuidId = planCustomField.GuidId;
                        }
                    }

                    //меняем GUID кастомного поля
                    fieldDescription.GuidId = planCustomField.GuidId;
                }

                //проверяем тип значения
                var value = CustomFields.FirstOrDefault(x => x.GuidId == planCustomField.GuidId && x.FieldType != planCustomField.Type);

                if (value != null)
                {
                    var newValue = BaseCustomField.ChangeCustomFieldType(value, planCustomField.Type);
                    // When conversion fails, String becomes an empty string and Double becomes 0;
                    // for other types newValue stays null and the value is dropped.
                    if (newValue == null)
                    {
                        switch (planCustomField.Type)
                        {
                            case CustomFieldType.String:
                                newValue = new StringCustomField(string.Empty) { GuidId = value.GuidId };
                                break;
                            case CustomFieldType.Double:
                                newValue = new DoubleCustomField(0) { GuidId = value.GuidId };
                                break;
                        }
                    }
                    CustomFields.Remove(value);
                    // A replacement is added at the end of the list, not at the old value's
                    // position.
                    if (newValue != null)
                        CustomFields.Add(newValue);
                }
            }

            //удаляем значения кастомных полей, отсутствующих в базе
            CustomFields.RemoveAll(x => planCustomFields.FirstOrDefault(y => y.GuidId == x.GuidId) == null);

        }
    }
}
