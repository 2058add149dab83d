using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Migrations.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.PilotIceMigrations
{
    public class PilotMigratorTests
    {
        /// <summary>
        /// Resource ids are converted while the plan's XML is still in its attribute, then the XML moves to
        /// the file; the version is recorded, and a second run finds nothing to do.
        /// </summary>
        [Fact]
        public async Task OldDataIsBroughtToTheLatestVersionOnce()
        {
            var services = await PilotServices.CreateAsync();
            var asconApi = services.AsconApi;
            var versions = services.Get<IPluginDataVersionService>();
            // A plan of the old format: numeric user ids and its XML in the "Xml" attribute.
            var folder = await asconApi.SubscribeObjectAsync(services.Get<FolderObjectsProc>().ActualId);
            var builder = asconApi.CreateObject(folder, asconApi.GetType("SYRELIN_Plan"));
            var planId = builder.DataObject.Id;
            builder.SetAttribute("InitiatorId", 10003);
            builder.SetAttribute("Xml", "<plan><items><w aid=\"42\" /></items></plan>");
            asconApi.Apply(builder);

            var migrator = await PilotMigrator.CreateAsync(asconApi, versions);
            Assert.True(migrator.NeedUpdate);
            await migrator.MigrateToLatestAsync(null, 5, 95);

            Assert.Equal(PilotMigrator.LatestVersion, await versions.GetDataVersionAsync());
            var plan = await asconApi.SubscribeObjectAsync(planId);
            Assert.Equal("1#3", plan.GetAttribute<string>("InitiatorId"));
            Assert.Equal(string.Empty, plan.GetAttribute<string>("Xml"));
            Assert.Equal("<plan><items><w aid=\"2#42\" /></items></plan>", plan.GetFile(asconApi, "XmlFile"));

            var again = await PilotMigrator.CreateAsync(asconApi, versions);
            Assert.False(again.NeedUpdate);
            await again.MigrateToLatestAsync(null, 5, 95);
            var after = await asconApi.SubscribeObjectAsync(planId);
            Assert.Equal("1#3", after.GetAttribute<string>("InitiatorId"));
            Assert.Equal(plan.Files, after.Files);
        }

        /// <summary>
        /// A worker with a time range but no percent keeps the range and gets its id converted.
        /// </summary>
        [Fact]
        public async Task WorkerWithATimeRangeIsConverted()
        {
            var services = await PilotServices.CreateAsync();
            var asconApi = services.AsconApi;
            var folder = await asconApi.SubscribeObjectAsync(services.Get<FolderObjectsProc>().ActualId);
            var builder = asconApi.CreateObject(folder, asconApi.GetType("SYRELIN_Plan"));
            var planId = builder.DataObject.Id;
            builder.SetAttribute("Xml", "<plan><items><w res=\"180 [2013-06-02 00:50:00;2013-06-02 16:25:00]\" /></items></plan>");
            asconApi.Apply(builder);

            await (await PilotMigrator.CreateAsync(asconApi, services.Get<IPluginDataVersionService>())).MigrateToLatestAsync(null, 5, 95);

            var plan = await asconApi.SubscribeObjectAsync(planId);
            Assert.Equal("<plan><items><w res=\"2#180 [2013-06-02 00:50:00;2013-06-02 16:25:00]\" /></items></plan>",
                plan.GetFile(asconApi, "XmlFile"));
        }

        /// <summary>
        /// A journal whose records carry no hours is moved once: a second run makes no more records.
        /// </summary>
        [Fact]
        public async Task JournalWithoutHoursIsMovedOnce()
        {
            var services = await PilotServices.CreateAsync();
            var task = await GiveTaskWithJournalAsync(services, Serialize(new TaskJournal
            {
                TaskJournalRecords = { new TaskJournalRecord { RecordDate = new DateTime(2024, 3, 5), ComplitePercent = 50, Description = "Site visit" } }
            }));

            await UpdateJournalDataMigration.MigrateAsync(services.AsconApi);
            await UpdateJournalDataMigration.MigrateAsync(services.AsconApi);

            var journal = await services.Get<ITaskJournalDataSource>().GetTaskJournalAsync(task.Id, CancellationToken.None);
            Assert.Equal("Site visit", Assert.Single(journal.TaskJournalRecords).Description);
        }

        /// <summary>
        /// A journal that is not XML is logged and left in place; the migration goes on.
        /// </summary>
        [Fact]
        public async Task JournalThatIsNotXmlIsLeftInPlace()
        {
            var services = await PilotServices.CreateAsync();
            var task = await GiveTaskWithJournalAsync(services, "Site visit, 6 h");

            await UpdateJournalDataMigration.MigrateAsync(services.AsconApi);

            Assert.Equal("Site visit, 6 h", (await services.AsconApi.SubscribeTaskAsync(task.Id.Value)).GetAttribute<string>("Journal"));
        }

        private static async Task<TaskInfo> GiveTaskWithJournalAsync(PilotServices services, string journal)
        {
            // The journal migration finds its record container through the client's initializer, as the plug-in sets it.
            typeof(PilotIceServiceInitializer).GetField("_globalObjectsProc", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, services.Get<GlobalObjectsProc>());
            var task = await services.Get<ITaskService>().GiveTaskAsync("Survey", null, new ResourceId(services.Engineer.Id, ResourceRole.Resource),
                new DateTime(2024, 3, 29), null, 16, TaskReportType.RealHoursReport, Guid.NewGuid().ToString(), Guid.NewGuid());
            services.AsconApi.EditTask(await services.AsconApi.SubscribeTaskAsync(task.Id.Value)).SetAttribute("Journal", journal);
            services.AsconApi.TaskApply();
            return task;
        }

        private static string Serialize(TaskJournal journal)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(TaskJournal)).Serialize(writer, journal);
            return writer.ToString();
        }
    }
}
