/*
 * Checks that UserRightsHelper.Update removes rights whose UserId matches no loaded user and, for
 * the others, sets User to the same instance the user service holds, keeping their order.
 * UserServiceDouble.LoadAsync fills the shared cache first; the ResourceCache collection keeps
 * xUnit from running the tests that use that cache in parallel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonServices.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.CommonServices
{
    [Collection(nameof(ResourceCache))]
    public class UserRightsHelperTests
    {
        [Fact]
        public async Task RightsOfKnownUsersGetTheirResourceAndTheOthersAreDropped()
        {
            await UserServiceDouble.LoadAsync();
            var employeeRight = new UserRight { UserId = UserServiceDouble.Employee.ResourceId };
            var departmentRight = new UserRight { UserId = UserServiceDouble.Department.ResourceId };
            // Ids 98 and 99 are not among UserServiceDouble's users, so their rights must
            // disappear.
            var rights = new List<UserRight>
            {
                new UserRight { UserId = new ResourceId(98, ResourceRole.Resource) },
                new UserRight { UserId = new ResourceId(99, ResourceRole.Resource) },
                employeeRight,
                departmentRight
            };

            UserRightsHelper.Update(rights);

            // Update changes the passed list in place; only the two known users' rights are left,
            // in their original order.
            Assert.Equal(new[] { employeeRight, departmentRight }, rights);
            Assert.Same(UserServiceDouble.Employee, employeeRight.User);
            Assert.Same(UserServiceDouble.Department, departmentRight.User);
        }
    }
}
