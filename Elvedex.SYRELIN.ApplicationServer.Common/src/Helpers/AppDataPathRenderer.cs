/*
 * NLog layout renderer for ${appDataPath} that writes the logs folder path, resolved once at type
 * initialization and reused for every event.
 */
using System.Text;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Helpers
{
    [LayoutRenderer("appDataPath")]
    [ThreadAgnostic]
    public class AppDataPathRenderer : LayoutRenderer
    {
        private static readonly string AppDataLogPath = AppDataHelper.GetAppDataSubFolder(Constants.LogsDirName, false);

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(AppDataLogPath);
        }
    }
}
