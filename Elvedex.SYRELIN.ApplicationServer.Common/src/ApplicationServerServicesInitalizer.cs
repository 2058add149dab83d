/*
 * Registers the event message service and the connection holder it needs with SimpleIoc; instances
 * are built lazily on first request, so registration order doesn't matter.
 */
using GalaSoft.MvvmLight.Ioc;
using Elvedex.SYRELIN.ApplicationServer.Common.Interfaces;
using Elvedex.SYRELIN.ApplicationServer.Common.Services;

namespace Elvedex.SYRELIN.ApplicationServer.Common
{
    public static class ApplicationServerServicesInitalizer
    {
        public static void InitServices()
        {
            SimpleIoc.Default.Register<IEventMessageService, EventMessageService>();
            SimpleIoc.Default.Register<IMultiConnectionHolder, MultiConnectionHolder>();
        }
    }
}
