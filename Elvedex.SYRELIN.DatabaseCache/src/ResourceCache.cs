/*
 * Keeps a static, process-wide snapshot of the current user and of the resource hierarchy, fetched
 * through an IUserService taken from the provider given to SetServices.
 * RefreshCurrentUserInfoAsync and RefreshResourcesAsync may run in either order, because whichever
 * finishes second links the user info to its Resource. RefreshResourcesAsync also rebuilds the id
 * lookup, the parent links and the per-resource roles. The public getters throw
 * ResourceCacheException until their data is loaded, and ClearCache returns everything to that
 * state. Only access to Services is locked; the cached fields and dictionaries are replaced or
 * changed without synchronisation.
 */
#nullable enable
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Common.Exceptions;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;

#endregion

namespace Elvedex.SYRELIN.DatabaseCache {
    public static class ResourceCache {
        /// <summary>
        /// Every read and write of Services in this class takes this lock, so a refresh always
        /// resolves its services from one whole provider.
        /// </summary>
        private static Object _servicesLocker = new Object();
        public static IServiceProvider Services { get; private set; } = null!;

        public static void SetServices(IServiceProvider services) {
            // A null provider is ignored, so the one set earlier stays in use.
            if (services == null) {
                return;
            }

            lock (_servicesLocker) {
                Services = services;
            }
        }

        /// <summary>
        /// These fields stay null until the matching refresh has run; the getters below check for
        /// null and throw instead of returning it.
        /// </summary>
        private static SyrelinUserInfo _currentUserInfo = null!;
        private static Resource _currentUser = null!;
        private static List<Resource> _allResourcesTree = null!;
        private static List<Resource> _allResourcesList = null!;
        private static List<Resource> _allowedResourcesTree = null!;
        private static List<Resource> _allowedResourcesList = null!;

        /// <summary>
        /// Maps each id in the flattened full tree to its Resource; all lookups go through it. It
        /// is readonly, so refreshes clear and refill it in place.
        /// </summary>
        private static readonly Dictionary<ResourceId, Resource> ResourceDictionary = new Dictionary<ResourceId, Resource>();

        /// <summary>
        /// After a role refresh, every key of ResourceDictionary has an entry here, either its
        /// assigned roles or the default role.
        /// </summary>
        private static readonly Dictionary<ResourceId, List<Role>> ResourceRoleDictionary =
            new Dictionary<ResourceId, List<Role>>();

        public static SyrelinUserInfo CurrentUserInfo {
            get {
                if (_currentUserInfo == null) {
                    throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.CurrentUserNotLoaded);
                }

                return _currentUserInfo!;
            }
        }

        public static Resource CurrentUser {
            get {
                if (_currentUser == null) {
                    throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.CurrentUserNotLoaded);
                }

                return _currentUser!;
            }
        }

        /// <summary>
        /// Throws through CurrentUserInfo while no user info is loaded.
        /// </summary>
        public static ResourceId CurrentUserId => CurrentUserInfo.PrimaryResourceId;

        public static bool CurrentUserLoaded => _currentUserInfo != null;

        public static List<Resource> AllResourcesTree {
            get {
                if (_allResourcesTree == null) {
                    throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.ResourceCacheNotLoaded);
                }

                return _allResourcesTree!;
            }
        }

        public static List<Resource> AllResourcesList {
            get {
                if (_allResourcesList == null) {
                    throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.ResourceCacheNotLoaded);
                }

                return _allResourcesList!;
            }
        }

        public static List<Resource> AllowedResourcesTree {
            get {
                if (_allowedResourcesTree == null) {
                    throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.ResourceCacheNotLoaded);
                }

                return _allowedResourcesTree!;
            }
        }

        public static List<Resource> AllowedResourcesList {
            get {
                if (_allowedResourcesList == null) {
                    throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.ResourceCacheNotLoaded);
                }

                return _allowedResourcesList!;
            }
        }

        /// <summary>
        /// Tests only the full tree, which RefreshResourcesAsync assigns first of the four lists.
        /// </summary>
        public static bool ResourcesLoaded => _allResourcesTree != null;

        public static async Task RefreshCurrentUserInfoAsync() {
            IUserService userService;
            lock (_servicesLocker) {
                userService = Services.GetService<IUserService>()!;
            }
            // The result is stored before the null check, so a null reply also clears any user
            // info loaded before.
            _currentUserInfo = (await userService.GetCurrentUserInfoAsync())!;
            if (_currentUserInfo == null) {
                throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.CurrentUserNotLoaded);
            }

            // Without resources, _currentUser keeps its old value, and RefreshResourcesAsync binds
            // it once the resources arrive.
            if (ResourcesLoaded) {
                _currentUser = GetCurrentUser(_currentUserInfo);
            }
        }

        public static async Task RefreshResourcesAsync() {
            IUserService userService;
            lock (_servicesLocker) {
                userService = Services.GetService<IUserService>()!;
            }
            GetAllResourcesResult resources = await userService.GetAllResourcesAsync();

            // The tree forms are kept as returned, and the list forms come from
            // ResourcesTreeToList for flat scans and lookups.
            _allResourcesTree = resources.All!;
            _allResourcesList = _allResourcesTree.ResourcesTreeToList();

            _allowedResourcesTree = resources.Allowed!;
            _allowedResourcesList = _allowedResourcesTree.ResourcesTreeToList();

            // If two resources share an id, the later one in the list wins.
            ResourceDictionary.Clear();
            foreach (Resource resource in _allResourcesList) {
                ResourceDictionary[resource.ResourceId] = resource;
            }

            // Parents are linked in a second pass because a parent may come after its child in the
            // list; a parent id missing from the cache leaves that link unset.
            foreach (Resource resource in _allResourcesList) {
                if (resource.ParentResourceId.HasValue) {
                    if (ResourceDictionary.ContainsKey(resource.ParentResourceId!.Value)) {
                        resource.SetParentResource(ResourceDictionary![resource.ParentResourceId!.Value]);
                    }
                }
            }

            // Rebinds the current user to the newly loaded Resource objects, so it doesn't keep
            // pointing at the replaced ones.
            if (CurrentUserLoaded) {
                _currentUser = GetCurrentUser(CurrentUserInfo);
            }

            // Runs last because the role map is built over the keys of the rebuilt
            // ResourceDictionary.
            await RefreshResoucesRolesAsync();
        }

        private static async Task RefreshResoucesRolesAsync() {
            IUserService userService;
            lock (_servicesLocker) {
                userService = Services.GetService<IUserService>()!;
            }
            List<Role> roleTypes = await userService.GetRolesAsync();

            // With no role types it returns before clearing, so any role map from an earlier
            // refresh stays as it was.
            if (!roleTypes.Any()) {
                return;
            }

            Dictionary<ResourceId, List<Role>?> resourceRoles = await userService.GetAssignedRolesAsync();

            ResourceRoleDictionary.Clear();
            foreach (ResourceId resourceId in ResourceDictionary.Keys) {
                // An assigned list is stored as given, including a null one. Any other resource
                // gets a one-item list with the first role marked IsDefaultRole; if there is none,
                // First throws and leaves the map partly filled.
                if (resourceRoles.ContainsKey(resourceId)) {
                    ResourceRoleDictionary[resourceId] = resourceRoles[resourceId]!;
                } else {
                    //Устанавливаем роль по умолчанию для указанного ресурса
                    ResourceRoleDictionary[resourceId] = new List<Role>() { roleTypes.First(x => x.IsDefaultRole) };
                }
            }
        }

        /// <summary>
        /// Returns the id two levels up. For an employee E under P under D, it returns D's id. It
        /// returns null when E has no parent, when P isn't cached, or when P has no parent.
        /// </summary>
        public static ResourceId? GetResourceDepartmentId(Resource resource) {
            if (!resource.ParentResourceId.HasValue) {
                return null;
            }
            Resource? parent = GetResourceById(resource.ParentResourceId!.Value);
            if (parent == null) {
                return null;
            }
            return parent.ParentResourceId;
        }

        /// <summary>
        /// If the primary resource isn't cached, it warns the user and builds a standalone Resource
        /// from userInfo.Id, name, admin flag and login. That Resource is not added to
        /// ResourceDictionary.
        /// </summary>
        private static Resource? GetCurrentUser(SyrelinUserInfo userInfo) {
            Resource? currentUserResource = GetResourceById(userInfo.PrimaryResourceId);
            if (currentUserResource != null) {
                return currentUserResource;
            }

            ShowCurrentUserNotFound();

            IResourcesFactory resourcesFactory;
            lock (_servicesLocker) {
                resourcesFactory = Services.GetService<IResourcesFactory>()!;
            }
            currentUserResource = resourcesFactory.CreateResource(userInfo.Id, userInfo.Name, ResourceRole.Resource);
            currentUserResource.IsAdmin = userInfo.IsAdmin;
            currentUserResource.Login = userInfo.Login;

            return currentUserResource;
        }

        // Kept apart so that the lookup itself loads no WPF type where no dialog can be shown.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowCurrentUserNotFound() {
            // A modal box that blocks the calling thread until the user closes it.
            MessageBox.Show(Ru.SYRELIN.Localization.Properties.Resources.CurrentUserNotFound,
                Ru.SYRELIN.Localization.Properties.Resources.Warning,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static bool IsCurrentUser(Resource? resource) {
            // A match comes from IsSameEmployee, not from reference equality. A non-null resource
            // with no user loaded makes CurrentUser throw.
            return resource != null && CurrentUser.IsSameEmployee(resource);
        }

        public static bool IsCurrentUser(ResourceId resourceId) {
            // An id missing from the cache gives false.
            return IsCurrentUser(GetResourceById(resourceId));
        }

        public static bool IsSameEmployee(ResourceId? resourceId1, ResourceId? resourceId2) {
            if (resourceId1 == null || resourceId2 == null) {
                return false;
            }

            // Equal ids give true even when neither is cached. Different ids need both to be
            // cached and to resolve to the same employee.
            if (resourceId1 == resourceId2) {
                return true;
            }

            Resource? resource1 = GetResourceById(resourceId1.Value);
            if (resource1 == null) {
                return false;
            }

            Resource? resource2 = GetResourceById(resourceId2.Value);
            if (resource2 == null) {
                return false;
            }

            return resource1.IsSameEmployee(resource2);
        }

        public static List<Resource> GetAllEmployeeResources(ResourceId resourceId) {
            Resource? employeeResource = GetResourceById(resourceId);
            // The dictionary is filled only from _allResourcesList, so a found id means that list
            // is loaded when it is scanned below.
            if (employeeResource == null) {
                return new List<Resource>();
            }

            return _allResourcesList.Where(resource => employeeResource.IsSameEmployee(resource)).ToList();
        }

        public static Resource? GetResourceById(ResourceId resourceId) {
            // Returns null instead of throwing when nothing is loaded.
            return ResourceDictionary.TryGetValue(resourceId, out Resource? resource) 
                ? resource 
                : null;
        }

        public static Resource? GetResourceByGuId(Guid resourceGuid) {
            // A linear scan over the cached resources that returns the first match by GUID, or
            // null.
            return ResourceDictionary?.Values.FirstOrDefault(x => x.ResourceGuid.Equals(resourceGuid));
        }

        /// <summary>
        /// Очищаем кэш
        /// </summary>
        public static void ClearCache() {
            // The lists are emptied before they are dropped, so any list a caller got from the
            // getters is emptied too.
            _currentUserInfo = null!;
            _currentUser = null!;
            ResourceDictionary?.Clear();
            ResourceRoleDictionary?.Clear();
            _allResourcesTree?.Clear();
            _allResourcesTree = null!;
            _allResourcesList?.Clear();
            _allResourcesList = null!;
            _allowedResourcesTree?.Clear();
            _allowedResourcesTree = null!;
            _allowedResourcesList?.Clear();
            _allowedResourcesList = null!;
        }

        /// <summary>
        /// Получение роли сотрудника
        /// </summary>
        public static List<Role> GetAssignedRole(ResourceId resourceId) {
            // An empty role map counts as not loaded, so this also throws after a refresh that
            // found no resources or no role types. An unknown id gets a new empty list, and that
            // list is not stored.
            if (!ResourceRoleDictionary.Any()) {
                throw new ResourceCacheException(Ru.SYRELIN.Localization.Properties.Resources.ResourceCacheNotLoaded);
            }

            return ResourceRoleDictionary.TryGetValue(resourceId, out List<Role>? value) ? value : new List<Role>();
        }
    }
}
