/*
 * Exposes ResourceCache through the IResourceCacheProvider interface, so the cache can be handed
 * around as an instance. Each property and most methods forward unchanged to ResourceCache. Only
 * the nullable-id lookup and UpdateUserRights add logic of their own, and both resolve ids through
 * GetResourceById.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.CommonServices.Services
{
    public class ResourceCacheProvider : IResourceCacheProvider
    {
        public SyrelinUserInfo CurrentUserInfo
        {
            get { return ResourceCache.CurrentUserInfo; }
        }

        public Resource CurrentUser
        {
            get { return ResourceCache.CurrentUser; }
        }

        public ResourceId CurrentUserId
        {
            get { return ResourceCache.CurrentUserId; }
        }

        public bool CurrentUserLoaded
        {
            get { return ResourceCache.CurrentUserLoaded; }
        }

        public List<Resource> AllResourcesTree
        {
            get { return ResourceCache.AllResourcesTree; }
        }

        public List<Resource> AllResourcesList
        {
            get { return ResourceCache.AllResourcesList; }
        }

        public bool ResourcesLoaded
        {
            get { return ResourceCache.ResourcesLoaded; }
        }

        public Task RefreshCurrentUserInfoAsync()
        {
            return ResourceCache.RefreshCurrentUserInfoAsync();
        }

        public Task RefreshResourcesAsync()
        {
            return ResourceCache.RefreshResourcesAsync();
        }

        public Resource GetResourceById(ResourceId resourceId)
        {
            return ResourceCache.GetResourceById(resourceId);
        }

        public Resource GetResourceByGuId(Guid resourceGuid)
        {
            return ResourceCache.GetResourceByGuId(resourceGuid);
        }

        public Resource GetResourceById(ResourceId? resourceId)
        {
            // A null id returns null without any cache lookup.
            if (resourceId == null)
                return null;
            return GetResourceById(resourceId.Value);
        }

        public void ClearCache()
        {
            ResourceCache.ClearCache();
        }

        public void UpdateUserRights(List<UserRight> userRights)
        {
            // While every right gets its User assigned, including null ones, the ids that resolve
            // to null are collected here. RemoveAll then drops every right with one of those ids
            // in a single pass. For example, rights for users 1, 2 and 3, where 2 is unknown,
            // leave rights for 1 and 3 with User set.
            var removeResourceIdList = new HashSet<ResourceId>();
            foreach (var right in userRights)
            {
                var resource = GetResourceById(right.UserId);
                if (resource == null)
                    removeResourceIdList.Add(right.UserId);
                right.User = resource;
            }
            userRights.RemoveAll(right => removeResourceIdList.Contains(right.UserId));
        }

        public ResourceId? GetResourceDepartmentId(Resource resource)
        {
            return ResourceCache.GetResourceDepartmentId(resource);
        }
    }
}
