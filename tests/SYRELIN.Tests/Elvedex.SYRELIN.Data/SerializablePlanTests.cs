/*
 * Sends a full SerializablePlan export through XmlSerializer and checks that works, hierarchy,
 * predecessor links, assignments, rights, the calendar and custom fields come back, then checks
 * how GetAdjustedForDataBasePlan prepares an import. CreateExport builds one export from database
 * "db1": a stage with two child works, the second depending on the first, rights for an author and
 * an executor, a custom calendar with the executor's own wage rate, and a string custom field.
 * Importing into another database keeps only the importing user and drops assignments and resource
 * calendars. Importing into the same database keeps the rights of known resources, adds the
 * importer and keeps assignments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class SerializablePlanTests
    {
        private static readonly ResourceId Author = new ResourceId(5, ResourceRole.Resource);
        private static readonly ResourceId Executor = new ResourceId(7, ResourceRole.Resource);

        private static SerializablePlan CreateExport()
        {
            var stage = new Work { TaskName = "Этап", TaskId = 1, SortOrder = 1, Effort = 16 };
            // The design work is a child of the stage, runs 8 hours from 08:00 on a Monday with
            // the executor at 50 percent, and actually starts at 09:30.
            var design = new Work
            {
                TaskName = "Проект", TaskId = 2, SortOrder = 2, IndentLevel = 1, ParentTask = stage,
                Effort = 8, Duration = TimeSpan.FromHours(8), StartTime = new DateTime(2024, 3, 4, 8, 0, 0),
                Resources = Executor.GetAssigmentsString(50),
                RealStartTime = new DateTime(2024, 3, 4, 9, 30, 0)
            };
            // The estimate depends on design through design's GUID text.
            var estimate = new Work
            {
                TaskName = "Смета", TaskId = 3, SortOrder = 3, IndentLevel = 1, ParentTask = stage,
                PredecessorGuids = design.GuidId.ToString()
            };
            // The executor has explicit ReadWrite and default Read on this work, with no maximum.
            design.UserRights.Add(new UserRight(null, AccessLevel.ReadWrite, AccessLevel.Read) { UserId = Executor });

            var plan = new Plan { ProjectName = "Реконструкция", AutorId = Author, SavedVersion = "4.2" };
            plan.TaskItems.Add(stage);
            plan.TaskItems.Add(design);
            plan.TaskItems.Add(estimate);
            // The author has explicit ReadWrite, default Deny and a fourth value of ReadWrite.
            plan.UserRights.Add(new UserRight(null, AccessLevel.ReadWrite, AccessLevel.Deny, AccessLevel.ReadWrite) { UserId = Author });
            // The executor has no explicit access and default Read, so the real access is Read.
            plan.UserRights.Add(new UserRight(null, null, AccessLevel.Read) { UserId = Executor });
            // A non-default calendar with the standard week; the executor has a custom wage rate
            // of 1200.
            plan.Calendar = new PlanShedule
            {
                IsDefaultShedule = false,
                WorkingDays = WorkingDay.CreateDefaultWorkingWeek(),
                ResourceShedules = new List<ResourcePlanShedule>
                {
                    new ResourcePlanShedule(WorkingDay.CreateDefaultWorkingWeek()) { ResourceId = Executor, WageRate = 1200, IsCustomWageRate = true }
                }
            };

            var field = new PlanCustomField { GuidId = Guid.NewGuid(), Name = "Шифр", Type = CustomFieldType.String };
            // The field description and its value share one GuidId, which ties "А-17" to the
            // "Шифр" field; "db1" names the database the export comes from.
            return new SerializablePlan(plan, new List<PlanCustomField> { field },
                new List<BaseCustomField> { new StringCustomField("А-17") { GuidId = field.GuidId } }, "db1", "4.2");
        }

        private static SerializablePlan RoundTrip(SerializablePlan export)
        {
            // One serializer writes and then reads the export, the same path an exported file
            // takes.
            var serializer = new XmlSerializer(typeof(SerializablePlan));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, export);
                using (var reader = new StringReader(writer.ToString()))
                {
                    return (SerializablePlan)serializer.Deserialize(reader);
                }
            }
        }

        [Fact]
        public void ExportedPlanReadsBackWithWorksLinksRightsAndCalendar()
        {
            var export = CreateExport();
            var guids = export.Plan.TaskItems.Select(w => w.GuidId).ToList();

            var plan = RoundTrip(export).Plan;
            // Called after reading; the parent and child links checked below must be set up by it.
            plan.DeployPlansTasks();

            Assert.Equal("Реконструкция", plan.ProjectName);
            Assert.Equal(Author, plan.AutorId);
            // Works come back in the same order with the same GUIDs.
            Assert.Equal(guids, plan.TaskItems.Select(w => w.GuidId));
            var design = plan.TaskItems[1];
            Assert.Same(plan.TaskItems[0], design.ParentTask);
            Assert.Equal(new[] { guids[1], guids[2] }, plan.TaskItems[0].ChildTasks.Select(w => w.GuidId));
            Assert.Equal(guids[1].ToString(), plan.TaskItems[2].PredecessorGuids);
            Assert.Equal(new DateTime(2024, 3, 4, 9, 30, 0), design.RealStartTime);
            // The "[50%]" in the assignment text reads back as 50.
            Assert.Equal(50m, design.Resources.ResourcesUsageList()[Executor]);

            var right = design.UserRights.Single();
            Assert.Equal(Executor, right.UserId);
            Assert.Equal(AccessLevel.ReadWrite, right.Access);
            // The design right had no maximum, and it stays null after reading.
            Assert.Null(right.MaxAccess);
            // The author's explicit ReadWrite survives, and the executor's unset access stays
            // null.
            Assert.Equal(new AccessLevel?[] { AccessLevel.ReadWrite, null }, plan.UserRights.Select(r => r.Access));
            Assert.Equal(AccessLevel.Read, plan.UserRights[1].GetRealAccess());

            Assert.False(plan.Calendar.IsDefaultShedule);
            // The standard week's WorkTime adds up to 40 hours.
            Assert.Equal(40, plan.Calendar.WorkingDays.Sum(d => d.WorkTime));
            Assert.Equal(Executor, plan.Calendar.ResourceShedules.Single().ResourceId);
            Assert.Equal(1200, plan.Calendar.ResourceShedules.Single().WageRate);
            // Работы получают календарь плана при его загрузке: понедельник с 8:00 на 8 часов.
            Assert.Equal(new DateTime(2024, 3, 4, 16, 0, 0), design.EndTime);
        }

        [Fact]
        public void ImportIntoAnotherDatabaseKeepsOnlyTheImportingUser()
        {
            var import = RoundTrip(CreateExport());
            var currentUser = ResourceExtensions.GetFakeResource(new ResourceId(9, ResourceRole.Resource), "Импортёр", ResourceRole.Resource);

            // "db2" differs from the export's "db1", and the list of known resources is empty.
            var plan = import.GetAdjustedForDataBasePlan("db2", currentUser, new List<Resource>(), import.CustomFieldDescriptions);

            Assert.Equal(currentUser.ResourceId, plan.AutorId);
            // The save id is cleared, and the importer becomes the author.
            Assert.Null(plan.SaveId);
            Assert.Equal(new[] { currentUser.ResourceId }, plan.UserRights.Select(r => r.UserId));
            Assert.All(plan.TaskItems, w => Assert.Equal(currentUser.ResourceId, w.UserRights.Single().UserId));
            // Assignments become empty strings, and resource calendars are removed.
            Assert.All(plan.TaskItems, w => Assert.Equal(string.Empty, w.Resources));
            Assert.Empty(plan.Calendar.ResourceShedules);
            // The descriptions were passed in, so the custom field value is kept.
            Assert.Equal("А-17", import.CustomFields.Single().SerializedValue);
        }

        [Fact]
        public void ImportIntoTheSameDatabaseDropsRightsOfUnknownUsers()
        {
            var import = RoundTrip(CreateExport());
            var currentUser = ResourceExtensions.GetFakeResource(new ResourceId(9, ResourceRole.Resource), "Импортёр", ResourceRole.Resource);
            var author = ResourceExtensions.GetFakeResource(Author, "Автор", ResourceRole.Resource);

            // Same database as the export; only the author is a known resource, and no field
            // descriptions are given.
            var plan = import.GetAdjustedForDataBasePlan("db1", currentUser, new List<Resource> { author }, new List<PlanCustomField>());

            Assert.Equal(Author, plan.AutorId);
            // The executor's plan right is dropped as unknown, and the importer is added after the
            // author; the author's right points at the passed Resource instance.
            Assert.Equal(new[] { Author, currentUser.ResourceId }, plan.UserRights.Select(r => r.UserId));
            Assert.Same(author, plan.UserRights[0].User);
            // Assignments are kept in the same database even though the executor is not in the
            // known list.
            Assert.Equal(Executor.GetAssigmentsString(50), plan.TaskItems[1].Resources);
            // With no descriptions given, the custom field values are dropped.
            Assert.Empty(import.CustomFields);
        }
    }
}
