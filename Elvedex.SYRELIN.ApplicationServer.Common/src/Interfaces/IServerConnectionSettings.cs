/*
 * SQL Server credentials plus the database names users may be routed to; GetConnectionString
 * combines them with one database name.
 */
using System.Collections.Generic;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Interfaces
{
    public interface IServerConnectionSettings
    {
        string ServerName { get; set; }
        string Login { get; set; }
        string Password { get; set; }
        List<string> DatabaseNames { get; set; }
        string GetConnectionString(string databaseName);
    }
}
