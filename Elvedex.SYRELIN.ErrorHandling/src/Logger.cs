using System;
using System.Diagnostics;
using Elvedex.SYRELIN.ErrorHandling.Informators;

namespace Elvedex.SYRELIN.ErrorHandling
{
    /// <summary>
    /// Writes handled errors that are not shown to the user to the trace log.
    /// </summary>
    public static class Logger
    {
        public static void Write(Exception exception)
        {
            Trace.TraceError("{0:O} {1}", DateTime.Now, new ExceptionInformator(exception).GetInfo());
        }
    }
}
