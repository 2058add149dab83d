/*
 * Resolves effective plan access from a list of user rights held against resources in the cached
 * resource hierarchy. MaxRights picks the strongest right by its real access, and
 * GetUserRightForResource combines a resource's own right with the right inherited from its
 * ancestors through ParentResourceId. The current-user and read or read/write checks build on
 * that, falling back to role-based default plan permissions when no explicit access is found.
 * Results depend on ResourceCache having the current user loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.Extensions
{
    public static class UserRightsExtension
    {
        [CanBeNull]
        public static UserRight MaxRights(this IEnumerable<UserRight> userRights)
        {
            UserRight maxRight = null;
            var maxAccess = AccessLevel.NotSet;

            foreach (var right in userRights)
            {
                var access = right.GetRealAccess();
                // Ties keep the first right seen, and a right whose real access is not above
                // NotSet is never chosen, so an empty list or an all-NotSet list yields null.
                if (maxAccess >= access)
                    continue;

                maxAccess = access;
                maxRight = right;
            }

            return maxRight;
        }

        [CanBeNull]
        public static UserRight GetUserRightForResource(this List<UserRight> userRights, ResourceId? resourceId)
        {
            if (resourceId == null || !ResourceCache.CurrentUserLoaded)
                return null;

            // An admin asking about their own resource gets a new ReadWrite right built here
            // rather than one from the list.
            if (ResourceCache.CurrentUserId == resourceId && ResourceCache.CurrentUserInfo.HasAdminRole)
                return new UserRight(ResourceCache.CurrentUser, AccessLevel.ReadWrite, null, AccessLevel.ReadWrite);

            var resource = ResourceCache.GetResourceById(resourceId.Value);
            if (resource == null)
                return null;

            // Resolves the ancestors first; the recursion stops at a null parent id or a resource
            // missing from the cache.
            var parentUserRight = GetUserRightForResource(userRights, resource.ParentResourceId);
            var userRight = MaxRights(userRights.Where(rights => ResourceCache.IsSameEmployee(rights.UserId, resourceId.Value)));

            // The resource's own right wins when it has explicit Access or when the parent offers
            // none; otherwise an explicit parent right is inherited. Example: own right with null
            // Access and a parent right with Read returns the parent's right.
            if (userRight != null && (userRight.Access != null || parentUserRight == null || parentUserRight.Access == null))
                return userRight;
            if (parentUserRight != null && parentUserRight.Access != null)
                return parentUserRight;
            return null;
        }

        [CanBeNull]
        public static UserRight GetCurrentUserRight(this List<UserRight> userRights)
        {
            return GetUserRightForResource(userRights, ResourceCache.CurrentUserId);
        }

        public static AccessLevel? GetCurrentUserAccessLevel(this List<UserRight> userRights)
        {
            // Admins bypass the rights list entirely.
            if (ResourceCache.CurrentUserInfo.HasAdminRole)
                return AccessLevel.ReadWrite;
            return userRights.GetCurrentUserRight()?.GetRealAccess();
        }

        public static bool CanReadBy(this List<UserRight> userRights, List<Role> resourceRoles, ResourceId userId)
        {
            var userRight = userRights.GetUserRightForResource(userId);
            // With no explicit access, the default plan permission aggregated from the resource's
            // roles decides.
            if (userRight == null || userRight.Access == null)
            {
                var userInfo = new SyrelinUserInfo();
                userInfo.AggregatePermissions(resourceRoles);

                return userInfo.GetPermission<PlanDefaultAccessPermission>().CanReadPlan;
            }

            return userRight.GetRealAccess() > AccessLevel.NotSet;
        }

        public static bool CanReadWriteBy(this List<UserRight> userRights, List<Role> resourceRoles, ResourceId userId)
        {
            var userRight = userRights.GetUserRightForResource(userId);
            if (userRight == null || userRight.Access == null)
            {
                var userInfo = new SyrelinUserInfo();
                userInfo.AggregatePermissions(resourceRoles);

                return userInfo.GetPermission<PlanDefaultAccessPermission>().CanEditPlan;
            }

            // Reading needs any real access above NotSet, while editing needs exactly ReadWrite.
            return userRight.GetRealAccess() == AccessLevel.ReadWrite;
        }
    }
}
