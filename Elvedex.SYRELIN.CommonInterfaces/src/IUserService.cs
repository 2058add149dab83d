/*
 * Declares user administration. It covers the current user, roles with sort orders and
 * permissions, assignment of roles to resources, and management of users and workstations as
 * resources, including a global resource pool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IUserService
    {
        //CurrentUser...
        Task<SyrelinUserInfo> GetCurrentUserInfoAsync();

        //Роли...
        Task<List<Role>> GetRolesAsync();

        /// <summary>
        /// sortOrder defaults to 2 when the caller omits it.
        /// </summary>
        Task<Role> CreateRoleAsync(string name, int sortOrder = 2);
        Task DeleteRoleAsync(Role role);
        Task SetRoleNameAsync(Role role, string name);
        Task SetRoleSortOrderAsync(Role role, int sortOrder);
        /// <summary>
        /// Batch form of SetRoleSortOrderAsync, in which each dictionary entry pairs a role with
        /// its new sort order.
        /// </summary>
        Task SetRoleSortOrdersAsync(Dictionary<Role, int> sortOrders);
        Task SetRolePermissionAsync(Role role, BasePermission permission);
        Task SetRolePermissionsAsync(Role role, IEnumerable<BasePermission> permissions);
        Task RemoveRolePermissionAsync(Role role, BasePermission permission);

        //Назначения...
        Task<Dictionary<ResourceId, List<Role>>> GetAssignedRolesAsync();
        /// <summary>
        /// This overload gives the roles of one resource, while the parameterless overload maps
        /// every resource id to its role list.
        /// </summary>
        Task<List<Role>> GetAssignedRolesAsync(ResourceId assignedId);
        /// <summary>
        /// Assign and unassign each come as a single-resource overload and a list overload.
        /// </summary>
        Task AssignRoleAsync(Role role, ResourceId resourceId);
        Task AssignRoleAsync(Role role, List<ResourceId> resourceIds);
        Task UnassignRoleAsync(Role role, ResourceId resourceId);
        Task UnassignRoleAsync(Role role, List<ResourceId> resourceIds);

        //Пользователи и автоматизированные рабочие места...
        Task<GetAllResourcesResult> GetAllResourcesAsync();
        SyrelinUserInfo GetLockedUser(object projectId);
        /// <summary>
        /// Unlike most members here, these resource calls are synchronous, and CreateResource
        /// returns an int.
        /// </summary>
        int CreateResource(Resource resource);
        void UpdateResource(Resource resource);
        void DeleteResource(ResourceId resourceId);
        
        Resource CreateResourceForCurrentUser(ResourceId resourceId, ResourceId? resourceParentId, ResourceShedule schedule);
        void ReplaceEmployeeAsync(ResourceId sourceResourceId, ResourceId resourceIdReplacingEmployee, string comment);
        Task SaveGlobalResourcePoolAsync(Dictionary<ResourceId, GlobalResourcePoolRecord> pool);
        Task<Dictionary<ResourceId, GlobalResourcePoolRecord>> GetGlobalResourcePoolAsync();
    }
}
