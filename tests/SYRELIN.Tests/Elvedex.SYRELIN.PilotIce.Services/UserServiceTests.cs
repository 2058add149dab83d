/*
 * Checks the user service, the schedule service and the resource cache against fresh Pilot
 * services. The tests cover how people hang under their department, how the global resource pool
 * and a dismissal date filter the resource lists, how roles are created, assigned and given
 * permissions, and how a department's schedule becomes its people's calendar. The organisation
 * data sits on services.Client, and the test that changes it refreshes the static ResourceCache
 * before reading from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class UserServiceTests
    {
        [Fact]
        public async Task ResourcesKeepTheirPoolRecordRoleAndDepartmentSchedule()
        {
            var services = await PilotServices.CreateAsync();
            var userService = services.Get<IUserService>();
            var department = new ResourceId(services.Department.Id, ResourceRole.Department);
            var engineer = new ResourceId(services.Engineer.Id, ResourceRole.Resource);

            // The resource tree is flattened into a list so the engineer can be found by name and
            // their parent checked.
            var all = (await userService.GetAllResourcesAsync()).All.ResourcesTreeToList();
            Assert.Equal(department, all.Single(r => r.Name == "Egor Engineer").ParentResourceId);

            // The engineer is saved as out of the pool and dismissed. The record's ResourceId
            // field holds the serialized form of the same id that keys the dictionary.
            await userService.SaveGlobalResourcePoolAsync(new Dictionary<ResourceId, GlobalResourcePoolRecord>
            {
                [engineer] = new GlobalResourcePoolRecord { ResourceId = engineer.Serialize(), InPool = false, DismissalDate = new DateTime(2024, 1, 31) }
            });
            Assert.False((await userService.GetGlobalResourcePoolAsync())[engineer].InPool);
            // After the save, the full list shows the dismissal date while the allowed list drops
            // the engineer.
            var dismissed = (await userService.GetAllResourcesAsync()).All.ResourcesTreeToList().Single(r => r.ResourceId == engineer);
            Assert.Equal(new DateTime(2024, 1, 31), dismissed.DismissalDate);
            var allowed = (await userService.GetAllResourcesAsync()).Allowed.ResourcesTreeToList();
            Assert.DoesNotContain(allowed, r => r.ResourceId == engineer);

            // After the assignment the engineer's role list holds only the new role. The admin,
            // given no role here, has exactly one role, and it is the default.
            var planner = await userService.CreateRoleAsync("Planner", 3);
            await userService.AssignRoleAsync(planner, engineer);
            Assert.Equal(new[] { "Planner" }, (await userService.GetAssignedRolesAsync(engineer)).Select(r => r.Name));
            Assert.True((await userService.GetAssignedRolesAsync(new ResourceId(services.Admin.Id, ResourceRole.Resource))).Single().IsDefaultRole);

            // A schedule saved for the department is the calendar of its people.
            var shortWeek = WorkingDay.CreateDefaultWorkingWeek();
            // Every working day of the default week is cut to 6 hours and every day off stays at
            // 0, so the comparison below checks each day's hours.
            shortWeek.ForEach(day => day.WorkTime = day.WorkTime > 0 ? 6 : 0);
            await services.Get<IScheduleService>().SaveResourceWorkSchedulesAsync(new List<ResourceShedule>
            {
                new ResourceShedule { ResourceId = department, Name = "Short week", WorkTime = shortWeek }
            });
            Assert.Equal("Short week", (await services.Get<IScheduleService>().GetResourceWorkSchedulesAsync()).Single().Name);
            // The engineer has no schedule of their own, so the calendar read from the resource
            // cache is the department's, compared day by day.
            var calendar = services.Get<IResourceCacheProvider>().GetResourceById(engineer).Calendar;
            Assert.Equal(shortWeek.Select(d => d.WorkTime), calendar.WorkTime.Select(d => d.WorkTime));
        }

        [Fact]
        public async Task InactivePeopleStandingInForEachOtherHaveNoActiveDeputy()
        {
            var services = await PilotServices.CreateAsync();
            // Both people are made inactive and each is added as a deputy on the other's main
            // position, forming a two-person loop. The refresh makes the cached resources see
            // these changes.
            services.Admin.IsInactive = true;
            services.Engineer.IsInactive = true;
            services.Client.OrganisationUnits.Single(u => u.Id == services.Admin.MainPosition.Position).VicePersons.Add(services.Engineer.Id);
            services.Client.OrganisationUnits.Single(u => u.Id == services.Engineer.MainPosition.Position).VicePersons.Add(services.Admin.Id);
            await ResourceCache.RefreshResourcesAsync();

            // The cached resource is cast to PilotResource because the deputy lookup is on that
            // type.
            var engineer = (PilotResource)ResourceCache.GetResourceById(new ResourceId(services.Engineer.Id, ResourceRole.Resource));

            // The only deputy is inactive, so no active deputy is found and the result is null.
            Assert.Null(engineer.GetActiveViceResource());
        }

        /// <summary>
        /// A role keeps the read/write and access permissions given to it; one taken away falls
        /// back to no access; the admin role's permissions and the default role stay as they are.
        /// </summary>
        [Fact]
        public async Task RolesKeepTheirPermissionsUntilTakenAwayOrDeleted()
        {
            var services = await PilotServices.CreateAsync();
            var userService = services.Get<IUserService>();
            var planner = await userService.CreateRoleAsync("Planner", 3);

            // Only two permission types are set; the templates permission, never set, reads as no
            // access.
            await userService.SetRolePermissionsAsync(planner, new BasePermission[]
            {
                new SchedulesPermission(ReadWritePermissionValue.ReadWrite),
                new FutureEffortsPermission(AccessDenyPermissionValue.Access)
            });
            var stored = (await userService.GetRolesAsync()).Single(r => r.Name == "Planner");
            Assert.True(((SchedulesPermission)stored.Permissions[PermissionType.Schedules]).CanEditSchedules);
            Assert.True(((FutureEffortsPermission)stored.Permissions[PermissionType.FutureEfforts]).CanReportToFuture);
            Assert.False(((TemplatesPermission)stored.Permissions[PermissionType.Templates]).CanReadTemplates);

            // Removing a permission sets it back to no access, reading included, while the other
            // permission is kept. The role is read again so the stored state is what gets checked.
            await userService.RemoveRolePermissionAsync(stored, stored.Permissions[PermissionType.Schedules]);
            stored = (await userService.GetRolesAsync()).Single(r => r.Name == "Planner");
            Assert.False(((SchedulesPermission)stored.Permissions[PermissionType.Schedules]).CanReadSchedules);
            Assert.True(((FutureEffortsPermission)stored.Permissions[PermissionType.FutureEfforts]).CanReportToFuture);

            // A role of admin type refuses permission changes with InvalidOperationException, even
            // when it carries an existing role's id.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                userService.SetRolePermissionAsync(new Role(stored.Id, RoleType.Admin), new SchedulesPermission(ReadWritePermissionValue.Read)));
            var defaultRole = (await userService.GetRolesAsync()).Single(r => r.IsDefaultRole);
            // The default role cannot be deleted, but the created role can, which leaves Default
            // as the only role.
            await Assert.ThrowsAsync<InvalidOperationException>(() => userService.DeleteRoleAsync(defaultRole));
            await userService.DeleteRoleAsync(stored);
            Assert.Equal(new[] { "Default" }, (await userService.GetRolesAsync()).Select(r => r.Name));
        }
    }
}
