/*
 * NLog layout renderer for ${buildConfiguration} that writes the fixed text RELEASE for every
 * event; ThreadAgnostic lets NLog render it on any thread.
 */
using System.Text;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Helpers
{
    [LayoutRenderer("buildConfiguration")]
    [ThreadAgnostic]
    public class BuildConfigurationRenderer : LayoutRenderer
    {
        private const string BuildConfiguration = "RELEASE";

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(BuildConfiguration);
        }
    }
}
