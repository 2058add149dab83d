/*
 * Builds a tree of resources from the Pilot organisation units and persons, manages roles stored
 * as Pilot objects under one role container, and reads and writes the global resource pool file.
 * GetAllResourcesAsync loads work schedules into a shared field first, then the pool, and only
 * then walks the units, because calendar lookups during the walk read that field. Role edits
 * follow one pattern: subscribe to the role object, rebuild the relevant state from its stored
 * attributes, change it, serialize it back into a string attribute and call Apply on the builder.
 * Role types Default and Admin are guarded against most edits.
 */
namespace Elvedex.SYRELIN.PilotIce.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Ascon.Pilot.SDK;
    using AsconApi;
    using CommonInterfaces;
    using Data.Models;
    using Data.Models.Permissions;
    using Data.Models.Shedule;
    using DatabaseCache;
    using Ru.SYRELIN.Localization.Properties;
    using Stores;

    /// <summary>
    /// Сервис для работы с ресурсами/пользователями/ролями
    /// </summary>
    public class UserService : StoreBase, IUserService
    {
        /// <summary>
        /// Schedule source used only by GetAllResourcesAsync to refresh the cached resource
        /// schedules.
        /// </summary>
        private readonly IScheduleService _scheduleService;
        /// <summary>
        /// Id of the container object whose children are the role objects; taken once from
        /// GlobalObjectsProc at construction.
        /// </summary>
        private readonly Guid _roleContainerId;
        /// <summary>
        /// Id of the object whose "XmlFile" holds the serialized global resource pool records.
        /// </summary>
        private readonly Guid _globalResourcePoolId;
        /// <summary>
        /// Set by GetAllResourcesAsync before the resource tree is built and read by both
        /// GetCalendar overloads; while it is null every resource gets the default working week.
        /// </summary>
        private List<ResourceShedule> _resourceSchedules;

        /// <summary>
        /// Конструктор
        /// </summary>
        public UserService(IScheduleService scheduleRepository, IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc)
            : base(asconApi)
        {
            _scheduleService = scheduleRepository;
            _roleContainerId = globalObjectsProc.RoleContainerId;
            _globalResourcePoolId = globalObjectsProc.GlobalResourcePoolId;
        }

        #region ResourceMethods (IUserService)

        /// <summary>
        /// Получить информацию о текущем пользователе
        /// </summary>
        public async Task<SyrelinUserInfo> GetCurrentUserInfoAsync()
        {
            // The current person's int id is wrapped as a ResourceRole.Resource id, matching the
            // ids RegisterPilotPerson gives persons.
            var currentPersonId = new ResourceId(this.AsconApi.GetCurrentPerson().Id, ResourceRole.Resource);
            if (!ResourceCache.ResourcesLoaded)
            {
                // The cache is filled on first use so the lookup below can find the person.
                await ResourceCache.RefreshResourcesAsync();
            }

            var currentUser = ResourceCache.GetResourceById(currentPersonId);
            // A person missing from the cache yields null rather than a partial user info.
            if (currentUser == null)
                return null;
            var userInfo = new SyrelinUserInfo
            {
                Name = currentUser.Name,
                Id = currentUser.ResourceId,
                IsAdmin = currentUser.IsAdmin,
                Login = currentUser.Login,
                PrimaryResourceId = currentUser.ResourceId
            };
            // Returns the roles assigned to this id, or a list holding only the default role when
            // none is assigned.
            var roles = await this.GetAssignedRolesAsync(userInfo.PrimaryResourceId);
            // An admin person with no admin role among the assigned roles gets an in-memory role
            // that grants ReadWrite on every read/write type and Access on every access/deny type;
            // it is never saved.
            if (currentUser.IsAdmin && roles.All(role => !role.IsAdminRole))
            {
                var fakeAdminRole = new Role(new Id(Guid.Empty), RoleType.Admin) { IsFakeRole = true, Name = "Fake admin role" };
                foreach (var availableType in PermissionUtils.GetAvailableReadWriteTypes())
                {
                    fakeAdminRole.Permissions.Add(
                        availableType,
                        PermissionUtils.CreatePermission(availableType, ReadWritePermissionValue.ReadWrite));
                }

                foreach (var availableType in PermissionUtils.GetAvailableAccessDenyTypes())
                {
                    fakeAdminRole.Permissions.Add(
                        availableType,
                        PermissionUtils.CreatePermission(availableType, AccessDenyPermissionValue.Access));
                }

                // The fake role is added to the list returned above, so it takes part in the
                // aggregation together with the stored roles.
                roles.Add(fakeAdminRole);
            }

            // The user's effective permissions come from all roles combined, including the default
            // or fake role when present.
            userInfo.AggregatePermissions(roles);

            return userInfo;
        }

        public async Task<GetAllResourcesResult> GetAllResourcesAsync()
        {
            // Schedules must be cached before GetResourcesFromPilot runs, since GetCalendar reads
            // _resourceSchedules during the walk.
            var resourceSchedules = await this._scheduleService.GetResourceWorkSchedulesAsync();
            this._resourceSchedules = resourceSchedules;
            // Pool records are keyed by ResourceId so each person or unit can look up its InPool
            // flag and dismissal date.
            var poolDict = await GetGlobalResourcePoolAsync();
            var allResources = GetResourcesFromPilot(poolDict);

            if (allResources.Count == 0)
            {
                // An empty tree stops the load with a localized error instead of returning empty
                // lists.
                throw new ApplicationException(Resources.ResourcesEmptyError);
            }

            // The first top-level resource's calendar becomes the global default plan schedule and
            // the source of the company exception periods.
            this.UpdateGlobalDefaultPlanShedule(allResources.First().Calendar);
            // Exception periods are appended to the global CompanyExceptionSchedule; this method
            // does not clear that list beforehand.
            this.UpdateGlobalCompanyExceptionSchedule(allResources.First().Calendar);

            // The result carries three lists: the full tree, the tree with resources out of the
            // pool or dismissed removed, and the tree with only dismissed resources removed.
            return new GetAllResourcesResult(allResources, this.FilterByPoolAndDismissing(allResources), this.FilterByDismissing(allResources));
        }

        /// <summary>
        /// Получить блокировщика проекта
        /// </summary>
        public SyrelinUserInfo GetLockedUser(object projectId)
        {
            return null;
        }

        public void ReplaceEmployeeAsync(ResourceId sourceResourceId, ResourceId resourceIdReplacingEmployee, string comment)
        {
            throw new NotSupportedException();
        }

        public int CreateResource(Resource resource)
        {
            throw new NotSupportedException();
        }

        public void UpdateResource(Resource resource)
        {
            throw new NotSupportedException();
        }

        public void DeleteResource(ResourceId resourceId)
        {
            throw new NotSupportedException();
        }

        public Resource CreateResourceForCurrentUser(ResourceId resourceId, ResourceId? resourceParentId, ResourceShedule schedule)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region RoleMethods (IUserService)

        /// <summary>
        /// Получить роли
        /// </summary>
        public async Task<List<Role>> GetRolesAsync()
        {
            // Role records already drop duplicate default and admin roles, so at most one of each
            // is returned.
            var roleRecords = await this.GetRoleRecordsAsync();
            return roleRecords.Select(record => record.Role).ToList();
        }

        /// <summary>
        /// Создать роль 
        /// </summary>
        /// <param name="name">наименование</param>
        /// <param name="sortOrder">порядковый номер</param>
        public async Task<Role> CreateRoleAsync(string name, int sortOrder = 2)
        {
            // Sort orders below 2 are rejected here and in SetRoleSortOrdersAsync.
            if (sortOrder < 2)
            {
                throw new InvalidOperationException("Порядковый номер роли не может быть меньше 2");
            }

            // The container must be subscribed before a child object can be created under it.
            var container = await this.AsconApi.SubscribeObjectAsync(_roleContainerId);

            var roleBuilder = this.AsconApi.CreateObject(container, this.AsconApi.GetType("SYRELIN_Role"));
            // The Role takes its id from the newly created data object, so the returned role can
            // be used for later edits straight away.
            var role = new Role(new Id(roleBuilder.DataObject.Id))
            {
                Name = name,
                SortOrder = sortOrder
            };
            // Writes Name, Type and SortOrder and applies the builder, which persists the new
            // object.
            this.SaveRole(roleBuilder, role);

            return role;
        }

        /// <summary>
        /// Удалить роль
        /// </summary>
        public async Task DeleteRoleAsync(Role role)
        {
            // Default and Admin roles cannot be deleted; any other role type falls through to the
            // deletion.
            switch (role.RoleType)
            {
                case RoleType.Default:
                    throw new InvalidOperationException("Невозможно удалить роль по умолчанию");
                case RoleType.Admin:
                    throw new InvalidOperationException("Невозможно удалить роль администратора");
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            this.AsconApi.DeleteObject(roleObject);
            // The deletion is committed with Apply; other edits in this class pass their builder
            // instead of null.
            this.AsconApi.Apply(null);
        }

        /// <summary>
        /// Установить название роли
        /// </summary>
        public async Task SetRoleNameAsync(Role role, string name)
        {
            // Default and Admin role names are fixed; only other role types may be renamed.
            switch (role.RoleType)
            {
                case RoleType.Default:
                    throw new InvalidOperationException("Невозможно изменить название роли по умолчанию");
                case RoleType.Admin:
                    throw new InvalidOperationException("Невозможно изменить название роли администратора");
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            var roleBuilder = this.AsconApi.EditObject(roleObject);
            // The caller's Role object is renamed before saving, so it reflects the new name even
            // if the save fails.
            role.Name = name;
            this.SaveRole(roleBuilder, role);
        }

        /// <summary>
        /// Установить порядковый номер роли
        /// </summary>
        public async Task SetRoleSortOrderAsync(Role role, int sortOrder)
        {
            // Delegates to the batch method so the same type and range checks apply.
            await this.SetRoleSortOrdersAsync(new Dictionary<Role, int> { { role, sortOrder } });
        }

        /// <summary>
        /// Установить порядковые номера ролей
        /// </summary>
        public async Task SetRoleSortOrdersAsync(Dictionary<Role, int> sortOrders)
        {
            // Roles are validated and saved one at a time; if a later entry throws, the earlier
            // entries have already been saved and their Role objects updated.
            foreach (var role in sortOrders.Keys)
            {
                switch (role.RoleType)
                {
                    case RoleType.Default:
                        throw new InvalidOperationException("Невозможно изменить порядковый номер роли по умолчанию");
                    case RoleType.Admin:
                        throw new InvalidOperationException("Невозможно изменить порядковый номер роли администратора");
                }

                // Example: a value of 1 throws, while a value of 2 is saved.
                int sortOrder = sortOrders[role];
                if (sortOrder < 2)
                {
                    throw new InvalidOperationException("Порядковый номер роли не может быть меньше 2");
                }

                var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
                var roleBuilder = this.AsconApi.EditObject(roleObject);
                // The caller's Role object gets the new order before the save.
                role.SortOrder = sortOrder;
                this.SaveRole(roleBuilder, role);
            }
        }

        /// <summary>
        /// Добавить / обновить предоставление разрешения для роли
        /// </summary>
        public async Task SetRolePermissionAsync(Role role, BasePermission permission)
        {
            // Wraps the single permission so the merge-with-stored logic of the batch method
            // applies.
            await this.SetRolePermissionsAsync(role, new[] { permission });
        }

        /// <summary>
        /// Добавить / обновить предоставление разрешений для роли
        /// </summary>
        public async Task SetRolePermissionsAsync(Role role, IEnumerable<BasePermission> permissions)
        {
            // Only the Admin role is blocked; the Default role's permissions can be changed.
            if (role.RoleType == RoleType.Admin)
            {
                throw new InvalidOperationException("Невозможно добавить или изменить разрешение роли администратора");
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            // The in-memory permissions are replaced by what is stored, so stale values on the
            // caller's Role cannot override stored data.
            role.Permissions.Clear();
            foreach (var permission in this.GetRolePermissions(roleObject))
            {
                role.Permissions.Add(permission.PermissionType, permission);
            }

            // Given permissions overwrite stored ones by type. Example: known types A and B,
            // stored {A: ReadWrite}; after loading, the dictionary is {A: ReadWrite, B: Deny}, and
            // setting B to a new value saves both A and B.
            foreach (var permission in permissions)
            {
                role.Permissions[permission.PermissionType] = permission;
            }

            var roleBuilder = this.AsconApi.EditObject(roleObject);
            // The full set, including types still at Deny, is written back.
            this.SaveRolePermissions(roleBuilder, role.Permissions.Values);
        }

        /// <summary>
        /// Удалить разрешение для роли
        /// </summary>
        public async Task RemoveRolePermissionAsync(Role role, BasePermission permission)
        {
            // Default role permissions may be removed; only Admin is blocked.
            if (role.RoleType == RoleType.Admin)
            {
                throw new InvalidOperationException("Невозможно удалить разрешение роли администратора");
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            role.Permissions.Clear();
            // Stored permissions are reloaded first, so only the named type is removed and all
            // other stored values are kept.
            foreach (var p in this.GetRolePermissions(roleObject))
            {
                role.Permissions.Add(p.PermissionType, p);
            }

            // Removing a type drops it from the saved list. On the next read it falls back to its
            // default Deny value.
            role.Permissions.Remove(permission.PermissionType);
            // The reduced set replaces the stored list in full.
            var roleBuilder = this.AsconApi.EditObject(roleObject);
            this.SaveRolePermissions(roleBuilder, role.Permissions.Values);
        }

        public Task<Dictionary<ResourceId, List<Role>>> GetAssignedRolesAsync()
        {
            // Only resources that appear in at least one role record are keys; no default role is
            // added for unassigned resources.
            return this.GetAssignedRolesInnerAsync();
        }

        /// <summary>
        /// Получить роли для заданного ресурса
        /// </summary>
        public async Task<List<Role>> GetAssignedRolesAsync(ResourceId assignedId)
        {
            // The inner method guarantees a key for this id, filling in the default role when
            // nothing is assigned, so the indexer finds it.
            var res = await this.GetAssignedRolesInnerAsync(assignedId);
            return res[assignedId];
        }

        /// <summary>
        /// Назначить роль для ресурса
        /// </summary>
        public async Task AssignRoleAsync(Role role, ResourceId resourceId)
        {
            // The default role is the fallback given to resources with no assignment, so it cannot
            // be assigned explicitly; Admin can be assigned.
            if (role.RoleType == RoleType.Default)
            {
                throw new InvalidOperationException("Невозможно назначить роль по умолчанию");
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            // A set removes duplicate ids that may already be stored.
            var resources = new HashSet<ResourceId>(this.GetRoleResources(roleObject));

            // Add returns false when the resource already has the role; then nothing is saved.
            if (resources.Add(resourceId))
            {
                var roleBuilder = this.AsconApi.EditObject(roleObject);
                this.SaveRoleResources(roleBuilder, resources);
            }
        }

        /// <summary>
        /// Назначить роль для нескольких ресурсов
        /// </summary>
        public async Task AssignRoleAsync(Role role, List<ResourceId> resourceIds)
        {
            // Same rule as the single-resource overload.
            if (role.RoleType == RoleType.Default)
            {
                throw new InvalidOperationException("Невозможно назначить роль по умолчанию");
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            var resources = new HashSet<ResourceId>(this.GetRoleResources(roleObject));

            // Comparing counts before and after the loop shows whether any new id was added, so an
            // unchanged role is not rewritten.
            int initialCount = resources.Count;
            foreach (var resourceId in resourceIds)
            {
                if (!resources.Contains(resourceId))
                {
                    resources.Add(resourceId);
                }
            }

            int currentCount = resources.Count;
            if (initialCount != currentCount)
            {
                var roleBuilder = this.AsconApi.EditObject(roleObject);
                this.SaveRoleResources(roleBuilder, resources);
            }
        }

        /// <summary>
        /// Снять роль для ресурса
        /// </summary>
        public async Task UnassignRoleAsync(Role role, ResourceId resourceId)
        {
            // Default can never be removed; Admin can be removed from anyone except the current
            // user.
            switch (role.RoleType)
            {
                case RoleType.Default:
                    throw new InvalidOperationException("Невозможно снять роль по умолчанию");
                case RoleType.Admin:
                    if (ResourceCache.CurrentUserId == resourceId)
                        throw new InvalidOperationException("Невозможно снять роль администратора для текущего пользователя");
                    break;
                default:
                    break;
            }

            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            var resources = new HashSet<ResourceId>(this.GetRoleResources(roleObject));
            // Remove returns false when the resource did not have the role, and then nothing is
            // saved.
            if (resources.Remove(resourceId))
            {
                var roleBuilder = this.AsconApi.EditObject(roleObject);
                this.SaveRoleResources(roleBuilder, resources);
            }
        }

        /// <summary>
        /// Снять роль для нескольких ресурсов
        /// </summary>
        public async Task UnassignRoleAsync(Role role, List<ResourceId> resourceIds)
        {
            // Unlike the single overload, the role type is checked inside the loop, so an empty
            // list never throws even for the default role.
            var roleObject = await this.AsconApi.SubscribeObjectAsync(role.Id.Value);
            var resources = new HashSet<ResourceId>(this.GetRoleResources(roleObject));

            int initialCount = resources.Count;
            foreach (var resourceId in resourceIds)
            {
                // For the Admin role the current user is skipped without an error, so the other
                // ids are still removed.
                switch (role.RoleType)
                {
                    case RoleType.Default:
                        throw new InvalidOperationException("Невозможно снять роль по умолчанию");
                    case RoleType.Admin:
                        if (ResourceCache.CurrentUserId == resourceId)
                            continue;
                        break;
                    default:
                        break;
                }

                if (resources.Contains(resourceId))
                {
                    resources.Remove(resourceId);
                }
            }

            // When no id was removed the counts match and the role is not rewritten.
            int currentCount = resources.Count;
            if (initialCount != currentCount)
            {
                var roleBuilder = this.AsconApi.EditObject(roleObject);
                this.SaveRoleResources(roleBuilder, resources);
            }
        }

        /// <summary>
        /// Reads every child of the role container and turns each into a Role with its permissions
        /// and assigned resource ids.
        /// </summary>
        private async Task<List<RoleRecord>> GetRoleRecordsAsync()
        {
            var roleRecords = new List<RoleRecord>();
            var container = await this.AsconApi.SubscribeObjectAsync(_roleContainerId);
            // The children are subscribed in one call before they are read.
            var roleObjects = await this.AsconApi.SubscribeObjectsAsync(container.Children, true);
            // These flags keep only the first default role and the first admin role met; later
            // objects of those types are skipped entirely.
            bool defaultRoleAdded = false;
            bool adminRoleAdded = false;
            foreach (var roleObject in roleObjects)
            {
                var role = GetRole(roleObject);
                if (role.IsDefaultRole)
                {
                    if (defaultRoleAdded)
                    {
                        continue;
                    }

                    defaultRoleAdded = true;
                }
                else if (role.IsAdminRole)
                {
                    if (adminRoleAdded)
                    {
                        continue;
                    }

                    adminRoleAdded = true;
                }

                // Each role gets a permission for every known type, either stored or defaulting to
                // Deny.
                foreach (var permission in GetRolePermissions(roleObject))
                {
                    role.Permissions.Add(permission.PermissionType, permission);
                }

                // The assigned ids come from a LINQ Select, so ResourceId parsing runs only when
                // the sequence is enumerated.
                roleRecords.Add(new RoleRecord { Role = role, AssignedIds = GetRoleResources(roleObject) });
            }

            return roleRecords;
        }

        /// <summary>
        /// Builds a Role from the object's attributes, with no permissions or assignments yet.
        /// </summary>
        private static Role GetRole(IDataObject roleObject)
        {
            var id = roleObject.Id;
            var attributes = roleObject.Attributes;
            var name = attributes.GetAttribute<string>("Name");
            // Type and SortOrder are read as long and narrowed; SaveRole writes them as int.
            var roleType = (RoleType)attributes.GetAttribute<long>("Type");
            var sortOrder = (int)attributes.GetAttribute<long>("SortOrder");
            return new Role(new Id(id), roleType)
            {
                Name = name,
                SortOrder = sortOrder
            };
        }

        /// <summary>
        /// Writes the three scalar attributes and applies the builder, which persists the change.
        /// </summary>
        private void SaveRole(IObjectBuilder roleBuilder, Role role)
        {
            roleBuilder.SetAttribute("Name", role.Name);
            roleBuilder.SetAttribute("Type", (int)role.RoleType);
            roleBuilder.SetAttribute("SortOrder", role.SortOrder);
            this.AsconApi.Apply(roleBuilder);
        }

        /// <summary>
        /// Рекорд разрешения для xml сериализации
        /// </summary>
        [Serializable]
        public struct PermissionRecord
        {
            /// <summary>
            /// Тип
            /// </summary>
            [XmlAttribute("PermissionType")]
            public PermissionType Type { get; set; }

            /// <summary>
            /// Значение
            /// </summary>
            [XmlAttribute("PermissionValue")]
            public int Value { get; set; }
        }

        /// <summary>
        /// Every known permission type starts at Deny, and the stored records then
        /// overwrite entries by type. A role with no stored data therefore has every type at its
        /// lowest value. A stored type outside the known lists is still added as a new entry.
        /// </summary>
        private IEnumerable<BasePermission> GetRolePermissions(IDataObject roleObject)
        {
            var dictionary = new Dictionary<PermissionType, BasePermission>();

            foreach (var availableType in PermissionUtils.GetAvailableReadWriteTypes())
            {
                // Add throws if a type is already present, so the two known-type lists must not
                // share a type.
                dictionary.Add(
                    availableType,
                    PermissionUtils.CreatePermission(availableType, ReadWritePermissionValue.Deny));
            }

            foreach (var availableType in PermissionUtils.GetAvailableAccessDenyTypes())
            {
                dictionary.Add(
                    availableType,
                    PermissionUtils.CreatePermission(availableType, AccessDenyPermissionValue.Deny));
            }

            var permissionData = roleObject.GetAttribute<string>("Permissions");
            // A missing or empty attribute deserializes to null and is treated as no records,
            // leaving every type at Deny.
            var records = this.Deserialize<PermissionRecord[]>(permissionData) ?? new PermissionRecord[0];
            foreach (var record in records)
            {
                // The indexer overwrites the Deny default for known types and adds any stored type
                // that is not in the known lists.
                dictionary[record.Type] = PermissionUtils.CreatePermission(record.Type, record.Value);
            }

            return dictionary.Values;
        }

        /// <summary>
        /// Every permission is stored as its type and its numeric InnerValue, the same pair
        /// GetRolePermissions passes to CreatePermission.
        /// </summary>
        private void SaveRolePermissions(IObjectBuilder roleBuilder, IEnumerable<BasePermission> rolePermissions)
        {
            var permissionData = rolePermissions.Select(
                permission => new PermissionRecord { Type = permission.PermissionType, Value = permission.InnerValue })
                .ToArray();

            string permissionsSerialized = this.Serialize(permissionData);
            roleBuilder.SetAttribute("Permissions", permissionsSerialized);
            this.AsconApi.Apply(roleBuilder);
        }

        /// <summary>
        /// Groups roles by the resource ids they are assigned to; with assignedId set, every other
        /// id is filtered out.
        /// </summary>
        async Task<Dictionary<ResourceId, List<Role>>> GetAssignedRolesInnerAsync(ResourceId? assignedId = null)
        {
            var roleRecords = await this.GetRoleRecordsAsync();
            var assignedIds = new Dictionary<ResourceId, List<Role>>();
            foreach (var record in roleRecords)
            {
                foreach (var resourceId in record.AssignedIds)
                {
                    // With no filter, every assigned id becomes a key.
                    if (assignedId.HasValue && resourceId != assignedId)
                    {
                        continue;
                    }

                    if (!assignedIds.ContainsKey(resourceId))
                    {
                        assignedIds.Add(resourceId, new List<Role>());
                    }

                    assignedIds[resourceId].Add(record.Role);
                }
            }

            // A filtered resource with no assigned role gets the default role alone; First throws
            // if no default role record exists.
            if (assignedId.HasValue && !assignedIds.ContainsKey(assignedId.Value))
            {
                var defaultRole = roleRecords.First(record => record.Role.IsDefaultRole).Role;
                assignedIds[assignedId.Value] = new List<Role> { defaultRole };
            }

            return assignedIds;
        }

        /// <summary>
        /// Reads the "Resources" attribute as an array of serialized ids; a null result becomes an
        /// empty sequence.
        /// </summary>
        private IEnumerable<ResourceId> GetRoleResources(IDataObject roleObject)
        {
            var resourceData = roleObject.GetAttribute<string>("Resources");
            var resourceIdData = this.Deserialize<string[]>(resourceData);
            return resourceIdData?.Select(ResourceId.Deserialize) ?? new ResourceId[0];
        }

        /// <summary>
        /// Ids are stored in their serialized string form, and the whole set replaces the previous
        /// value.
        /// </summary>
        private void SaveRoleResources(IObjectBuilder roleBuilder, IEnumerable<ResourceId> resourceIds)
        {
            string resourcesSerialized = this.Serialize(resourceIds.Select(id => id.Serialize()).ToArray());
            roleBuilder.SetAttribute("Resources", resourcesSerialized);
            this.AsconApi.Apply(roleBuilder);
        }

        /// <summary>
        /// Only non-deleted units and persons take part; the first remaining unit is treated as the
        /// organisation root and only its children are walked.
        /// </summary>
        private List<Resource> GetResourcesFromPilot(IDictionary<ResourceId, GlobalResourcePoolRecord> resourcePool)
        {
            var organizationUnits = this.AsconApi.GetOrganisationUnits().Where(unit => !unit.IsDeleted).ToList();
            var organization = organizationUnits.First();
            // Units are indexed by id so children can be looked up during the recursive walk.
            var orgUnitsCache = new Dictionary<int, IOrganisationUnit>();
            foreach (var orgUnit in organizationUnits)
            {
                orgUnitsCache[orgUnit.Id] = orgUnit;
            }

            // Each non-deleted person is mapped to the set of position ids it holds, which the
            // FindPerson lookup uses.
            var personsCache = this.AsconApi.GetPersons().Where(person => !person.IsDeleted).ToDictionary(
                person => person,
                person => new HashSet<int>(person.Positions.Select(position => position.Position)));
            // Shared across the whole walk so each person is registered at most once, even when
            // reachable from several units.
            var processedPersonIds = new HashSet<int>();
            var resources = new List<Resource>();
            // Top-level children get no parent resource, which makes unit nodes GroupCompany
            // resources.
            foreach (var childOrgUnit in orgUnitsCache.FindOrganisationUnits(organization.Children))
            {
                var resource = GetResourceInner(
                    orgUnitsCache,
                    childOrgUnit,
                    personsCache,
                    processedPersonIds,
                    resourcePool);
                // Vacant positions and already-registered persons return null and are left out.
                if (resource != null)
                {
                    resources.Add(resource);
                }
            }

            return resources;
        }

        /// <summary>
        /// Регистрация ресурса
        /// </summary>
        /// <param name="parentResource">родительский ресурс</param>
        /// <param name="person">пилотная персона</param>
        /// <param name="orgUnit">организационный юнит</param>
        private PilotResource RegisterPilotPerson(
            IPerson person,
            IOrganisationUnit orgUnit,
            ISet<int> processedPersonIds,
            IDictionary<ResourceId, GlobalResourcePoolRecord> resourcePool,
            Resource parentResource = null)
        {
            // Add returns false for a person already registered, and that second occurrence yields
            // null.
            if (!processedPersonIds.Add(person.Id))
                return null;

            var resourceId = new ResourceId(person.Id, ResourceRole.Resource);
            GlobalResourcePoolRecord poolRecord;
            // A person with no pool record is treated as in the pool with a default dismissal
            // date.
            if (!resourcePool.TryGetValue(resourceId, out poolRecord))
            {
                poolRecord = new GlobalResourcePoolRecord()
                {
                    ResourceId = resourceId.Serialize(),
                    InPool = true,
                    DismissalDate = default(DateTime)
                };
            }

            // Example: person id 42 gives the Guid 0000002a-0000-0000-0000-000000000000, since
            // only the first four bytes come from the id.
            var pilotResource = new PilotResource(ResourceRole.Resource)
            {
                ResourceId = resourceId,
                // Chat messages name their author by this Guid; a Pilot person has only its int id.
                ResourceGuid = new Guid(person.Id, 0, 0, new byte[8]),
                ParentResourceId = parentResource?.ResourceId,
                Name = person.ActualName,
                Login = person.Login,
                Department = parentResource?.Name,
                Description = orgUnit.Title,
                Calendar = GetCalendar(resourceId, parentResource),
                InPool = poolRecord.InPool,
                IsAdmin = person.IsAdmin,
                IsChief = resourceId == parentResource?.ChiefId,
                IsInactive = person.IsInactive(),
            };

            // Vice persons of the unit become vice resource ids of the same ResourceRole.Resource
            // kind.
            if (orgUnit.VicePersons()?.Count > 0)
            {
                pilotResource.ViceResourceIds = orgUnit.VicePersons().Select(u => new ResourceId(u, ResourceRole.Resource))
                    .ToList();
            }

            // The dismissal date from the pool record, or the default one, is applied after
            // construction.
            pilotResource.DismissResource(poolRecord.DismissalDate);
            return pilotResource;
        }

        /// <summary>
        /// Turns one organisation unit into a resource: a unit with no person is a department or
        /// company node with children, and a unit with a person becomes that unit's person.
        /// </summary>
        private PilotResource GetResourceInner(
            Dictionary<int, IOrganisationUnit> allOrgUnitsCache,
            IOrganisationUnit orgUnit,
            Dictionary<IPerson, HashSet<int>> allPersonsCache,
            ISet<int> processedPersonIds,
            IDictionary<ResourceId, GlobalResourcePoolRecord> resourcePool,
            Resource parentResource = null)
        {
            int orgUnitId = orgUnit.Id;
            // The lookup goes through the position sets built in GetResourcesFromPilot.
            var person = allPersonsCache.FindPerson(orgUnitId);
            if (person == null)
            {
                // A position unit with no person is vacant and adds nothing to the tree.
                if (orgUnit.IsPosition)
                {
                    return null;
                }

                // The role differs between a root unit and a nested unit, but the id always uses
                // ResourceRole.Department, so pool records and schedules for units are keyed the same
                // way at any depth.
                var resourceRole = parentResource == null ? ResourceRole.GroupCompany : ResourceRole.Department;
                var resourceId = new ResourceId(orgUnitId, ResourceRole.Department);
                GlobalResourcePoolRecord poolRecord;
                // A unit with no pool record counts as in the pool; otherwise the record's InPool
                // flag decides.
                var inPool = !resourcePool.TryGetValue(resourceId, out poolRecord) || poolRecord.InPool;
                var pilotResource = new PilotResource(resourceRole)
                {
                    ResourceId = resourceId,
                    ParentResourceId = parentResource?.ResourceId,
                    Name = orgUnit.Title,
                    Calendar = GetCalendar(resourceId, parentResource),
                    InPool = inPool,
                    Resources = new List<Resource>()
                };

                // Children are built with this node as parent, so their calendars can fall back to
                // this node's schedule.
                foreach (var child in allOrgUnitsCache.FindOrganisationUnits(orgUnit.Children))
                {
                    var res = GetResourceInner(
                        allOrgUnitsCache,
                        child,
                        allPersonsCache,
                        processedPersonIds,
                        resourcePool,
                        pilotResource);
                    if (res != null)
                    {
                        pilotResource.Resources.Add(res);
                    }
                }

                return pilotResource;
            }

            // When the person found is not the unit's own person, that unit person is looked up
            // and registered instead; if it is absent from the cache the unit yields null.
            PilotResource result = null;
            if (person.Id == orgUnit.Person())
            {
                result = RegisterPilotPerson(person, orgUnit, processedPersonIds, resourcePool, parentResource);
            }
            else
            {
                int mainPersonId = orgUnit.Person();
                // FirstOrDefault on the dictionary returns a default pair whose Key is null when
                // no person matches.
                var mainPerson = allPersonsCache.FirstOrDefault(x => x.Key.Id == mainPersonId).Key;
                if (mainPerson != null)
                {
                    result = RegisterPilotPerson(mainPerson, orgUnit, processedPersonIds, resourcePool, parentResource);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies each day's work time into a new PlanShedule, makes it the global default and then
        /// builds its date cache.
        /// </summary>
        private void UpdateGlobalDefaultPlanShedule(ResourceShedule calendar)
        {
            var defaultSchedule = new PlanShedule();
            calendar.WorkTime.ForEach(day => defaultSchedule.WorkingDays.Add(
                new WorkingDay(day.Day, day.WorkTime)));
            Elvedex.SYRELIN.Data.Settings.GlobalSettings.DefaultPlanShedule = defaultSchedule;
            Elvedex.SYRELIN.Data.Settings.GlobalSettings.DefaultPlanShedule.InitCacheDates();
        }

        /// <summary>
        /// Copies each temporary period, with its days, into the global company exception schedule;
        /// a null ExceptionSchedule leaves that schedule unchanged.
        /// </summary>
        private void UpdateGlobalCompanyExceptionSchedule(ResourceShedule calendar)
        {
            if (calendar.ExceptionSchedule == null)
                return;

            foreach (TemporaryPeriod period in calendar.ExceptionSchedule.TemporaryWorkTime)
            {
                var temporaryPeriod = new TemporaryPeriod()
                {
                    StartTime = period.StartTime,
                    EndTime = period.EndTime,
                    WorkTime = period.WorkTime,
                    Description = period.Description
                };
                foreach (var exceptionDay in period.Days)
                {
                    temporaryPeriod.Days.Add(exceptionDay);
                }

                Elvedex.SYRELIN.Data.Settings.GlobalSettings.CompanyExceptionSchedule.TemporaryWorkTime.Add(temporaryPeriod);
            }
        }

        /// <summary>
        /// Walks up the ParentResource chain and returns the nearest schedule found, or null when
        /// none exists up to the root.
        /// </summary>
        private ResourceShedule GetCalendar(Resource resource)
        {
            if (resource.ParentResource == null)
                return _resourceSchedules.FirstOrDefault(rs => rs.ResourceId == resource.ResourceId);
            return _resourceSchedules.FirstOrDefault(rs => rs.ResourceId == resource.ResourceId)
                   ?? GetCalendar(resource.ParentResource);
        }

        /// <summary>
        /// Resolves a calendar: the resource's own schedule, else a copy of the nearest ancestor's,
        /// else the default working week.
        /// </summary>
        private ResourceShedule GetCalendar(ResourceId resourceId, Resource parentResource)
        {
            ResourceShedule defaultSchedule = new ResourceShedule()
            {
                WorkTime = WorkingDay.CreateDefaultWorkingWeek()
            };

            // Before schedules are loaded every resource gets the default working week.
            if (_resourceSchedules == null)
                return defaultSchedule;

            var schedule = _resourceSchedules.FirstOrDefault(rs => rs.ResourceId == resourceId);
            if (schedule == null && parentResource != null)
            {
                // The inherited schedule is cloned, so marking it non-individual does not change
                // the ancestor's object; with no ancestor schedule the default week is used.
                schedule = (ResourceShedule)GetCalendar(parentResource)?.Clone() ?? defaultSchedule;
                schedule.IsIndividualCalendar = false;
            }

            // A top-level resource with no schedule of its own gets the default week.
            return schedule ?? defaultSchedule;
        }

        /// <summary>
        /// Returns deep clones of resources that are in the pool and not dismissed; an excluded
        /// node drops its whole subtree. Example: a department out of the pool removes all persons
        /// under it, even those in the pool.
        /// </summary>
        public List<Resource> FilterByPoolAndDismissing(IEnumerable<Resource> resources)
        {
            var result = new List<Resource>();
            foreach (var resource in resources)
            {
                if (resource.InPool && !resource.IsDismissed)
                {
                    // The clone is cast to PilotResource, so every resource in the tree is
                    // expected to be one.
                    var pilotResource = (PilotResource)resource.DeepClone();
                    result.Add(pilotResource);
                    if (resource.HasChild)
                    {
                        // The clone's children are replaced by the filtered copies of the
                        // original's children.
                        pilotResource.Resources = FilterByPoolAndDismissing(resource.Resources);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same walk as FilterByPoolAndDismissing, but only the dismissal flag decides.
        /// </summary>
        public List<Resource> FilterByDismissing(IEnumerable<Resource> resources)
        {
            var result = new List<Resource>();
            foreach (var resource in resources)
            {
                if (!resource.IsDismissed)
                {
                    var pilotResource = (PilotResource)resource.DeepClone();
                    result.Add(pilotResource);
                    if (resource.HasChild)
                    {
                        pilotResource.Resources = FilterByDismissing(resource.Resources);
                    }
                }
            }

            return result;
        }
        #endregion

        #region ResourcePoolStore
        /// <summary>
        /// Serializes all records and writes the file only when the text differs from what is
        /// stored, so an unchanged pool causes no edit.
        /// </summary>
        public async Task SaveGlobalResourcePoolAsync(Dictionary<ResourceId, GlobalResourcePoolRecord> resourceIds)
        {
            var dataObject = await this.AsconApi.SubscribeObjectAsync(this._globalResourcePoolId);
            string currentValue = dataObject.GetFile(AsconApi, "XmlFile", false);
            string outerValue = this.Serialize(resourceIds.Values.ToArray());
            if (currentValue != outerValue)
            {
                var builder = this.AsconApi.EditObject(dataObject);
                builder.UpdateFile("XmlFile", outerValue);
                this.AsconApi.Apply(builder);
            }
        }

        /// <summary>
        /// Reads the pool file; a file that does not deserialize to records gives an empty
        /// dictionary.
        /// </summary>
        public async Task<Dictionary<ResourceId, GlobalResourcePoolRecord>> GetGlobalResourcePoolAsync()
        {
            var dict = new Dictionary<ResourceId, GlobalResourcePoolRecord>();
            var dataObject = await this.AsconApi.SubscribeObjectAsync(this._globalResourcePoolId);
            string value = dataObject.GetFile(AsconApi, "XmlFile", false);
            var records = this.Deserialize<GlobalResourcePoolRecord[]>(value);
            if (records == null)
                return dict;

            foreach (GlobalResourcePoolRecord record in records)
            {
                var resourceId = ResourceId.Deserialize(record.ResourceId);
                // The indexer lets a later record with the same id replace an earlier one instead
                // of throwing.
                dict[resourceId] = record;
            }

            return dict;
        }
        #endregion

        /// <summary>
        /// Pairs a role with the resource ids stored on its object, for grouping in
        /// GetAssignedRolesInnerAsync.
        /// </summary>
        private struct RoleRecord
        {
            public Role Role { get; set; }

            public IEnumerable<ResourceId> AssignedIds { get; set; }
        }
    }
}
