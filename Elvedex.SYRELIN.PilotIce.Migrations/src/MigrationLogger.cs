using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.PilotIce.Migrations.Migrations
{
    /// <summary>
    /// Writes the migration steps to the "Migration" log file.
    /// </summary>
    internal class MigrationLogger
    {
        public static MigrationLogger Default { get; } = new MigrationLogger();

        public void Info(string message)
        {
            FileLogger.Log(message, "Migration");
        }
    }
}
