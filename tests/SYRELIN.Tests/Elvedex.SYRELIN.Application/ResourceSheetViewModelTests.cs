/*
 * Checks how the pool flag moves through a resource tree in the resources sheet. A company holds
 * one department with two employees, and the tree is wrapped in a ResourceSheetViewModel. The test
 * then toggles the flag on single nodes and checks every level. A group's flag is passed down to
 * all its children. A child's flag is passed up, and a group stays in the pool while at least one
 * child is in it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using Microsoft.Extensions.DependencyInjection;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Shares the ResourceCache collection, so xUnit runs it one after another with the other tests
    /// that use the cache and the user double.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class ResourceSheetViewModelTests
    {
        private static Resource Node(int id, ResourceRole role, params Resource[] children)
        {
            // Gives the id the node's own role and names the node from its id, so Node(3, …) is
            // named "R3".
            var resource = new PilotResource(role) { ResourceId = new ResourceId(id, role), Name = "R" + id };
            resource.Calendar = new ResourceShedule();
            // Children are built first and attached here, so nested Node calls build the tree from
            // the leaves up.
            resource.Resources.AddRange(children);
            return resource;
        }

        /// <summary>
        /// Configurator "Users": the pool flag of a group goes down to everyone in it;
        /// an employee put in the pool puts its groups in; taken out, a group leaves the pool only
        /// when none of its members stays in it.
        /// </summary>
        [Fact]
        public async Task PoolFlagGoesDownToMembersAndUpWhileAMemberStaysIn()
        {
            // The current user (99) is not in the tree.
            await UserServiceDouble.LoadCurrentUserAsync(new SyrelinUserInfo { PrimaryResourceId = new ResourceId(99, ResourceRole.Resource) });

            var company = Node(1, ResourceRole.GroupCompany,
                Node(2, ResourceRole.Department, Node(3, ResourceRole.Resource), Node(4, ResourceRole.Resource)));
            var root = new ResourceSheetViewModel(new ServiceCollection().BuildServiceProvider(), company,
                new Dictionary<ResourceId, List<Role>>());
            // The view model keeps the model's child order, so index 0 is the department and its
            // employees are 3 and 4.
            var department = root.Resources[0];
            var first = department.Resources[0];
            var second = department.Resources[1];

            department.InPool = true;
            Assert.True(first.InPool && second.InPool);
            Assert.True(root.InPool);

            // The department stays in the pool because the second employee is still in it.
            first.InPool = false;
            Assert.True(department.InPool);
            // Now no member is in the pool, so the department and then the company drop out.
            second.InPool = false;
            Assert.False(department.InPool);
            Assert.False(root.InPool);

            // Putting one member back lifts both of its groups, but the other member stays out.
            second.InPool = true;
            Assert.True(department.InPool && root.InPool);
            Assert.False(first.InPool);
        }
    }
}
