/*
 * Shared values: the service name written by the event log renderer, the logs folder name and the
 * valid port range 1 to 65535.
 */
namespace Elvedex.SYRELIN.ApplicationServer.Common.Helpers
{
    public class Constants
    {
        public const string AppServerServiceName = "Elvedex.SYRELIN.ApplicationServer";
        public const string LogsDirName = "Logs";

        public const int DefaultPort = 10042;
        public const int MinPort = 1;
        public const int MaxPort = 65535;
    }
}
