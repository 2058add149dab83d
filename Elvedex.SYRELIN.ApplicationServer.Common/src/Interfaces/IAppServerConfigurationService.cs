/*
 * WCF contract for reading and changing the server port and reading the log directory; every
 * operation is request-reply, so callers wait for the result.
 */
using System.ServiceModel;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Interfaces
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IAppServerConfigurationService
    {
        [OperationContract(IsOneWay = false)]
        int GetPort();

        [OperationContract(IsOneWay = false)]
        bool SetPort(int port);

        [OperationContract(IsOneWay = false)]
        string GetLogDirPath();
    }
}
