/*
 * NLog layout renderer for ${exceptionTrace}: if the event carries an exception, it writes a line
 * break and the exception's ToString text, stack trace included; otherwise it writes nothing.
 */
using System.Text;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Helpers
{
    [LayoutRenderer("exceptionTrace")]
    [ThreadAgnostic]
    public class ExceptionTraceRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            if (logEvent.Exception != null)
            {
                builder.AppendLine().Append(logEvent.Exception);
            }
        }
    }
}
