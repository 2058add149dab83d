/*
 * Feeds the static `ResourceCache` from a `DispatchProxy` that stands in for `IUserService` and
 * returns fixed lists. `Install` builds the proxy, lets the test fill it, clears the cache and
 * registers the proxy in a fresh service provider. `LoadAsync` then refreshes the resources, and
 * `LoadCurrentUserAsync` refreshes only the current user. The cache is static state shared by
 * every test, so these tests join the `ResourceCache` xUnit collection and do not run in parallel
 * with the other tests in it. The tests cover flattening of the department tree, parent links, the
 * fall-back to the default role and a current user loaded without resources.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Common.Exceptions;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace SYRELIN.Tests.DatabaseCache
{
    /// <summary>
    /// The user service that the cache reads: only the members the cache calls answer.
    /// </summary>
    public class UserServiceDouble : DispatchProxy
    {
        /// <summary>
        /// The top level of the resource tree. `Invoke` passes this same list as both of the first
        /// two arguments of `GetAllResourcesResult`.
        /// </summary>
        public List<Resource> Resources;
        public List<Role> Roles = new List<Role>();
        public Dictionary<ResourceId, List<Role>> AssignedRoles = new Dictionary<ResourceId, List<Role>>();
        public SyrelinUserInfo CurrentUser;

        /// <summary>
        /// Dispatches on the method name alone and ignores the arguments. Any member the cache is
        /// not expected to call throws `NotSupportedException`, so an unexpected call fails the
        /// test.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            switch (targetMethod.Name)
            {
                case nameof(IUserService.GetAllResourcesAsync):
                    return Task.FromResult(new GetAllResourcesResult(Resources, Resources, null));
                case nameof(IUserService.GetRolesAsync):
                    return Task.FromResult(Roles);
                case nameof(IUserService.GetAssignedRolesAsync):
                    return Task.FromResult(AssignedRoles);
                case nameof(IUserService.GetCurrentUserInfoAsync):
                    return Task.FromResult(CurrentUser);
                default:
                    throw new NotSupportedException(targetMethod.Name);
            }
        }

        /// <summary>
        /// A company department with one employee, loaded into the cache.
        /// </summary>
        public static async Task<UserServiceDouble> LoadAsync(Action<UserServiceDouble> setUp = null)
        {
            // `Department` and `Employee` are static objects shared by every test, so their tree
            // links are set again on each call. `setUp` runs after these defaults, so a test can
            // override them.
            UserServiceDouble service = Install(s =>
            {
                s.Resources = new List<Resource> { Department };
                Department.Resources = new List<Resource> { Employee };
                Employee.ParentResourceId = Department.ResourceId;
                setUp?.Invoke(s);
            });
            // The refresh reads the proxy, so it can only run after `Install` has registered it.
            await ResourceCache.RefreshResourcesAsync();
            return service;
        }

        /// <summary>
        /// Only the given user loaded into the cache, as the current user: with the resources loaded too
        /// the cache would look the user up through a method that shows a message box.
        /// </summary>
        public static async Task LoadCurrentUserAsync(SyrelinUserInfo user)
        {
            // No resource refresh follows here, so the cache holds the user alone.
            Install(s => s.CurrentUser = user);
            await ResourceCache.RefreshCurrentUserInfoAsync();
        }

        /// <summary>
        /// A cleared cache reading the double that setUp fills.
        /// </summary>
        private static UserServiceDouble Install(Action<UserServiceDouble> setUp)
        {
            // `Create` returns a proxy class derived from `UserServiceDouble` that implements
            // `IUserService`, which is why the cast on the next line succeeds.
            IUserService userService = Create<IUserService, UserServiceDouble>();
            var service = (UserServiceDouble)userService;
            setUp(service);
            // Clearing before registering keeps data loaded by an earlier test out of this one.
            ResourceCache.ClearCache();
            ResourceCache.SetServices(new ServiceCollection().AddSingleton(userService).BuildServiceProvider());
            return service;
        }

        /// <summary>
        /// These objects are the same across tests, and the `Assert.Same` checks depend on the
        /// cache handing back these very instances.
        /// </summary>
        public static readonly Resource Department =
            ResourceExtensions.GetFakeResource(new ResourceId(1, ResourceRole.Department), "Отдел проектирования", ResourceRole.Department);

        public static readonly Resource Employee =
            ResourceExtensions.GetFakeResource(new ResourceId(2, ResourceRole.Resource), "Иванов", ResourceRole.Resource);
    }

    /// <summary>
    /// Every test class tagged with this collection name runs in sequence with the others, which
    /// the static cache requires.
    /// </summary>
    [CollectionDefinition(nameof(ResourceCache))]
    public class ResourceCacheCollection
    {
    }

    [Collection(nameof(ResourceCache))]
    public class ResourceCacheTests
    {
        [Fact]
        public async Task RefreshFlattensTheTreeAndLinksParents()
        {
            await UserServiceDouble.LoadAsync();

            Assert.True(ResourceCache.ResourcesLoaded);
            // The one-level tree, `Department` holding `Employee`, comes out as a flat list with
            // the parent before its child.
            Assert.Equal(new[] { UserServiceDouble.Department, UserServiceDouble.Employee }, ResourceCache.AllResourcesList);
            // The refresh links `ParentResource` from the `ParentResourceId` that `LoadAsync` set.
            Assert.Same(UserServiceDouble.Department, UserServiceDouble.Employee.ParentResource);
            Assert.Same(UserServiceDouble.Employee, ResourceCache.GetResourceById(UserServiceDouble.Employee.ResourceId));
            // An unknown id gives null, not an exception.
            Assert.Null(ResourceCache.GetResourceById(new ResourceId(99, ResourceRole.Resource)));

            ResourceCache.ClearCache();

            Assert.False(ResourceCache.ResourcesLoaded);
            // Once cleared, the list throws `ResourceCacheException` instead of returning an empty
            // list.
            Assert.Throws<ResourceCacheException>(() => ResourceCache.AllResourcesList);
        }

        [Fact]
        public async Task ResourceWithoutAssignedRoleGetsTheDefaultRole()
        {
            var admin = new Role(new Id(Guid.NewGuid()), RoleType.Admin);
            var byDefault = new Role(new Id(Guid.NewGuid()), RoleType.Default);
            await UserServiceDouble.LoadAsync(service =>
            {
                service.Roles = new List<Role> { admin, byDefault };
                // Only the employee gets an explicit role.
                service.AssignedRoles[UserServiceDouble.Employee.ResourceId] = new List<Role> { admin };
            });

            Assert.Equal(new[] { admin }, ResourceCache.GetAssignedRole(UserServiceDouble.Employee.ResourceId));
            // The department has no assigned role, so it gets the role of type `Default`. An id
            // the cache does not know gets an empty list.
            Assert.Equal(new[] { byDefault }, ResourceCache.GetAssignedRole(UserServiceDouble.Department.ResourceId));
            Assert.Empty(ResourceCache.GetAssignedRole(new ResourceId(99, ResourceRole.Resource)));
        }

        [Fact]
        public async Task CurrentUserLoadedBeforeTheResourcesHasNoResourceYet()
        {
            var userInfo = new SyrelinUserInfo { Id = UserServiceDouble.Employee.ResourceId, PrimaryResourceId = UserServiceDouble.Employee.ResourceId };
            UserServiceDouble service = await UserServiceDouble.LoadAsync(s => s.CurrentUser = userInfo);
            // The clear drops the resources loaded just above, so the following refresh runs with
            // no resources in the cache.
            ResourceCache.ClearCache();

            await ResourceCache.RefreshCurrentUserInfoAsync();

            Assert.Same(userInfo, ResourceCache.CurrentUserInfo);
            Assert.Equal(UserServiceDouble.Employee.ResourceId, ResourceCache.CurrentUserId);
            // `CurrentUserId` comes from the user info alone, but `CurrentUser` needs the
            // resources and so throws.
            Assert.Throws<ResourceCacheException>(() => ResourceCache.CurrentUser);
            // Clears again so the next test in the collection does not see this user.
            ResourceCache.ClearCache();
        }
    }
}
