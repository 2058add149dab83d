/*
 * Checks the access rules of the data model: how a UserRight resolves its effective access, which
 * stored code each AccessLevel is written as, and how SyrelinUserInfo combines the permissions of
 * several roles. In these calls the second UserRight argument is the explicit access and the third
 * is the default.
 */
using System;
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class AccessRulesTests
    {
        [Fact]
        public void ExplicitAccessWinsOverDefaultAndUnsetMeansNotSet()
        {
            var user = new ResourceId(7, ResourceRole.Resource);

            // The explicit Deny wins over the default ReadWrite.
            Assert.Equal(AccessLevel.Deny, new UserRight(null, AccessLevel.Deny, AccessLevel.ReadWrite) { UserId = user }.GetRealAccess());
            // With no explicit access, the default Read is used.
            Assert.Equal(AccessLevel.Read, new UserRight(null, null, AccessLevel.Read).GetRealAccess());
            // With neither value given, the result is NotSet.
            Assert.Equal(AccessLevel.NotSet, new UserRight(null).GetRealAccess());

            var planRight = new UserRight(null, AccessLevel.ReadWrite) { UserId = user };
            // The clone is marked as attached while the source is not, and it keeps the same
            // UserId.
            var attached = planRight.GetClonedAttachedRight();
            Assert.True(attached.IsAttachedRight);
            Assert.False(planRight.IsAttachedRight);
            Assert.Equal(user, attached.UserId);
        }

        [Fact]
        public void AccessLevelIsWrittenWithItsStoredCode()
        {
            // Each level is written as its numeric code, for example "2" for ReadWrite and "-1"
            // for NotSet.
            Assert.Equal("3", AccessLevel.ReadDecompose.GetSerialized());
            Assert.Equal("2", AccessLevel.ReadWrite.GetSerialized());
            Assert.Equal("-1", AccessLevel.NotSet.GetSerialized());
            // A value outside the enum has no code, so a plain Exception is thrown.
            Assert.Throws<Exception>(() => ((AccessLevel)42).GetSerialized());
        }

        [Fact]
        public void UserGetsTheGreatestPermissionOfItsRoles()
        {
            // The reader role has Finance Read and Templates ReadWrite; the admin role has Finance
            // ReadWrite and RoleType.Admin.
            var reader = new Role(new Id(Guid.NewGuid()));
            reader.Permissions.Add(PermissionType.Finance, PermissionUtils.CreatePermission(PermissionType.Finance, ReadWritePermissionValue.Read));
            reader.Permissions.Add(PermissionType.Templates, PermissionUtils.CreatePermission(PermissionType.Templates, ReadWritePermissionValue.ReadWrite));
            var admin = new Role(new Id(Guid.NewGuid()), RoleType.Admin);
            admin.Permissions.Add(PermissionType.Finance, PermissionUtils.CreatePermission(PermissionType.Finance, ReadWritePermissionValue.ReadWrite));

            var user = new SyrelinUserInfo();
            user.AggregatePermissions(new List<Role> { reader });
            Assert.Equal(ReadWritePermissionValue.Read, user.GetPermission<FinancePermission>().PermissionValue);
            Assert.False(user.HasAdminRole);
            // Разрешение, которого нет ни в одной роли, запрещает.
            Assert.Equal(ReadWritePermissionValue.Deny, user.GetPermission<SchedulesPermission>().PermissionValue);

            // For each type the greatest value of any role is kept: Finance goes from Read to
            // ReadWrite, Templates comes only from reader, and the admin role sets HasAdminRole.
            user.AggregatePermissions(new List<Role> { reader, admin });
            Assert.Equal(ReadWritePermissionValue.ReadWrite, user.GetPermission<FinancePermission>().PermissionValue);
            Assert.Equal(ReadWritePermissionValue.ReadWrite, user.GetPermission<TemplatesPermission>().PermissionValue);
            Assert.True(user.HasAdminRole);
        }
    }
}
