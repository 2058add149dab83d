using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elvedex.SYRELIN.Common.PluginMigrator
{
    /// <summary>
    /// The data versions that a plug-in's migrations bring its data to, read from the migration
    /// assembly: the long constants named ...Version that the types of the migrations' namespace
    /// declare (PilotMigrator.LatestVersion).
    /// </summary>
    public class MigrationService
    {
        private readonly List<DataMigration> _dataMigrations;

        public MigrationService(Assembly assembly, string migrationsNamespace)
        {
            _dataMigrations = assembly.GetTypes()
                .Where(type => type.Namespace == migrationsNamespace)
                .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(field => field.IsLiteral && field.FieldType == typeof(long) && field.Name.EndsWith("Version"))
                .Select(field => (long)field.GetRawConstantValue())
                .Distinct()
                .OrderBy(version => version)
                .Select(version => new DataMigration(version))
                .ToList();
        }

        /// <summary>
        /// The migrations to the versions after <paramref name="version"/>, in order, and the one to
        /// <paramref name="version"/> itself when <paramref name="includeCurrent"/> is set.
        /// </summary>
        public IEnumerable<DataMigration> GetDataMigrations(long version, bool includeCurrent)
        {
            return _dataMigrations.Where(migration => migration.Version > version || (includeCurrent && migration.Version == version));
        }
    }

    /// <summary>
    /// One data version of the plug-in, reached by its migrations.
    /// </summary>
    public class DataMigration
    {
        public DataMigration(long version)
        {
            Version = version;
        }

        public long Version { get; }

        /// <summary>
        /// An export of SYRELIN for Loodsman carries the data version it was written at; data of this
        /// version takes it in when the two are the same.
        /// </summary>
        public bool IsLoodsmanCompatible(string exportDataVersion)
        {
            return long.TryParse(exportDataVersion, out var exportVersion) && exportVersion == Version;
        }
    }
}
