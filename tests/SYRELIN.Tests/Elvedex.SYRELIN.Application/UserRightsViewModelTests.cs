using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The rights dialog of a plan, a work or a dictionary, over the resource cache.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class UserRightsViewModelTests
    {
        /// <summary>
        /// The current user, left out of the editable tree, keeps his right in the rights
        /// the dialog gives back, also where the object names no owner.
        /// </summary>
        [Fact]
        public async Task CurrentUsersRightIsKeptWithoutAnOwner()
        {
            await UserServiceDouble.LoadAsync(service => service.CurrentUser = new SyrelinUserInfo { PrimaryResourceId = UserServiceDouble.Employee.ResourceId, Name = "Employee" });
            await ResourceCache.RefreshCurrentUserInfoAsync();
            var mine = new UserRight(UserServiceDouble.Employee, AccessLevel.ReadWrite);

            var viewModel = new UserRightsViewModel(new List<UserRight> { mine }, null);

            Assert.Contains(mine, viewModel.GetCorrectUserRights());
        }
    }
}
