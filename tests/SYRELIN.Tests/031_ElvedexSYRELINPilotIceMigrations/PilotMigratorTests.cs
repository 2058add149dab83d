using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Migrations;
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
    }
}
