using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Migrations.Migrations;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Migrations
{
    /// <summary>
    /// Brings the plugin data from the version stored in the database to <see cref="LatestVersion"/>:
    /// runs the migrations newer than the stored version in order and records each version reached.
    /// </summary>
    public class PilotMigrator
    {
        /// <summary>
        /// The data version this plugin works with.
        /// </summary>
        public const long LatestVersion = 2019042401;

        /// <summary>
        /// The migrations in the order they run, each with the data version it completes. Resource
        /// ids are converted while plans, schedules and the work dictionary still keep their XML in
        /// the "Xml" attribute, before that XML is moved to files.
        /// </summary>
        private static readonly KeyValuePair<long, Func<IAsconApiFacade, Task>>[] Migrations =
        {
            new KeyValuePair<long, Func<IAsconApiFacade, Task>>(LatestVersion, ResourceIdMigrations.MigrateAsync),
            new KeyValuePair<long, Func<IAsconApiFacade, Task>>(LatestVersion, UpdateJournalDataMigration.MigrateAsync),
            new KeyValuePair<long, Func<IAsconApiFacade, Task>>(LatestVersion, XmlToFilesExporter.MigrateAsync)
        };

        private readonly IAsconApiFacade _asconApi;
        private readonly IPluginDataVersionService _versionService;

        private PilotMigrator(IAsconApiFacade asconApi, IPluginDataVersionService versionService)
        {
            _asconApi = asconApi;
            _versionService = versionService;
        }

        /// <summary>
        /// The data version stored in the database when the migrator was created or last migrated.
        /// </summary>
        public long CurrentDatabaseVersion { get; private set; }

        public bool NeedUpdate => CurrentDatabaseVersion < LatestVersion;

        /// <summary>
        /// Reads the stored data version, so NeedUpdate and CurrentDatabaseVersion are ready on return.
        /// </summary>
        public static async Task<PilotMigrator> CreateAsync(IAsconApiFacade asconApi, IPluginDataVersionService versionService)
        {
            var migrator = new PilotMigrator(asconApi, versionService);
            migrator.CurrentDatabaseVersion = await versionService.GetDataVersionAsync();
            return migrator;
        }

        /// <summary>
        /// Runs the pending migrations, reporting progress from startProgress to endProgress. A
        /// version is recorded only when all of its migrations have run, so a failure leaves the last
        /// completed version stored and the rest runs again next time.
        /// </summary>
        public async Task MigrateToLatestAsync(IReportInfo info, int startProgress, int endProgress)
        {
            var pending = Migrations.Where(m => m.Key > CurrentDatabaseVersion).ToList();
            var done = 0;
            foreach (var version in pending.Select(m => m.Key).Distinct())
            {
                foreach (var migration in pending.Where(m => m.Key == version))
                {
                    info?.ReportProgress(startProgress + (endProgress - startProgress) * done / pending.Count);
                    await migration.Value(_asconApi);
                    done++;
                }

                await _versionService.SetDataVersionAsync(version);
                CurrentDatabaseVersion = version;
            }

            info?.ReportProgress(endProgress);
        }
    }
}
