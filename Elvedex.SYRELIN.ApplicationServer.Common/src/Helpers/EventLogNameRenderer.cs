/*
 * NLog layout renderer for ${eventLogName} that writes the application server service name from
 * Constants for every event, on any thread.
 */
using System.Text;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Helpers
{
    [LayoutRenderer("eventLogName")]
    [ThreadAgnostic]
    public class EventLogNameRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(Constants.AppServerServiceName);
        }
    }
}
