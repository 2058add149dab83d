using System.Linq;
using Elvedex.SYRELIN.Common.PluginMigrator;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Xunit;

namespace SYRELIN.Tests.PilotIceImporter
{
    /// <summary>
    /// The importer takes an export only when it was written at the data version of the
    /// database, as the migrations of 031 know it.
    /// </summary>
    public class MigrationServiceTests
    {
        private readonly MigrationService _service = new MigrationService(typeof(PilotMigrator).Assembly, "Elvedex.SYRELIN.PilotIce.Migrations");

        [Fact]
        public void ExportMustBeOfTheDatabaseDataVersion()
        {
            var current = _service.GetDataMigrations(PilotMigrator.LatestVersion, true)
                .SingleOrDefault(x => x.Version == PilotMigrator.LatestVersion);

            Assert.True(current.IsLoodsmanCompatible(PilotMigrator.LatestVersion.ToString()));
            Assert.False(current.IsLoodsmanCompatible("2018010101"));
            Assert.False(current.IsLoodsmanCompatible("not a version"));
        }

        /// <summary>
        /// The migrations still to run are those after the database's version.
        /// </summary>
        [Fact]
        public void MigrationsAfterTheVersionAreStillToRun()
        {
            Assert.Equal(new[] { PilotMigrator.LatestVersion }, _service.GetDataMigrations(0, false).Select(m => m.Version));
            Assert.Empty(_service.GetDataMigrations(PilotMigrator.LatestVersion, false));
        }
    }
}
