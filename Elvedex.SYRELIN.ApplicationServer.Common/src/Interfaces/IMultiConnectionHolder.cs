/*
 * Holds the current server settings and uses them to open connections to a named database.
 */
using System.Data.Common;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Interfaces
{
    public interface IMultiConnectionHolder
    {
        DbConnection GetConnection(string databaseName);
        void SetConnection(IServerConnectionSettings connectionSettings);
        IServerConnectionSettings GetConnectionSettings();
    }
}
