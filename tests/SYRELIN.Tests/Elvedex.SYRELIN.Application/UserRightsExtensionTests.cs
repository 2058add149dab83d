using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The right that applies to a user of the resource cache.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class UserRightsExtensionTests
    {
        /// <summary>
        /// A user's own right without explicit access applies with its default access
        /// where no department above him has a right.
        /// </summary>
        [Fact]
        public async Task OwnRightAppliesWhereNoParentHasARight()
        {
            await UserServiceDouble.LoadAsync(service => service.CurrentUser = new SyrelinUserInfo { PrimaryResourceId = UserServiceDouble.Employee.ResourceId, Name = "Employee" });
            await ResourceCache.RefreshCurrentUserInfoAsync();
            var rights = new List<UserRight> { new UserRight(UserServiceDouble.Employee, null, AccessLevel.Read) };

            Assert.Equal(AccessLevel.Read, rights.GetCurrentUserAccessLevel());
        }
    }
}
